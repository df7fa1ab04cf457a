namespace Microsoft.Shell
{
    /// <summary>
    /// Window messages.
    /// </summary>
    internal enum WM
    {
        CLOSE = 0x0010,
        SYSCOMMAND = 0x0112,
    }
}
