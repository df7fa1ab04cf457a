// Stand-in for the Aspen reader device layer: no reader hardware here.
using System;

namespace Aspen.Mvvm.Domain
{
    /// <summary>
    /// Holds the current reader and the shell's window handle.
    /// </summary>
    public static class CurrentDeviceSingleton
    {
        /// <summary>
        /// Gets or sets the current reader.
        /// </summary>
        public static CodeDevice Single { get; set; }

        /// <summary>
        /// Gets or sets the window handle of the shell.
        /// </summary>
        public static IntPtr ShellPtr { get; set; }
    }
}
