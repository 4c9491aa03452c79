namespace ZalvaTro.ContentPlayerShared.IPC
{
    /// <summary>
    /// A pipe message that carries a text, such as a failure response's reason.
    /// </summary>
    public interface INamedPipeMessage
    {
        string Message { get; set; }
    }
}
