using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Diagnostics;
using System.Threading;
using CrtImplementationDetails;
using System;
using System.Runtime.InteropServices;

static unsafe partial class Module1
{
    [System.STAThread]
    internal static int Main(string[] args)
    {
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        System.Windows.Forms.Application.Run(new colga.Form1());
        return 0;
    }

    /// <summary>
    /// Splits a packed ARGB colour into four floats: alpha, brightness, blue-difference and
    /// red-difference. The two difference terms are offset by 128, so they lie roughly in 0..255.
    /// For pure white (0xFFFFFFFF), luma is about 255 and both differences are about 128.
    /// </summary>
    internal static unsafe void argb_to_wxyz(System.UInt32 argb, float* wxyz)
    {
        System.UInt32 red = ((argb >> 0x10) & 255);
        System.UInt32 green = ((argb >> 8) & 255);
        System.UInt32 blue = (argb & 255);
        float r = (float)red;
        float g = (float)green;
        float b = (float)blue;
        float luma = ((r * 0.2989f) + (g * 0.5866f) + (b * 0.1145f));
        float cb = (((128f - (r * 0.1688f)) - (g * 0.3312f)) + (b * 0.5f));
        float cr = ((((r * 0.5f) + 128f) - (g * 0.4184f)) - (b * 0.0816f));
        *(float*)wxyz = (float)(byte)(argb >> 0x18);
        *(float*)(wxyz + 1) = luma;
        *(float*)(wxyz + 2) = cb;
        *(float*)(wxyz + 3) = cr;
    }

    /// <summary>
    /// Does the same split as argb_to_wxyz but reads brightness and colour difference from the precomputed
    /// wxyz_work table rather than computing them. wxyz_work must already hold a full 2^24-entry
    /// table, because there is no bounds or null check here.
    /// </summary>
    internal static unsafe void argb_to_wxyz_work(uint argb, float* wxyz)
    {
        *(float*)wxyz = (float)(byte)(argb >> 0x18);
        // The lookup table is indexed by the low 24 bits of the colour, and each entry holds three
        // floats (12 bytes). For colour 0x00000102, the entry starts at byte 258 * 12 = 3096.
        var entry = (float*)((byte*)wxyz_work + (argb & 16777215u) * (uint)12);
        *(float*)(wxyz + 1) = *entry;
        *(float*)(wxyz + 2) = entry[1];
        *(float*)(wxyz + 3) = entry[2];
    }

    /// <summary>
    /// Frees the lookup table and sets it to null, so a second call does nothing.
    /// </summary>
    internal static unsafe void conv_wxyz_final()
    {
        if (wxyz_work != null)
        {
            free((void*)wxyz_work);
            wxyz_work = null;
        }
    }

    /// <summary>
    /// Reverses argb_to_wxyz: it turns alpha, brightness and the two colour differences back into packed
    /// ARGB. Each channel is truncated toward zero and then clamped to 0..255, so values pushed out
    /// of range by rounding or edits saturate instead of wrapping.
    /// </summary>
    internal static unsafe void wxyz_to_argb(uint* argb, float* wxyz)
    {
        float luma = *(float*)(wxyz + 1);
        float cb = *(float*)(wxyz + 2) - 128f;
        float cr = *(float*)(wxyz + 3) - 128f;
        float redValue = luma + (cr * 1.4022f);
        float greenValue = ((luma - (cb * 0.3456f)) - (cr * 0.7145f));
        float blueValue = (cb * 1.771f) + luma;
        // The float-to-int casts truncate. A channel result of 254.9 becomes 254, so a round trip
        // through argb_to_wxyz can lose one step per channel.
        int alpha = (int)*(float*)wxyz;
        int red = (int)redValue;
        int green = (int)greenValue;
        int blue = (int)blueValue;
        alpha = Math.Min(Math.Max(alpha, 0), 255);
        red = Math.Min(Math.Max(red, 0), 255);
        green = Math.Min(Math.Max(green, 0), 255);
        blue = Math.Min(Math.Max(blue, 0), 255);
        *argb = (uint)((((alpha << 8) | red) << 8 | green) << 8 | blue);
    }

    /// <summary>
    /// This is a qsort-style comparer on the first float of each record. NaN compares equal to
    /// everything, which can make the sort order unstable.
    /// </summary>
    internal static unsafe int compare_float(void* left, void* right)
    {
        float first = *(float*)left;
        float second = *(float*)right;
        if (first < second)
        {
            return -1;
        }
        if (first > second)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Orders records whose int at byte offset 36 is zero after all others. The remaining records
    /// are then compared on the four floats at offsets 4, 8, 12 and 16, in that order, with the
    /// first difference deciding.
    /// </summary>
    internal static unsafe int compare_colorgroup(void* left, void* right)
    {
        byte* first = (byte*)left;
        byte* second = (byte*)right;
        if (*(int*)(first + 36) == 0)
        {
            // Two records that both have zero at offset 36 compare equal, so their relative order
            // is left to the sort.
            return *(int*)(second + 36) != 0 ? 1 : 0;
        }
        if (*(int*)(second + 36) == 0)
        {
            return -1;
        }
        for (int offset = 4; offset <= 16; offset += 4)
        {
            float firstValue = *(float*)(first + offset);
            float secondValue = *(float*)(second + offset);
            if (firstValue < secondValue)
            {
                return -1;
            }
            if (firstValue > secondValue)
            {
                return 1;
            }
        }
        return 0;
    }

    internal static unsafe void png_read_error_fn(png_struct_def* png_ptr, sbyte* error_msg)
    {
    }

    internal static unsafe void png_read_warning_fn(png_struct_def* png_ptr, sbyte* warning_msg)
    {
    }

    internal static unsafe void png_write_error_fn(png_struct_def* png_ptr, sbyte* error_msg)
    {
    }

    internal static unsafe void png_write_warning_fn(png_struct_def* png_ptr, sbyte* warning_msg)
    {
    }

    /// <summary>
    /// This is the unload handler. The exchange on uninitialized makes sure the body runs at most once, even
    /// when several unload events arrive. It only runs once initialized shows initialisation has happened.
    /// </summary>
    [System.Security.SecurityCritical]
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void domain_unload(object sender, System.EventArgs e)
    {
        if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
        {
            // The count is decremented before the exit callbacks run, so that only the holder of
            // the last reference runs last_reference_released afterwards.
            bool lastReference = (Interlocked.Decrement(ref module_ref_count) == 0);
            uninitialize_app_domain();
            if (lastReference)
            {
                last_reference_released();
            }
        }
    }

    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool has_domain_object()
    {
        int result;
        if (get_domain_object() == null)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }
        return (byte)result != 0;
    }

    internal static void reset_initialized()
    {
        initialized = 0;
    }

    internal static void reset_uninitialized()
    {
        uninitialized = 0;
    }

    internal static void reset_fo()
    {
        fo = false;
    }

    internal static void reset_fp()
    {
        fp = default(Progress);
    }

    internal static void reset_fm()
    {
        fm = default(Progress);
    }

    internal static void reset_fd()
    {
        fd = default(Progress);
    }

    internal static void reset_fg()
    {
        fg = default(Progress);
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe void initialize_default_domain(LanguageSupport* support)
    {
        string_handle_set((string_handle*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        default_domain_done_set();
    }

    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe System.ValueType get_domain_handle()
    {
        if (domain_handle != null)
        {
            return (System.ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(new IntPtr(domain_handle));
        }
        return null;
    }

    /// <summary>
    /// Counts nested users. The first user creates the domain object and resets the count before
    /// incrementing it.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void domain_add_ref()
    {
        if (has_domain_object() == false)
        {
            set_domain_object(new object());
            domain_ref_count = 0;
        }
        domain_ref_count++;
    }

    /// <summary>
    /// The last release, when the count reaches zero, tears the domain object down. Calls must be
    /// balanced with domain_add_ref.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void domain_release()
    {
        domain_ref_count--;
        if (domain_ref_count == 0)
        {
            clear_domain_object();
        }
    }

    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool domain_enter()
    {
        domain_add_ref();
        return has_domain_object();
    }

    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void domain_leave()
    {
        domain_release();
    }

    /// <summary>
    /// Reserves room for 32 exit entries (128 bytes, four per entry on a 32-bit build). The pointer
    /// is stored in encoded form and has to be passed through DecodePointer before use.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        bool expected = true;
        int result = 0;
        if (domain_enter() == expected)
        {
            IntPtr table = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)128);
            __onexitbegin_m = (delegate*<void>*)EncodePointer((void*)table);
            __onexitend_m = __onexitbegin_m;
            // The capacity of 32 must match the 128 bytes allocated above.
            __exit_list_size = 32;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Unlike _initatexit_m, this returns 1 even when domain_enter fails, so the caller cannot tell that no
    /// table was allocated.
    /// </summary>
    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        bool expected = true;
        if (domain_enter() == expected)
        {
            IntPtr table = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer((void*)table);
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = (uint)32;
        }
        return 1;
    }

    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void set_domain_object(object value)
    {
        domain_handle = null;
        store_domain_object(value);
    }

    [DebuggerStepThrough]
    internal static System.ModuleHandle get_module_handle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe delegate*<void*> resolve_method_token(delegate*<void*> methodToken)
    {
        // The argument is a metadata token, not a real pointer. It is resolved against this module
        // to get a callable address.
        System.RuntimeMethodHandle method = get_module_handle().ResolveMethodHandle((int)methodToken);
        return (delegate*<void*>)method.GetFunctionPointer().ToPointer();
    }
}
