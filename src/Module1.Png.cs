/*
 * Declares libpng16 entry points as cdecl P/Invokes with PreserveSig, so native results come back
 * unchanged. SuppressUnmanagedCodeSecurity skips the security stack walk on every call. The two
 * create calls return a libpng context as an opaque png_struct_def pointer. The other calls set
 * read or write transforms on that context: packing, expansion, 16-to-8-bit stripping, gray to RGB
 * and a filler channel. libpng applies transforms only if they are set on the context before the
 * rows are read or written.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

// libpng calls that file_load_png and file_save_png use besides those declared in Module1.cs.
static unsafe partial class Module1
{
    /// <summary>
    /// The first argument is the libpng version string expected by the caller. The other three are
    /// the error pointer and the error and warning callbacks; libpng falls back to its own handlers
    /// when these are null.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern png_struct_def* png_create_read_struct(sbyte* p0, void* p1, void* p2, void* p3);

    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern png_struct_def* png_create_write_struct(sbyte* p0, void* p1, void* p2, void* p3);

    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_set_packing(png_struct_def* p0);

    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_set_expand(png_struct_def* p0);

    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_set_strip_16(png_struct_def* p0);

    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_set_gray_to_rgb(png_struct_def* p0);

    /// <summary>
    /// p1 is the filler value. p2 is libpng's filler flag, which chooses whether the filler goes
    /// before or after the colour channels.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_set_filler(png_struct_def* p0, uint p1, int p2);
}
