using System;
using System.Runtime.InteropServices;
using System.Text;


internal static partial class ShellNative
{
    [DllImport("kernel32", EntryPoint = "GlobalLock", SetLastError = true)]
    public static extern IntPtr GlobalLock(IntPtr hMem);

    [DllImport("kernel32", EntryPoint = "GlobalUnlock", SetLastError = true)]
    public static extern bool GlobalUnlock(IntPtr hMem);

    [DllImport("ole32.dll")]
    public static extern void ReleaseStgMedium(ref System.Runtime.InteropServices.ComTypes.STGMEDIUM medium);

    [DllImport("Shell32.dll")]
    public static extern IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);

    [DllImport("Shell32.dll")]
    public static extern void ILFree(IntPtr pidl);

    [DllImport("Shell32.dll")]
    public static extern Int32 SHGetMalloc(out IMalloc malloc);

    [DllImport("user32.dll", EntryPoint = "RegisterClipboardFormatW", SetLastError = true)]
    public static extern uint RegisterClipboardFormatW([MarshalAs(UnmanagedType.LPWStr)] string format);

    [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
    public static extern Int32 StrRetToBSTR(ref StrRet strRet, IntPtr pidl, [Out, MarshalAs(UnmanagedType.BStr)] out string name);

    [DllImport("shell32")]
    public static extern Int32 SHBindToParent(IntPtr pidl, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid, [Out] out IntPtr ppv, [Out] out IntPtr ppidlLast);

    [DllImport("shell32.dll", EntryPoint = "DragQueryFileW", ExactSpelling = true, CharSet = CharSet.Unicode)]
    public static extern uint DragQueryFile(IntPtr hDrop, uint iFile, [Out] StringBuilder filename, uint cch);

    private static Guid IID_IShellFolder = typeof(IShellFolder).GUID;

    public static Guid GetShellFolderIid()
    {
        return IID_IShellFolder;
    }
}
