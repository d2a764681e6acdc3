/*
 * Exposes ole32's RevokeDragDrop, which unregisters a window as a drop target and returns an
 * HRESULT.
 */
using System;
using System.Runtime.InteropServices;

namespace TORRADOR.GARVARO.Win32
{
    public class OLE32
    {
        [DllImport ("ole32.dll", EntryPoint="RevokeDragDrop")]
        public static extern int RevokeDragDrop(IntPtr hWnd);
    }
}
