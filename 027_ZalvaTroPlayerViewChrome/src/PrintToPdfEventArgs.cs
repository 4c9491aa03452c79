/*
 * Carries a target PDF path and a Handled flag that subscribers can set.
 */
namespace ZalvaTro.PlayerViewChrome;

public class PrintToPdfEventArgs(string path) : EventArgs
{
    public bool Handled { get; set; } = false;
    public readonly string Path = path;
}
