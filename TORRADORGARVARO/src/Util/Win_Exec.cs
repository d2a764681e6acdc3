using System;
using System.Runtime.InteropServices;

namespace TORRADOR.GARVARO.Util
{
	/// <summary>
	/// Summary description for Win_Exec.
	/// </summary>
	public class Win_Exec
	{
        /// <summary>
        /// External Prototype for Win_Exec
        /// </summary>
        /// <param name="lpCmdLine"></param>
        /// <param name="nCmdShow"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError=true)]
        public static extern int WinExec(
            string lpCmdLine, 
            int nCmdShow
            );

        /// <summary>
        /// External prototype for shell execute
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="wcsOperation"></param>
        /// <param name="wcsFile"></param>
        /// <param name="wcsParameters"></param>
        /// <param name="wcsDirectory"></param>
        /// <param name="nShowCmd"></param>
        /// <returns>a value above 32 on success, else an error code</returns>
        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecuteW(
            System.IntPtr hwnd,
            [MarshalAs(UnmanagedType.LPWStr)]
            string wcsOperation,
            [MarshalAs(UnmanagedType.LPWStr)]
            string wcsFile,
            [MarshalAs(UnmanagedType.LPWStr)]
            string wcsParameters,
            [MarshalAs(UnmanagedType.LPWStr)]
            string wcsDirectory,
            int nShowCmd
            );
	}
}
