using System.Diagnostics;
using System.Windows.Forms;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

/// <summary>
/// Runs the HSP player (a Unity executable) shown inside a WinForms panel: the panel's window handle is handed to the
/// player with Unity's -parentHWND argument, so the player draws into the panel instead of its own window.
/// </summary>
internal class EmbeddedUnityProcess
{
    private readonly Panel _panel;
    private Process _process;

    public EmbeddedUnityProcess(Panel panel)
    {
        _panel = panel ?? throw new ArgumentNullException(nameof(panel));
    }

    /// <summary>Starts the executable with the given arguments, embedded in the panel. Only one process at a time.</summary>
    public void Start(string exePath, IEnumerable<string> arguments)
    {
        if (_process is { HasExited: false })
        {
            throw new InvalidOperationException($"{nameof(EmbeddedUnityProcess)}: already running.");
        }

        var allArguments = arguments.Concat(["-parentHWND", _panel.Handle.ToInt64().ToString()]);
        _process = Process.Start(new ProcessStartInfo(exePath, string.Join(" ", allArguments))
        {
            UseShellExecute = false,
            WorkingDirectory = Path.GetDirectoryName(exePath) ?? string.Empty,
        });
    }

    /// <summary>
    /// Waits up to <paramref name="timeout"/> for the player to exit (it is asked to over its pipe first), then ends
    /// it.
    /// </summary>
    public async Task StopAsync(TimeSpan timeout)
    {
        Process process = _process;
        _process = null;
        if (process is null)
        {
            return;
        }

        using (process)
        {
            if (!process.HasExited)
            {
                var exited = await Task.Run(() => process.WaitForExit((int)timeout.TotalMilliseconds)).ConfigureAwait(false);
                if (!exited)
                {
                    process.Kill();
                }
            }
        }
    }
}
