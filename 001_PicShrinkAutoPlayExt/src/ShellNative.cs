using System;
using System.Runtime.InteropServices;

internal static partial class ShellNative
{
    /// <summary>
    /// IDropTarget Interface
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000122-0000-0000-C000-000000000046")]
    internal interface IDropTarget//UCOMIDropTarget
    {
        [PreserveSig]
        int DragEnter([In] IntPtr pDataObj, [In] UInt32 grfKeyState, [In] DropPoint pt, [In][Out] ref UInt32 pdwEffect);

        [PreserveSig]
        int DragOver([In] UInt32 grfKeyState, [In] DropPoint pt, [In][Out] ref UInt32 pdwEffect);

        [PreserveSig]
        int DragLeave();

        [PreserveSig]
        int Drop([In] IntPtr pDataObj, [In] UInt32 grfKeyState, [In] DropPoint pt, [In][Out] ref UInt32 pdwEffect);
    }

    /// <summary>
    /// IShellFolder Interface
    /// </summary>
    [ComImport]
    [GuidAttribute("000214E6-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellFolder //UCOMIShellFolder
    {
        [PreserveSig]
        uint ParseDisplayName(
            [In] IntPtr hwnd,
            [In] IntPtr pbc,
            [In, MarshalAs(UnmanagedType.LPWStr)] String pszDisplayName,
            [Out] out UInt32 pchEaten,
            [Out] out IntPtr ppidl,
            [In, Out] ref UInt32 pdwAttributes);

        [PreserveSig]
        uint EnumObjects(
            [In] IntPtr hwnd,
            [In] SHCONTF grfFlags,
            [Out] out IEnumIDList ppenumIDList);

        [PreserveSig]
        uint BindToObject(
            [In] IntPtr pidl,
            [In] IntPtr pbc,
            [In] ref Guid riid,
            [Out] out IntPtr ppv);

        [PreserveSig]
        uint BindToStorage([In] IntPtr pidl, [In] IntPtr pbc, [In] ref Guid riid,
            [MarshalAs(UnmanagedType.Interface), Out] out Object ppv);

        [PreserveSig]
        int CompareIDs([In] Int32 lParam, [In] IntPtr pidl1, [In] IntPtr pidl2);

        [PreserveSig]
        uint CreateViewObject(
            [In] IntPtr hwndOwner,
            [In] ref Guid riid,
            [MarshalAs(UnmanagedType.Interface), Out] out Object ppv);

        [PreserveSig]
        uint GetAttributesOf(
            [In] Int32 cidl,
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 0)] IntPtr[] apidl,
            [In, Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 0)] SFGAO[] rgfInOut);

        [PreserveSig]
        uint GetUIObjectOf(
            [In] IntPtr hwndOwner,
            [In] Int32 cidl,
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 0)] IntPtr[] apidl,
            [In] ref Guid riid,
            [In] IntPtr rgfReserved,
            [MarshalAs(UnmanagedType.Interface), Out] out Object ppv);

        [PreserveSig]
        uint GetDisplayNameOf([In] IntPtr pidl, [In] SHGDN uFlags, out StrRet pName);

        [PreserveSig]
        uint SetNameOf(
            [In] IntPtr hwnd,
            [In] IntPtr pidl,
            [In, MarshalAs(UnmanagedType.LPWStr)] string pszName,
            [In] SHGDN uFlags,
            [Out] out IntPtr ppidlOut);
    }

    /// <summary>
    /// IEnumIDList Interface
    /// </summary>
    [ComImport]
    [Guid("000214F2-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumIDList //UCOMIEnumIDList
    {
        [PreserveSig]
        uint Next(
            [In] uint celt,
            [Out] out IntPtr rgelt,
            [Out] out IntPtr pceltFetched);

        [PreserveSig]
        uint Skip([In] UInt32 celt);

        [PreserveSig]
        uint Reset();

        [PreserveSig]
        uint Clone([Out] out IEnumIDList ppenum);
    }

    /// <summary> 
    /// Memory Allocation
    /// </summary>
    [ComImport]
    [Guid("00000002-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IMalloc
    {
        [PreserveSig]
        IntPtr Alloc([In] uint cb);

        [PreserveSig]
        IntPtr Realloc([In] IntPtr pv, [In] uint cb);

        [PreserveSig]
        void Free([In] IntPtr pv);

        [PreserveSig]
        uint GetSize([In] IntPtr pv);

        [PreserveSig]
        short DidAlloc([In] IntPtr pv);

        [PreserveSig]
        void HeapMinimize();

    }

    /// <summary>
    /// Enumeration flags for IShellFolder.EnumObjects
    /// </summary>
    [Flags]
    internal enum SHCONTF : uint
    {
    }

    /// <summary>
    /// Attribute flags for IShellFolder.GetAttributesOf
    /// </summary>
    [Flags]
    internal enum SFGAO : uint
    {
    }

    /// <summary>
    /// Display name flags for IShellFolder.GetDisplayNameOf and SetNameOf
    /// </summary>
    [Flags]
    internal enum SHGDN : uint
    {
        SHGDN_FORPARSING = 0x8000
    }
}
