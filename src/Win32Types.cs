using System;
using System.Runtime.InteropServices;

// The Windows types of Module1's imports. Fields follow the Windows layout where the program reads
// or writes them; the others only pass as pointers.

internal unsafe struct _GUID
{
	public uint Data1;
	public ushort Data2;
	public ushort Data3;
	public fixed byte Data4[8];
}

internal struct HWND__
{
}

internal struct _iobuf
{
}

internal struct _SYSTEMTIME
{
}

internal struct _OVERLAPPED
{
}

internal struct _SECURITY_ATTRIBUTES
{
}

internal struct _SP_DEVINFO_DATA
{
	public uint cbSize;
	public _GUID ClassGuid;
	public uint DevInst;
	public UIntPtr Reserved;
}

internal struct _SP_DEVICE_INTERFACE_DATA
{
	public uint cbSize;
	public _GUID InterfaceClassGuid;
	public uint Flags;
	public UIntPtr Reserved;
}

/// <summary>
/// The path starts at offset 4 and runs past the end of the struct, into the rest of the block.
/// </summary>
internal struct _SP_DEVICE_INTERFACE_DETAIL_DATA_W
{
	public uint cbSize;
	public char DevicePath;
}
