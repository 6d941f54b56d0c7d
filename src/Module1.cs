/*
 * Serves as the program's entry point and as a static layer of unsafe helpers. It declares
 * P/Invoke imports for SetupAPI, user32, kernel32 file and profile calls and the MSVCR100 C
 * runtime, keeps device handles and flags, and implements a small BIFF2 spreadsheet writer over
 * raw memory at fixed byte offsets. A workbook is a first/last/end list of row records, each
 * holding a list of 32-byte cells. GetExcelCell grows both lists through GrowList and sets up new
 * entries, SetCellText and SetCellNumber fill cells, and WriteWorkbook writes BOF, one LABEL per
 * text cell and EOF through a writer whose first word is a C FILE pointer. InitializeWorkbook must
 * run before GetExcelCell, InitializeWriter with an open file before WriteWorkbook, and
 * ReleaseWorkbook and CloseWriter afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

internal partial class Module1
{
	internal static unsafe _SP_DEVICE_INTERFACE_DETAIL_DATA_W* DeviceDetailBuffer = (_SP_DEVICE_INTERFACE_DETAIL_DATA_W*)@new(6u);

	internal static _GUID DeviceClassGuid;

	internal static int UnknownIntValue;

	internal static uint UnknownUIntValue;

	internal static int DeviceFound = 0;

	internal static uint ZeroUIntValueA = 0u;

	internal static uint ZeroUIntValueB = 0u;

	internal static int ZeroIntValueB = 0;

	/// <summary>
	/// 1 while the tool is open for writing and reading.
	/// </summary>
	internal static int DeviceConnected;

	internal static uint WriteHandleError;

	internal static uint ReadHandleError;

	/// <summary>
	/// -1 is INVALID_HANDLE_VALUE, the value CreateFileW returns when it fails, so the starting
	/// state matches a failed open.
	/// </summary>
	internal static unsafe void* WriteHandle = (void*)(-1);

	internal static unsafe void* ReadHandle = (void*)(-1);

	/// <summary>
	/// SetupAPI imports return nonzero on success and zero on failure; none of them sets
	/// SetLastError, so Marshal.GetLastWin32Error does not carry their error codes.
	/// </summary>
	[DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInterfaceDetail", CharSet = CharSet.Unicode)]
	public unsafe static extern int SetupDiGetDeviceInterfaceDetail(void* DeviceInfoSet, _SP_DEVICE_INTERFACE_DATA* DeviceInterfaceData, _SP_DEVICE_INTERFACE_DETAIL_DATA_W* DeviceInterfaceDetailData, uint DeviceInterfaceDetailDataSize, uint* RequiredSize, _SP_DEVINFO_DATA* DeviceInfoData);

	[DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryProperty", CharSet = CharSet.Unicode)]
	public unsafe static extern int SetupDiGetDeviceRegistryProperty(void* DeviceInfoSet, _SP_DEVINFO_DATA* DeviceInfoData, uint Property, uint* PropertyRegDataType, byte* PropertyBuffer, uint PropertyBufferSize, uint* RequiredSize);

	[DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo", CharSet = CharSet.Unicode)]
	public unsafe static extern int SetupDiEnumDeviceInfo(void* DeviceInfoSet, uint MemberIndex, _SP_DEVINFO_DATA* DeviceInfoData);

	[DllImport("setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList", CharSet = CharSet.Unicode)]
	public unsafe static extern int SetupDiDestroyDeviceInfoList(void* DeviceInfoSet);

	[DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInterfaces", CharSet = CharSet.Unicode)]
	public unsafe static extern int SetupDiEnumDeviceInterfaces(void* DeviceInfoSet, _SP_DEVINFO_DATA* DeviceInfoData, _GUID* InterfaceClassGuid, uint MemberIndex, _SP_DEVICE_INTERFACE_DATA* DeviceInterfaceData);

	/// <summary>
	/// SetupDiGetClassDevs returns INVALID_HANDLE_VALUE (-1) on failure rather than null, and a set
	/// it returns is released with SetupDiDestroyDeviceInfoList.
	/// </summary>
	[DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevs", CharSet = CharSet.Unicode)]
	public unsafe static extern void* SetupDiGetClassDevs(_GUID* ClassGuid, char* Enumerator, HWND__* hwndParent, uint Flags);

	[DllImport("user32.dll", EntryPoint = "RegisterDeviceNotification", CharSet = CharSet.Unicode)]
	public unsafe static extern void* RegisterDeviceNotification(void* hRecipient, void* NotificationFilter, uint Flags);

	/// <summary>
	/// C runtime imports, all cdecl from MSVCR100; the _s variants take the destination size in
	/// bytes as their second argument.
	/// </summary>
	[DllImport("MSVCR100.dll", EntryPoint = "_strdup", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strdup(sbyte* p0);

	[DllImport("MSVCR100.dll", EntryPoint = "fwrite", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);

	[DllImport("MSVCR100.dll", EntryPoint = "fclose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int fclose(_iobuf* p0);

	[DllImport("MSVCR100.dll", EntryPoint = "strncpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strncpy(sbyte* p0, sbyte* p1, uint p2);

	[DllImport("MSVCR100.dll", EntryPoint = "strcpy_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strcpy_s(sbyte* p0, uint p1, sbyte* p2);

	[DllImport("MSVCR100.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* malloc(uint p0);

	[DllImport("MSVCR100.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void free(void* p0);

	[DllImport("MSVCR100.dll", EntryPoint = "vsprintf_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int vsprintf_s(sbyte* p0, uint p1, sbyte* p2, ArgIterator p3);

	[DllImport("MSVCR100.dll", EntryPoint = "strncat_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strncat_s(sbyte* p0, uint p1, sbyte* p2, uint p3);

	[DllImport("MSVCR100.dll", EntryPoint = "strcat_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strcat_s(sbyte* p0, uint p1, sbyte* p2);

	[DllImport("MSVCR100.dll", EntryPoint = "strncpy_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strncpy_s(sbyte* p0, uint p1, sbyte* p2, uint p3);

	[DllImport("MSVCR100.dll", EntryPoint = "wcsncmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int wcsncmp(char* p0, char* p1, uint p2);

	/// <summary>
	/// Profile functions work on wide strings; WritePrivateProfileStringW returns nonzero on
	/// success.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "WritePrivateProfileStringW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WritePrivateProfileStringW(char* p0, char* p1, char* p2, char* p3);

	[DllImport("MSVCR100.dll", EntryPoint = "fopen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern _iobuf* fopen(sbyte* p0, sbyte* p1);

	[DllImport("KERNEL32.dll", EntryPoint = "GetLocalTime", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void GetLocalTime(_SYSTEMTIME* p0);

	[DllImport("MSVCR100.dll", EntryPoint = "strtoul", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint strtoul(sbyte* p0, sbyte** p1, int p2);

	[DllImport("MSVCR100.dll", EntryPoint = "strncmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strncmp(sbyte* p0, sbyte* p1, uint p2);

	/// <summary>
	/// ReadFile and WriteFile report the bytes moved through p3; with null for p4 the call
	/// completes before returning on a handle opened without overlapped I/O.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "ReadFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int ReadFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

	[DllImport("KERNEL32.dll", EntryPoint = "WriteFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WriteFile(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

	[DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CloseHandle(void* p0);

	/// <summary>
	/// CreateFileW returns -1, not null, on failure; p1 is the access mask, p2 the share mode, p4
	/// the creation disposition and p5 the flags and attributes.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "CreateFileW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* CreateFileW(char* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4, uint p5, void* p6);

	[DllImport("KERNEL32.dll", EntryPoint = "GetPrivateProfileStringW", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetPrivateProfileStringW(char* p0, char* p1, char* p2, char* p3, uint p4, char* p5);

	[DllImport("MSVCR100.dll", EntryPoint = "strstr", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern sbyte* strstr(sbyte* p0, sbyte* p1);

	[DllImport("MSVCR100.dll", EntryPoint = "strlen", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint strlen(sbyte* p0);

	[DllImport("MSVCR100.dll", EntryPoint = "memcpy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memcpy(void* p0, void* p1, uint p2);

	[DllImport("MSVCR100.dll", EntryPoint = "strcmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int strcmp(sbyte* p0, sbyte* p1);

	[DllImport("MSVCR100.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* p0, void* p1, uint p2);

	/// <summary>
	/// Visual styles and text rendering are set before the first window exists; Application.Run
	/// blocks until Form1 closes, and the exit code is 0 whatever happened.
	/// </summary>
	[STAThread]
	internal static int Main(string[] args)
	{
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		Application.Run(new TpmsIDToPC.Form1());
		return 0;
	}

	/// <summary>
	/// Returns a pointer into _Str at the first match, or null when there is none; an empty _SubStr
	/// matches at _Str itself.
	/// </summary>
	internal unsafe static sbyte* FindSubstring(sbyte* _Str, sbyte* _SubStr)
	{
		return strstr(_Str, _SubStr);
	}

	/// <summary>
	/// Copies at most nSize wide characters, terminator included, into lpReturnedString and returns
	/// the count copied without the terminator; lpDefault is used when the key is absent.
	/// </summary>
	internal unsafe static uint GetPrivateProfileString(char* lpAppName, char* lpKeyName, char* lpDefault, char* lpReturnedString, uint nSize, char* lpFileName)
	{
		return GetPrivateProfileStringW(lpAppName, lpKeyName, lpDefault, lpReturnedString, nSize, lpFileName);
	}

	/// <summary>
	/// This and the next three wrappers pass a fixed destination size of 20 bytes whatever _Dest
	/// is, so _Dest must hold at least 20 bytes and the result with its terminator must fit in 20.
	/// </summary>
	internal unsafe static int CopyNarrowBounded(sbyte* _Dest, sbyte* _Source, uint _Count)
	{
		return strncpy_s(_Dest, 20u, _Source, _Count);
	}

	internal unsafe static int AppendNarrow(sbyte* _Dest, sbyte* _Source)
	{
		return strcat_s(_Dest, 20u, _Source);
	}

	internal unsafe static int AppendNarrowBounded(sbyte* _Dest, sbyte* _Source, uint _Count)
	{
		return strncat_s(_Dest, 20u, _Source, _Count);
	}

	internal unsafe static int CopyNarrow(sbyte* _Dest, sbyte* _Source)
	{
		return strcpy_s(_Dest, 20u, _Source);
	}

	internal unsafe static void ReleaseMemory(void* p)
	{
		free(p);
	}

	/// <summary>
	/// The block comes from this runtime's malloc, so ReleaseMemory can free it.
	/// </summary>
	internal unsafe static void* @new(uint size)
	{
		return malloc(size);
	}

	/// <summary>
	/// The writer's first word is the C FILE pointer, and every write in this class reads it back
	/// from that word, so this must run with an open file before WriteWorkbook.
	/// </summary>
	internal unsafe static miniexcel.LittleEndianWriter* InitializeWriter(miniexcel.LittleEndianWriter* writer, _iobuf* f)
	{
		*(_iobuf**)writer = f;
		return writer;
	}

	/// <summary>
	/// Closes the FILE stored by InitializeWriter; the word itself is left as it is, so the writer
	/// must not be used afterwards.
	/// </summary>
	internal unsafe static void CloseWriter(miniexcel.LittleEndianWriter* writer)
	{
		fclose(*(_iobuf**)writer);
	}

	/// <summary>
	/// Attributes lay out as row at byte 0, column at byte 4, then flag bytes: byte 8 holds hidden
	/// (bit 7) and locked (bit 6), byte 9 font index (bits 6 and 7) and format index (bits 0 to 5),
	/// byte 10 shaded (bit 7), border (bits 3 to 6) and alignment (bits 0 to 2).
	/// </summary>
	internal unsafe static miniexcel.excelValueAttributes* InitializeAttributes(miniexcel.excelValueAttributes* attributes)
	{
		*(int*)((nint)attributes + 4) = 0;
		*(int*)attributes = 0;
		*(sbyte*)((nint)attributes + 10) = 0;
		*(sbyte*)((nint)attributes + 9) = 0;
		*(sbyte*)((nint)attributes + 8) = 0;
		return attributes;
	}

	/// <summary>
	/// Same as the one-argument form, but sets row and column instead of zeroing them.
	/// </summary>
	internal unsafe static miniexcel.excelValueAttributes* InitializeAttributes(miniexcel.excelValueAttributes* attributes, int nRow, int nColumn)
	{
		*(int*)attributes = nRow;
		*(int*)((nint)attributes + 4) = nColumn;
		*(sbyte*)((nint)attributes + 10) = 0;
		*(sbyte*)((nint)attributes + 9) = 0;
		*(sbyte*)((nint)attributes + 8) = 0;
		return attributes;
	}

	internal unsafe static int GetRow(miniexcel.excelValueAttributes* attributes)
	{
		return *(int*)attributes;
	}

	internal unsafe static void SetRow(miniexcel.excelValueAttributes* attributes, int v)
	{
		*(int*)attributes = v;
	}

	internal unsafe static int GetColumn(miniexcel.excelValueAttributes* attributes)
	{
		return *(int*)((nint)attributes + 4);
	}

	internal unsafe static void SetColumn(miniexcel.excelValueAttributes* attributes, int v)
	{
		*(int*)((nint)attributes + 4) = v;
	}

	/// <summary>
	/// OR with -128 sets bit 7 and AND with 127 clears it; the other bits of byte 8 are kept.
	/// </summary>
	internal unsafe static void SetHidden(miniexcel.excelValueAttributes* attributes, bool v)
	{
		if (v)
		{
			*(sbyte*)((nint)attributes + 8) = (sbyte)(*(sbyte*)((nint)attributes + 8) | -128);
		}
		else
		{
			*(sbyte*)((nint)attributes + 8) = (sbyte)(*(sbyte*)((nint)attributes + 8) & 127);
		}
	}

	internal unsafe static bool IsHidden(miniexcel.excelValueAttributes* attributes)
	{
		// The byte is read unsigned, so shifting by 7 leaves just bit 7 as 0 or 1.
		return (*(byte*)((nint)attributes + 8) >> 7) != 0;
	}

	/// <summary>
	/// Bit 6 of byte 8; -65 is ~64, so the false branch clears only that bit.
	/// </summary>
	internal unsafe static void SetLocked(miniexcel.excelValueAttributes* attributes, bool v)
	{
		if (v)
		{
			*(sbyte*)((nint)attributes + 8) = (sbyte)(*(sbyte*)((nint)attributes + 8) | 64);
		}
		else
		{
			*(sbyte*)((nint)attributes + 8) = (sbyte)(*(sbyte*)((nint)attributes + 8) & -65);
		}
	}

	internal unsafe static bool IsLocked(miniexcel.excelValueAttributes* attributes)
	{
		return (*(byte*)((nint)attributes + 8) & 64) != 0;
	}

	internal unsafe static void SetShaded(miniexcel.excelValueAttributes* attributes, bool v)
	{
		if (v)
		{
			*(sbyte*)((nint)attributes + 10) = (sbyte)(*(sbyte*)((nint)attributes + 10) | -128);
		}
		else
		{
			*(sbyte*)((nint)attributes + 10) = (sbyte)(*(sbyte*)((nint)attributes + 10) & 127);
		}
	}

	internal unsafe static bool IsShaded(miniexcel.excelValueAttributes* attributes)
	{
		return (*(byte*)((nint)attributes + 10) >> 7) != 0;
	}

	/// <summary>
	/// Masked merge: ((old ^ type) &amp; 120) ^ old takes bits 3 to 6 from type and the rest from
	/// old. type is not shifted, so it must already sit in those bits. Example: old 0x82, type 0x18
	/// gives 0x9A, keeping shaded and alignment 2.
	/// </summary>
	internal unsafe static void SetBorder(miniexcel.excelValueAttributes* attributes, int type)
	{
		*(sbyte*)((nint)attributes + 10) = (sbyte)((*(sbyte*)((nint)attributes + 10) ^ type) & 120 ^ *(sbyte*)((nint)attributes + 10));
	}

	/// <summary>
	/// Returns the border bits in place, unshifted, the same form SetBorder takes.
	/// </summary>
	internal unsafe static int GetBorder(miniexcel.excelValueAttributes* attributes)
	{
		return *(sbyte*)((nint)attributes + 10) & 120;
	}

	/// <summary>
	/// Same merge with mask 7: only the low three bits of type are stored, so type 9 stores 1.
	/// </summary>
	internal unsafe static void SetAlignment(miniexcel.excelValueAttributes* attributes, int type)
	{
		*(sbyte*)((nint)attributes + 10) = (sbyte)((*(sbyte*)((nint)attributes + 10) ^ type) & 7 ^ *(sbyte*)((nint)attributes + 10));
	}

	internal unsafe static int GetAlignment(miniexcel.excelValueAttributes* attributes)
	{
		return *(sbyte*)((nint)attributes + 10) & 7;
	}

	/// <summary>
	/// Only the low two bits of v survive, stored at bits 6 and 7 of byte 9, above the format
	/// index, whose bits 0 to 5 are kept. Example: v = 3 writes 0xC0, and v = 5 stores 1.
	/// </summary>
	internal unsafe static void SetFontIndex(miniexcel.excelValueAttributes* attributes, int v)
	{
		*(sbyte*)((nint)attributes + 9) = (sbyte)(v << 6 & 192 | *(sbyte*)((nint)attributes + 9) & 63);
	}

	/// <summary>
	/// The arithmetic shift of the signed byte brings in sign bits, which &amp; 3 removes.
	/// </summary>
	internal unsafe static int GetFontIndex(miniexcel.excelValueAttributes* attributes)
	{
		return *(sbyte*)((nint)attributes + 9) >> 6 & 3;
	}

	/// <summary>
	/// Same merge with mask 63, keeping the font index bits. Example: v = 70 (0x46) stores 6.
	/// </summary>
	internal unsafe static void SetFormatIndex(miniexcel.excelValueAttributes* attributes, int v)
	{
		*(sbyte*)((nint)attributes + 9) = (sbyte)((*(sbyte*)((nint)attributes + 9) ^ v) & 63 ^ *(sbyte*)((nint)attributes + 9));
	}

	internal unsafe static int GetFormatIndex(miniexcel.excelValueAttributes* attributes)
	{
		return *(sbyte*)((nint)attributes + 9) & 63;
	}

	/// <summary>
	/// Id 10 is the BIFF EOF record and its body is empty, so only the 4-byte header is written,
	/// built in the record's own memory.
	/// </summary>
	internal unsafe static void WriteEndOfFile(miniexcel.excelEOF* record, miniexcel.LittleEndianWriter* pWriter)
	{
		WriteBiffRecord((miniexcel.BIFFRecord*)record, pWriter, 10, 0);
	}

	/// <summary>
	/// Stores the id and body length in the record as little-endian 16-bit words and writes them.
	/// The caller writes the body after it.
	/// </summary>
	internal unsafe static void WriteBiffRecord(miniexcel.BIFFRecord* record, miniexcel.LittleEndianWriter* pWriter, int id, int length)
	{
		// Only the low 16 bits of id and length are kept. Example: id 4 with length 11 gives bytes
		// 04 00 0B 00.
		byte* header = (byte*)record;
		header[0] = (byte)id;
		header[1] = (byte)(id >> 8);
		header[2] = (byte)length;
		header[3] = (byte)(length >> 8);
		fwrite(record, 1u, 4u, *(_iobuf**)pWriter);
	}

	/// <summary>
	/// Writes the workbook as a BIFF2 worksheet: BOF, one LABEL per text cell, then EOF. A LABEL
	/// holds row and column as 16-bit words, the cell's attribute bytes 8 to 10, a length byte
	/// and at most 255 characters.
	/// </summary>
	internal unsafe static void WriteWorkbook(miniexcel.CMiniExcel* workbook, miniexcel.LittleEndianWriter* pWriter)
	{
		miniexcel.BIFFRecord record;
		// 263 bytes is the 8 fixed LABEL bytes plus the 255-character maximum; the BOF body reuses
		// the first four bytes.
		byte* body = stackalloc byte[263];
		// Version 2, and 0x0010 for a worksheet.
		body[0] = 2;
		body[2] = 16;
		// Id 9 with a 4-byte body is the BIFF2 BOF record, which has to lead the stream.
		WriteBiffRecord(&record, pWriter, 9, 4);
		fwrite(body, 1u, 4u, *(_iobuf**)pWriter);
		// The workbook's first two words are its first and last row pointers; rows are four
		// pointer words apart and cells 32 bytes apart, the layout GetExcelCell builds.
		byte* lastRow = *(byte**)((nint)workbook + sizeof(void*));
		for (byte* row = *(byte**)workbook; row != lastRow; row += 4 * sizeof(void*))
		{
			byte* lastCell = *(byte**)(row + sizeof(void*));
			for (byte* cell = *(byte**)row; cell != lastCell; cell += 32)
			{
				// Only text cells (type 2) become LABEL records; number cells (type 1) and empty
				// cells (type 0) are not written.
				if (GetCellType((miniexcel.ExcelCell*)cell) == 2)
				{
					sbyte* text = GetCellText((miniexcel.ExcelCell*)cell);
					// The single length byte caps text at 255, so longer strings are cut, not
					// split.
					uint length = Math.Min(strlen(text), 255u);
					int rowIndex = GetRow((miniexcel.excelValueAttributes*)cell);
					int columnIndex = GetColumn((miniexcel.excelValueAttributes*)cell);
					// Row and column go out as little-endian 16-bit words, so values above 65535
					// lose their high bits.
					body[0] = (byte)rowIndex;
					body[1] = (byte)(rowIndex >> 8);
					body[2] = (byte)columnIndex;
					body[3] = (byte)(columnIndex >> 8);
					memcpy(body + 4, cell + 8, 3u);
					body[7] = (byte)length;
					memcpy(body + 8, text, length);
					// Example: text ABC at row 1, column 2 gives header 04 00 0B 00, then body 01
					// 00 02 00, three attribute bytes, 03, and A B C.
					WriteBiffRecord(&record, pWriter, 4, (int)(8 + length));
					fwrite(body, 1u, 8 + length, *(_iobuf**)pWriter);
				}
			}
		}
		// excelEOF serves only as scratch space for the header that WriteBiffRecord fills in.
		miniexcel.excelEOF eof;
		WriteEndOfFile(&eof, pWriter);
	}

	/// <summary>
	/// 0 is empty, 1 number and 2 text, as set by InitializeCell, SetCellNumber, SetCellText and
	/// ClearCellText.
	/// </summary>
	internal unsafe static int GetCellType(miniexcel.ExcelCell* cell)
	{
		return *(int*)((nint)cell + 24);
	}

	/// <summary>
	/// A cell is 32 bytes: attributes at 0 to 10, text pointer at 12, number at 16 and type at 24;
	/// it starts empty with no text.
	/// </summary>
	internal unsafe static miniexcel.ExcelCell* InitializeCell(miniexcel.ExcelCell* cell)
	{
		*(int*)((nint)cell + 4) = 0;
		*(int*)cell = 0;
		*(sbyte*)((nint)cell + 10) = 0;
		*(sbyte*)((nint)cell + 9) = 0;
		*(sbyte*)((nint)cell + 8) = 0;
		*(sbyte**)((nint)cell + 12) = null;
		*(double*)((nint)cell + 16) = 0d;
		*(int*)((nint)cell + 24) = 0;
		return cell;
	}

	/// <summary>
	/// Neither the text pointer nor the type is reset, so the cell must not be read or released
	/// again afterwards; ClearCellText is the form that also nulls them.
	/// </summary>
	internal unsafe static void ReleaseCell(miniexcel.ExcelCell* cell)
	{
		sbyte* text = *(sbyte**)((nint)cell + 12);
		if (text != null)
		{
			free(text);
		}
	}

	/// <summary>
	/// Earlier text stays allocated and pointed to; SetCellText, ClearCellText or ReleaseRow frees
	/// it later.
	/// </summary>
	internal unsafe static miniexcel.ExcelCell* SetCellNumber(miniexcel.ExcelCell* cell, double v)
	{
		*(int*)((nint)cell + 24) = 1;
		*(double*)((nint)cell + 16) = v;
		return cell;
	}

	internal unsafe static double GetCellNumber(miniexcel.ExcelCell* cell)
	{
		return *(double*)((nint)cell + 16);
	}

	/// <summary>
	/// The previous copy is freed before v is duplicated, so repeated calls don't pile up old
	/// strings. The copy comes from MSVCR100's malloc and must go back through free from that
	/// same runtime.
	/// </summary>
	internal unsafe static miniexcel.ExcelCell* SetCellText(miniexcel.ExcelCell* cell, sbyte* v)
	{
		*(int*)((nint)cell + 24) = 2;
		sbyte* text = *(sbyte**)((nint)cell + 12);
		if (text != null)
		{
			free(text);
		}
		*(sbyte**)((nint)cell + 12) = strdup(v);
		return cell;
	}

	/// <summary>
	/// The string belongs to the cell and stays valid until the next SetCellText, ClearCellText or
	/// release of the cell.
	/// </summary>
	internal unsafe static sbyte* GetCellText(miniexcel.ExcelCell* cell)
	{
		return *(sbyte**)((nint)cell + 12);
	}

	/// <summary>
	/// Unlike ReleaseCell, this nulls the pointer and sets type 0, so the cell can be reused or
	/// released again.
	/// </summary>
	internal unsafe static void ClearCellText(miniexcel.ExcelCell* cell)
	{
		sbyte* text = *(sbyte**)((nint)cell + 12);
		if (text != null)
		{
			free(text);
			*(sbyte**)((nint)cell + 12) = null;
		}
		*(int*)((nint)cell + 24) = 0;
	}

	/// <summary>
	/// Three null pointer words mark an empty row list, which ReleaseSheets treats as nothing to
	/// free. A row's cell list starts with the same three words.
	/// </summary>
	internal unsafe static miniexcel.CMiniExcel* InitializeWorkbook(miniexcel.CMiniExcel* workbook)
	{
		*(void**)workbook = null;
		*(void**)((nint)workbook + sizeof(void*)) = null;
		*(void**)((nint)workbook + 2 * sizeof(void*)) = null;
		return workbook;
	}

	/// <summary>
	/// Rows are kept dense: the row list grows to hold row, and that row's cell list to hold
	/// column, each new cell knowing its place. The pointer holds only until the next call, which
	/// may move the cells.
	/// </summary>
	internal unsafe static miniexcel.ExcelCell* GetExcelCell(miniexcel.CMiniExcel* workbook, uint row, uint column)
	{
		// A row record is four pointer words; its first three are the cell list's first/last/end,
		// as InitializeWorkbook sets them.
		uint rowSize = (uint)(4 * sizeof(void*));
		uint held = GrowList((byte*)workbook, row + 1, rowSize);
		byte* rowRecord = *(byte**)workbook + row * rowSize;
		// Only row records added by GrowList, from index held up to row, are set up; when row
		// already existed the loop does not run. Example: on an empty workbook, row 2 adds and
		// empties records 0, 1 and 2.
		for (byte* added = *(byte**)workbook + held * rowSize; added <= rowRecord; added += rowSize)
		{
			InitializeWorkbook((miniexcel.CMiniExcel*)added);
		}
		// rowRecord was computed after the rows grew, since GrowList may have moved them; the cell
		// list grows through the three words inside the row record.
		held = GrowList(rowRecord, column + 1, 32u);
		byte* cells = *(byte**)rowRecord;
		// New cells get their own row and column, so WriteWorkbook reads position from the cell
		// alone. Example: column 1 in a fresh row sets up cells 0 and 1.
		for (uint index = held; index <= column; index++)
		{
			miniexcel.ExcelCell* cell = InitializeCell((miniexcel.ExcelCell*)(cells + index * 32));
			SetRow((miniexcel.excelValueAttributes*)cell, (int)row);
			SetColumn((miniexcel.excelValueAttributes*)cell, (int)index);
		}
		return (miniexcel.ExcelCell*)(cells + column * 32);
	}

	/// <summary>
	/// Makes a first/last/end list hold at least count items of size bytes, moving it to a block
	/// twice as large when it is full. Returns how many it held before, for the caller to set up.
	/// </summary>
	internal unsafe static uint GrowList(byte* list, uint count, uint size)
	{
		// A list that was never grown has first and last both null, so held comes out 0.
		byte* first = *(byte**)list;
		uint held = (uint)((*(byte**)(list + sizeof(void*)) - first) / size);
		if (count <= held)
		{
			return held;
		}
		// Example: held 3, capacity 4, count 6 grows to max(6, 8) = 8 items, copies 3, and sets
		// last to item 6; items 3 to 5 are left unset for the caller, and 3 is returned.
		uint capacity = (uint)((*(byte**)(list + 2 * sizeof(void*)) - first) / size);
		if (count > capacity)
		{
			capacity = Math.Max(count, capacity * 2);
			byte* block = (byte*)@new(capacity * size);
			// The copy is bytewise, so pointers stored in the items, such as a row's cell list or
			// a cell's text, still point to their own blocks after the move.
			if (first != null)
			{
				memcpy(block, first, held * size);
				ReleaseMemory(first);
			}
			first = block;
			*(byte**)list = first;
			*(byte**)(list + 2 * sizeof(void*)) = first + capacity * size;
		}
		*(byte**)(list + sizeof(void*)) = first + count * size;
		return held;
	}

	internal unsafe static void ReleaseWorkbook(miniexcel.CMiniExcel* workbook)
	{
		// Frees every row, cell and text and leaves the workbook empty and usable again.
		ReleaseSheets((byte*)workbook);
	}

	internal unsafe static void ReleaseSheets(byte* sheets)
	{
		byte* first = *(byte**)sheets;
		// Pointers are read and cleared as pointer-size words at word offsets 0, 1 and 2.
		// Clearing all three words afterwards turns a second call into a no-op through this null
		// check.
		if (first != null)
		{
			byte* last = *(byte**)(sheets + sizeof(void*));
			// Each row record is four pointer words and starts with its first and last cell
			// pointers. Every row's cells are freed before the block holding the rows, because the
			// rows live inside that block.
			for (byte* row = first; row != last; row += 4 * sizeof(void*))
			{
				ReleaseRow(row);
			}
			ReleaseMemory(first);
		}
		InitializeWorkbook((miniexcel.CMiniExcel*)sheets);
	}

	/// <summary>
	/// Frees each cell's text, then the cell block, then empties the record, doing per cell what
	/// ReleaseCell does.
	/// </summary>
	internal unsafe static void ReleaseRow(byte* row)
	{
		byte* first = *(byte**)row;
		if (first != null)
		{
			byte* last = *(byte**)(row + sizeof(void*));
			for (byte* cell = first; cell != last; cell += 32)
			{
				void* text = *(void**)(cell + 12);
				if (text != null)
				{
					free(text);
				}
			}
			ReleaseMemory(first);
		}
		InitializeWorkbook((miniexcel.CMiniExcel*)row);
	}
}
