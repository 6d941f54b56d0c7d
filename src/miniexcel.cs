using System.Runtime.InteropServices;

// Module1's Excel helpers work on these through raw offsets, so each is only sized for them.
namespace miniexcel
{
	/// <summary>
	/// Holds the FILE pointer at offset 0.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LittleEndianWriter
	{
	}

	/// <summary>
	/// Row and column as ints at 0 and 4, then the three BIFF attribute bytes at 8 to 10.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct excelValueAttributes
	{
	}

	/// <summary>
	/// The attributes, then a text pointer at 12, a double at 16 and the type at 24.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 32)]
	internal struct ExcelCell
	{
	}

	/// <summary>
	/// A record header: its id and body length as 16-bit words.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct BIFFRecord
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct excelEOF
	{
	}

	/// <summary>
	/// The row list: first, last and end pointer words.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct CMiniExcel
	{
	}
}
