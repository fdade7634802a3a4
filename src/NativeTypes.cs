/*
 * Declares the native records that the program passes by pointer. The handle, COM and libpng types
 * are empty and only ever used as pointer targets; their contents stay on the native side. The
 * records that have fields are sequential, so their field order and offsets follow the Windows and
 * libpng headers. Changing a field's type or order shifts every later offset.
 */
using System.Runtime.InteropServices;

// Native types that Module1, mdichild and aviwindow use through pointers. The handle and
// library types are opaque; the records keep the Windows and libpng layouts, which the
// stand-in in stubs/ and the code read.

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct HDC__ { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct HGLRC__ { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct HWND__ { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct IAVIFile { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct IAVIStream { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct IGetFrame { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct png_struct_def { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct png_info_def { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct _iobuf { }

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _EXCEPTION_POINTERS
{
    public void* ExceptionRecord;
    public void* ContextRecord;
}

/// <summary>
/// Declaration order gives the values 0, 1 and 2, so a zero-initialized field reads as
/// uninitialized.
/// </summary>
internal enum __scrt_native_startup_state
{
    uninitialized,
    initializing,
    initialized
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _GUID
{
    public uint Data1;
    public ushort Data2;
    public ushort Data3;
    /// <summary>
    /// The fixed buffer keeps the eight bytes inline, so the struct is 16 bytes: 4 + 2 + 2 + 8.
    /// </summary>
    public fixed byte Data4[8];
}

[StructLayout(LayoutKind.Sequential)]
internal struct tagPIXELFORMATDESCRIPTOR
{
    /// <summary>
    /// With this layout the struct is 40 bytes: 8 bytes of leading fields, 20 one-byte fields and
    /// three uints. nSize is the field in which Windows expects that size.
    /// </summary>
    public ushort nSize;
    public ushort nVersion;
    public uint dwFlags;
    public byte iPixelType;
    public byte cColorBits;
    public byte cRedBits;
    public byte cRedShift;
    public byte cGreenBits;
    public byte cGreenShift;
    public byte cBlueBits;
    public byte cBlueShift;
    public byte cAlphaBits;
    public byte cAlphaShift;
    public byte cAccumBits;
    public byte cAccumRedBits;
    public byte cAccumGreenBits;
    public byte cAccumBlueBits;
    public byte cAccumAlphaBits;
    public byte cDepthBits;
    public byte cStencilBits;
    public byte cAuxBuffers;
    public byte iLayerType;
    public byte bReserved;
    public uint dwLayerMask;
    public uint dwVisibleMask;
    public uint dwDamageMask;
}

[StructLayout(LayoutKind.Sequential)]
internal struct tagBITMAPINFOHEADER
{
    /// <summary>
    /// The layout adds up to 40 bytes. In the Windows bitmap format, a positive biHeight means the
    /// rows are stored bottom-up and a negative one means top-down.
    /// </summary>
    public uint biSize;
    public int biWidth;
    public int biHeight;
    public ushort biPlanes;
    public ushort biBitCount;
    public uint biCompression;
    public uint biSizeImage;
    public int biXPelsPerMeter;
    public int biYPelsPerMeter;
    public uint biClrUsed;
    public uint biClrImportant;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal unsafe struct _AVISTREAMINFOW
{
    public uint fccType;
    public uint fccHandler;
    public uint dwFlags;
    public uint dwCaps;
    public ushort wPriority;
    public ushort wLanguage;
    public uint dwScale;
    public uint dwRate;
    public uint dwStart;
    public uint dwLength;
    public uint dwInitialFrames;
    public uint dwSuggestedBufferSize;
    public uint dwQuality;
    public uint dwSampleSize;
    /// <summary>
    /// These four ints take the place of the nested RECT; four ints in a row give the same offsets.
    /// </summary>
    public int rcFrame_left;
    public int rcFrame_top;
    public int rcFrame_right;
    public int rcFrame_bottom;
    public uint dwEditCount;
    public uint dwFormatChangeCount;
    /// <summary>
    /// A fixed char buffer always holds UTF-16 units, so this is 64 characters or 128 bytes,
    /// matching the wide-character name field.
    /// </summary>
    public fixed char szName[64];
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct AVICOMPRESSOPTIONS
{
    public uint fccType;
    public uint fccHandler;
    public uint dwKeyFrameEvery;
    public uint dwQuality;
    public uint dwBytesPerSecond;
    public uint dwFlags;
    /// <summary>
    /// lpFormat and lpParms point to buffers whose byte sizes are stored in cbFormat and cbParms.
    /// On 64-bit, four bytes of padding go in before lpParms.
    /// </summary>
    public void* lpFormat;
    public uint cbFormat;
    public void* lpParms;
    public uint cbParms;
    public uint dwInterleaveEvery;
}

[StructLayout(LayoutKind.Sequential)]
internal struct png_color_struct
{
    public byte red;
    public byte green;
    public byte blue;
}

[StructLayout(LayoutKind.Sequential)]
internal struct png_color_16_struct
{
    /// <summary>
    /// One padding byte follows index so that red sits at offset 2, which makes the struct 10 bytes
    /// in all.
    /// </summary>
    public byte index;
    public ushort red;
    public ushort green;
    public ushort blue;
    public ushort gray;
}
