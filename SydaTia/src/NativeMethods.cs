using System.Runtime.InteropServices;

namespace SydaTia
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Sends the text to the debugger attached to the program.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern void OutputDebugStringW(string lpOutputString);
    }
}
