using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using Visibility = System.Windows.Visibility;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Microsoft.Shell
{
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        [DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = CharSet.Unicode)]
        static extern IntPtr _CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] string cmdLine,
            out Int32 numArgs);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        static extern IntPtr _LocalFree(IntPtr hMem);

#pragma warning disable 6506
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            IntPtr argv = IntPtr.Zero;
            try
            {
                int numArg;
                argv = _CommandLineToArgvW(cmdLine, out numArg);
                if (argv == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }
                var result = new string[numArg];

                for (int i = 0; i < numArg; i++)
                {
                    IntPtr currArg = Marshal.ReadIntPtr(argv, i * Marshal.SizeOf(typeof(IntPtr)));
                    result[i] = Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally
            {
                IntPtr p = _LocalFree(argv);
                // Otherwise LocalFree failed.
                Assert.AreEqual(IntPtr.Zero, p);
            }
        }
#pragma warning restore 6506

        /// <summary>
        /// Delegate type of methods that can receive messages.
        /// </summary>
        /// <param name="uMsg">Message being sent.</param>
        /// <param name="wParam">Additional data. This depends on the actual message being sent</param>
        /// <param name="lParam">Additional data. This depends on the actual message being sent</param>
        /// <param name="handled">Indicates if the message was handled or not</param>
        /// <returns>IntPtr of data regarding the result of the processing of the message. The possible values depend on the message being sent.</returns>
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);
    }
}
