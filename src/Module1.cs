/*
 * Declares the module's shared static state and its native imports. The fixed-address fields hold
 * module lifetime state: domain_unload reads initialized and flips uninitialized, domain_add_ref
 * and domain_release drive domain_ref_count, and _initatexit_app_domain fills the app-domain exit
 * table fields. The extern methods bind Win32 pointer encoding, the AVI file and stream API,
 * OpenGL and WGL, GDI pixel formats, C runtime memory, file and shutdown calls, and libpng reading
 * and writing. Several imports must be used in pairs or in order: AVIFileInit before AVIFileExit,
 * GetDC before ReleaseDC, malloc before free, and libpng create calls before the matching destroy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using CrtImplementationDetails;

static partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps this static value-type field at one address for the life of the
    /// domain, so a native pointer to it stays valid; reset_fd puts it back to default(Progress).
    /// </summary>
    [FixedAddressValueType]
    internal static Progress fd;

    /// <summary>
    /// Kept as int rather than bool because domain_unload uses Interlocked.Exchange on it, and only
    /// the caller that swaps 0 for 1 runs the unload body; reset_uninitialized puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitialized;

    /// <summary>
    /// reset_fg is the only code shown that writes this field, setting it to default(Progress).
    /// </summary>
    [FixedAddressValueType]
    internal static Progress fg;

    /// <summary>
    /// domain_unload does nothing while this is 0, so teardown never runs for a module that did not
    /// finish starting; reset_initialized clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int initialized;

    /// <summary>
    /// reset_fm puts this field back to default(Progress).
    /// </summary>
    [FixedAddressValueType]
    internal static Progress fm;

    /// <summary>
    /// reset_fo sets this back to false.
    /// </summary>
    [FixedAddressValueType]
    internal static bool fo;

    /// <summary>
    /// reset_fp puts this field back to default(Progress).
    /// </summary>
    [FixedAddressValueType]
    internal static Progress fp;

    /// <summary>
    /// Set equal to __onexitbegin_app_domain by _initatexit_app_domain, so begin equal to end means
    /// an empty exit list; like begin, it holds an encoded pointer.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// A raw GCHandle value; get_domain_handle returns null while it is null and otherwise rebuilds
    /// the handle with GCHandle.FromIntPtr, and set_domain_object nulls it before storing a new
    /// object.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static void* domain_handle;

    /// <summary>
    /// domain_add_ref resets this to 0 when no domain object exists and then adds one, and
    /// domain_release clears the object when it falls back to 0, so calls must stay balanced.
    /// </summary>
    [FixedAddressValueType]
    internal static int domain_ref_count;

    /// <summary>
    /// Set to 32 next to a 128-byte AllocHGlobal, which is 128 / 32 = 4 bytes per slot, the pointer
    /// size that the int-based handle code in this class also assumes.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Holds the EncodePointer result for the 128-byte exit table, not a usable address; it must
    /// pass through DecodePointer before any read or write.
    /// </summary>
    [FixedAddressValueType]
    internal unsafe static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Reverses EncodePointer within the same process; the ReliabilityContract lets it be called
    /// from constrained regions such as teardown paths.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint="DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Used by _initatexit_m and _initatexit_app_domain to store the exit-table pointers in encoded
    /// form.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint="EncodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Drops one reference on a stream from AVIFileGetStream, AVIFileCreateStreamW or
    /// AVIMakeCompressedStream; each such stream needs its own release.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint AVIStreamRelease(IAVIStream* p0);

    /// <summary>
    /// The size is a 32-bit uint. A full wxyz_work table of 2^24 entries at 12 bytes each is
    /// 16,777,216 * 12 = 201,326,592 bytes, which fits.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* malloc(uint p0);

    /// <summary>
    /// Opens an AVI file for the wide-character path in p1 with the open flags in p2; a return of 0
    /// means success, and AVIFileInit must have run first.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIFileOpenW(IAVIFile** p0, char* p1, uint p2, _GUID* p3);

    /// <summary>
    /// Releases the IAVIFile from AVIFileOpenW; streams taken from it are released separately with
    /// AVIStreamRelease.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint AVIFileRelease(IAVIFile* p0);

    /// <summary>
    /// Like every gl call here, it acts on the context made current on the calling thread by
    /// wglMakeCurrent.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glOrtho(double p0, double p1, double p2, double p3, double p4, double p5);

    /// <summary>
    /// p2 gives the size of the structure p1 points to, so the call writes no more than that.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIStreamInfoW(IAVIStream* p0, _AVISTREAMINFOW* p1, int p2);

    /// <summary>
    /// Binds the GL context to the device context for the calling thread only.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int wglMakeCurrent(HDC__* p0, HGLRC__* p1);

    /// <summary>
    /// Shows the compression options dialog; the option pointers it fills in p4 must later be
    /// released with AVISaveOptionsFree.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVISaveOptions(HWND__* p0, uint p1, int p2, IAVIStream** p3, AVICOMPRESSOPTIONS** p4);

    /// <summary>
    /// Each device context taken here must be returned with ReleaseDC for the same window handle.
    /// </summary>
    [DllImport("user32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern HDC__* GetDC(HWND__* p0);

    /// <summary>
    /// Turns off the GL capability named by p0.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glDisable(uint p0);

    /// <summary>
    /// Sets the value that glClear writes into the depth buffer.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glClearDepth(double p0);

    /// <summary>
    /// Sets the current colour from four byte channels, 0 to 255 each.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glColor4ub(byte p0, byte p1, byte p2, byte p3);

    /// <summary>
    /// Wraps the source stream p1 in a new compressed stream returned through p0, which needs its
    /// own AVIStreamRelease.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIMakeCompressedStream(IAVIStream** p0, IAVIStream* p1, AVICOMPRESSOPTIONS* p2, _GUID* p3);

    /// <summary>
    /// Releases memory from this C runtime's malloc or realloc; conv_wxyz_final uses it on
    /// wxyz_work and then nulls the pointer so a second call does nothing.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void free(void* p0);

    /// <summary>
    /// Pushes queued GL commands to the driver without waiting for them to finish.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glFlush();

    /// <summary>
    /// Only valid between glBegin and glEnd.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glVertex2f(float p0, float p1);

    /// <summary>
    /// Uploads pixel data from p8 into the texture currently bound with glBindTexture.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glTexImage2D(uint p0, int p1, int p2, int p3, int p4, int p5, uint p6, uint p7, void* p8);

    /// <summary>
    /// Adds a new stream to the file, described by p2, and returns it through p1.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIFileCreateStreamW(IAVIFile* p0, IAVIStream** p1, _AVISTREAMINFOW* p2);

    /// <summary>
    /// The context should no longer be current on any thread when it is deleted.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int wglDeleteContext(HGLRC__* p0);

    /// <summary>
    /// The stream format must be set before any AVIStreamWrite on that stream.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIStreamSetFormat(IAVIStream* p0, int p1, void* p2, int p3);

    /// <summary>
    /// Sets the colour that glClear uses for the colour buffer, each channel in 0 to 1.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glClearColor(float p0, float p1, float p2, float p3);

    /// <summary>
    /// Reads samples starting at p1 into the buffer p3 of p4 bytes; p5 and p6 report the bytes and
    /// samples read.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIStreamRead(IAVIStream* p0, int p1, int p2, void* p3, int p4, int* p5, int* p6);

    /// <summary>
    /// Gives the first sample number of the stream, which need not be 0.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIStreamStart(IAVIStream* p0);

    /// <summary>
    /// Opens a primitive that glEnd must close; only vertex-level GL calls are valid in between.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glBegin(uint p0);

    /// <summary>
    /// Ends the frame-decoding session opened by AVIStreamGetFrameOpen.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIStreamGetFrameClose(IGetFrame* p0);

    /// <summary>
    /// Frees p0 texture names from the array p1.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glDeleteTextures(int p0, uint* p1);

    /// <summary>
    /// Sets a parameter on the currently bound texture.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glTexParameteri(uint p0, uint p1, int p2);

    /// <summary>
    /// Gives the stream length in samples, counted from AVIStreamStart.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIStreamLength(IAVIStream* p0);

    /// <summary>
    /// Must be called before the other AVIFile calls, and balanced by AVIFileExit.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void AVIFileInit();

    /// <summary>
    /// Replaces the matrix chosen by glMatrixMode with the identity.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glLoadIdentity();

    /// <summary>
    /// Prepares decoding of a stream into frames of the format p1 asks for; the session must end
    /// with AVIStreamGetFrameClose.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern IGetFrame* AVIStreamGetFrameOpen(IAVIStream* p0, tagBITMAPINFOHEADER* p1);

    /// <summary>
    /// Blocks the calling thread for p0 milliseconds.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void Sleep(uint p0);

    /// <summary>
    /// The device context must already have a pixel format from SetPixelFormat.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern HGLRC__* wglCreateContext(HDC__* p0);

    /// <summary>
    /// Sets the blend factors used while blending is on through glEnable.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glBlendFunc(uint p0, uint p1);

    /// <summary>
    /// Sets the width in pixels of lines drawn after this call.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glLineWidth(float p0);

    /// <summary>
    /// Writes a block of p0 by p1 pixels from p4 at the current raster position.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glDrawPixels(int p0, int p1, uint p2, uint p3, void* p4);

    /// <summary>
    /// Selects which matrix later glLoadIdentity and glOrtho calls change.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glMatrixMode(uint p0);

    /// <summary>
    /// Returns the index of the closest pixel format to the descriptor, or 0 when none matches.
    /// </summary>
    [DllImport("gdi32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int ChoosePixelFormat(HDC__* p0, tagPIXELFORMATDESCRIPTOR* p1);

    /// <summary>
    /// Returns a new block that may have moved; the old pointer is no longer valid after a
    /// successful call.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* realloc(void* p0, uint p1);

    /// <summary>
    /// Sets the texture coordinate used by the next vertex.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glTexCoord2f(float p0, float p1);

    /// <summary>
    /// Frees the p0 option structures filled by AVISaveOptions.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVISaveOptionsFree(int p0, AVICOMPRESSOPTIONS** p1);

    /// <summary>
    /// Balances AVIFileInit once all files and streams are released.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void AVIFileExit();

    /// <summary>
    /// p3 passes in the buffer size and returns the size of the format data.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIStreamReadFormat(IAVIStream* p0, int p1, void* p2, int* p3);

    /// <summary>
    /// Closes the primitive opened by glBegin.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glEnd();

    /// <summary>
    /// Like glVertex2f, only valid between glBegin and glEnd.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glVertex3f(float p0, float p1, float p2);

    /// <summary>
    /// Turns on the GL capability named by p0.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glEnable(uint p0);

    /// <summary>
    /// Writes p0 new texture names into p1.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glGenTextures(int p0, uint* p1);

    /// <summary>
    /// Makes texture p1 current for target p0, so later texture calls act on it.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glBindTexture(uint p0, uint p1);

    /// <summary>
    /// Shows the back buffer of a double-buffered pixel format.
    /// </summary>
    [DllImport("gdi32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int SwapBuffers(HDC__* p0);

    /// <summary>
    /// Gets the stream of type p2 at index p3 from the file; it needs its own AVIStreamRelease.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIFileGetStream(IAVIFile* p0, IAVIStream** p1, uint p2, int p3);

    /// <summary>
    /// Clears the buffers selected by the bit mask p0.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glClear(uint p0);

    /// <summary>
    /// Writes p2 samples from p3, p4 bytes long, starting at sample p1; the stream format must be
    /// set first.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int AVIStreamWrite(IAVIStream* p0, int p1, int p2, void* p3, int p4, uint p5, int* p6, int* p7);

    /// <summary>
    /// Milliseconds as a uint that wraps after 2^32 ms, about 49.7 days; subtracting two readings
    /// as uint still gives the right interval across the wrap, for example 5 - 4294967290 = 11.
    /// </summary>
    [DllImport("winmm.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint timeGetTime();

    /// <summary>
    /// The frame it returns belongs to the IGetFrame session, so it should be used or copied before
    /// that session is closed.
    /// </summary>
    [DllImport("avifil32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* AVIStreamGetFrame(IGetFrame* p0, int p1);

    /// <summary>
    /// Maps normalised device coordinates to a window rectangle of p2 by p3 pixels.
    /// </summary>
    [DllImport("opengl32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void glViewport(int p0, int p1, int p2, int p3);

    /// <summary>
    /// Returns a device context taken by GetDC; p0 must be the same window handle.
    /// </summary>
    [DllImport("user32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int ReleaseDC(HWND__* p0, HDC__* p1);

    /// <summary>
    /// A window's pixel format can be set once, so this belongs before wglCreateContext.
    /// </summary>
    [DllImport("gdi32.dll", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int SetPixelFormat(HDC__* p0, int p1, tagPIXELFORMATDESCRIPTOR* p2);

    /// <summary>
    /// Finishes the PNG stream after png_write_image.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_write_end(png_struct_def* p0, png_info_def* p1);

    /// <summary>
    /// Reads width, height, bit depth and colour type from the info struct after png_read_info.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint png_get_IHDR(png_struct_def* p0, png_info_def* p1, uint* p2, uint* p3, int* p4, int* p5, int* p6, int* p7, int* p8);

    /// <summary>
    /// The info struct belongs to p0 and is freed by the matching read or write destroy call.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern png_info_def* png_create_info_struct(png_struct_def* p0);

    /// <summary>
    /// Returns the palette and its entry count when the image has one, and 0 when not.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint png_get_PLTE(png_struct_def* p0, png_info_def* p1, png_color_struct** p2, int* p3);

    /// <summary>
    /// Header values must be set before png_write_info.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_set_IHDR(png_struct_def* p0, png_info_def* p1, uint p2, uint p3, int p4, int p5, int p6, int p7, int p8);

    /// <summary>
    /// Frees the read struct and the info structs given; each pointer slot is passed by address.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_destroy_read_struct(png_struct_def** p0, png_info_def** p1, png_info_def** p2);

    /// <summary>
    /// Opens a C FILE for libpng from narrow-character path and mode strings, and returns 0 on
    /// success.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int fopen_s(_iobuf** p0, sbyte* p1, sbyte* p2);

    /// <summary>
    /// Returns the transparency data when present, and 0 when it is not.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint png_get_tRNS(png_struct_def* p0, png_info_def* p1, byte** p2, int* p3, png_color_16_struct** p4);

    /// <summary>
    /// Gives the bytes per row, which sizes each buffer in the row array given to png_read_image.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint png_get_rowbytes(png_struct_def* p0, png_info_def* p1);

    /// <summary>
    /// Returns 0 when the bytes match the PNG signature.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int png_sig_cmp(byte* p0, uint p1, uint p2);

    /// <summary>
    /// Reads chunks up to the image data; header and palette getters depend on it.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_read_info(png_struct_def* p0, png_info_def* p1);

    /// <summary>
    /// Sets the palette of p3 entries for writing.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_set_PLTE(png_struct_def* p0, png_info_def* p1, png_color_struct* p2, int p3);

    /// <summary>
    /// Binds the open FILE to the PNG struct; fclose belongs after the matching destroy call.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_init_io(png_struct_def* p0, _iobuf* p1);

    /// <summary>
    /// p1 is an array of row pointers, one per image row.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_write_image(png_struct_def* p0, byte** p1);

    /// <summary>
    /// Writes the header chunks, so the set calls for header, palette and transparency come first.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_write_info(png_struct_def* p0, png_info_def* p1);

    /// <summary>
    /// Swaps red and blue order for pixel rows read or written afterwards.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_set_bgr(png_struct_def* p0);

    /// <summary>
    /// Closes a FILE from fopen_s, once libpng is done with it.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int fclose(_iobuf* p0);

    /// <summary>
    /// Fills the rows pointed to by p1; each row needs png_get_rowbytes bytes.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_read_image(png_struct_def* p0, byte** p1);

    /// <summary>
    /// Sets transparency data for writing; it goes in before png_write_info.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_set_tRNS(png_struct_def* p0, png_info_def* p1, byte* p2, int p3, png_color_16_struct* p4);

    /// <summary>
    /// Frees the write struct and its info struct; each pointer slot is passed by address.
    /// </summary>
    [DllImport("libpng16", CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void png_destroy_write_struct(png_struct_def** p0, png_info_def** p1);

    /// <summary>
    /// Unlike the imports around it, this declaration names no DLL.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* _getFiberPtrId();

    /// <summary>
    /// uninitialize_default_domain calls this only when native_started is set, then resets the
    /// native startup state.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void _cexit();

    /// <summary>
    /// Ends the process at once, with no managed cleanup.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void abort();

    /// <summary>
    /// Like _getFiberPtrId, this declaration names no DLL.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void __security_init_cookie();

    /// <summary>
    /// Takes exception pointers and returns a filter decision used while a native frame unwinds.
    /// </summary>
    [DllImport("msvcrt.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
}
