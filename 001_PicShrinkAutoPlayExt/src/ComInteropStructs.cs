using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

internal sealed partial class ItemIdList
{
    public ItemIdList(IntPtr value)
    {
        this.m_Value = value;
        this.m_Size = IntPtr.Add(value, IntPtr.Size);
    }

    private IntPtr m_Value;
    private IntPtr m_Size;

    public IntPtr GetHandle()
    {
        return m_Value;
    }

    /// <summary>
    /// Number of items (CIDA.cidl)
    /// </summary>
    public int GetCount()
    {
        return Marshal.ReadInt32(m_Value);
    }

    public IntPtr GetParentFolder()
    {
        return GetItem(0);
    }

    /// <summary>
    /// Id list at CIDA.aoffset[index]: 0 is the parent folder, 1..count the items
    /// </summary>
    public IntPtr GetItem(int index)
    {
        return IntPtr.Add(m_Value, Marshal.ReadInt32(m_Value, sizeof(uint) * (index + 1)));
    }

    public static explicit operator IntPtr(ItemIdList pidl)
    {
        return pidl.m_Value;
    }

    public static explicit operator ItemIdList(IntPtr pidl)
    {
        return new ItemIdList(pidl);
    }
}

internal sealed partial class PidlHandle : IDisposable
{
    public IntPtr pidl;

    public PidlHandle()
    {
        pidl = IntPtr.Zero;
    }

    public PidlHandle(IntPtr value)
    {
        pidl = value;
    }

    public bool IsNull()
    {
        return IntPtr.Zero.Equals(pidl);
    }

    public IntPtr GetPidl()
    {
        return pidl;
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
        if (!IntPtr.Zero.Equals(pidl))
        {
            ShellNative.IMalloc pMalloc = null;
            ShellNative.SHGetMalloc(out pMalloc);
            try
            {
                pMalloc.Free(pidl);
            }
            finally
            {
                Marshal.ReleaseComObject(pMalloc);
            }
        }
    }

    public static explicit operator IntPtr(PidlHandle pCoTaskMemory)
    {
        return pCoTaskMemory.pidl;
    }

    public static explicit operator PidlHandle(IntPtr pCoTaskMemory)
    {
        return new PidlHandle(pCoTaskMemory);
    }
}

internal static partial class ShellNative
{
	[StructLayout(LayoutKind.Explicit)]
	internal struct StrRet
	{
		[FieldOffset(0)]
		public UInt32 Kind;

		[FieldOffset(4)] // OleString must be aligned at this offset (8 on a 64bit machine)
		public IntPtr OleString;

		[FieldOffset(4)] // Pointer is in same place as OleString
		public IntPtr Pointer;

		[FieldOffset(4)]
		public UInt32 Offset;

		[FieldOffset(4)]
		public IntPtr CString;
	}

	internal struct DropPoint
	{
		public DropPoint(int x, int y)
		{
			X = x;
			Y = y;
		}

		public Int32 X;
		public Int32 Y;

		public override string ToString()
		{
			string coordinateStr = String.Format("x: {0}, y: {1}",
			   X, Y);
			return coordinateStr;
		}
	}
}
