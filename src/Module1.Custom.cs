using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Diagnostics;
using System.Threading;
using CrtImplementationDetails;
using System;
using System.Runtime.InteropServices;
using System.Security;

static partial class Module1
{
    [SecuritySafeCritical]
    internal static unsafe System.Guid guid_from_native(_GUID* guid)
    {
        // Rebuilds a System.Guid field by field from the native layout: a 32-bit value, two 16-bit
        // values, then eight single bytes.
        System.Guid guid2 = new System.Guid((uint)((uint*)guid)[0 / sizeof(System.UInt32)], ((ushort*)guid)[4 / sizeof(System.UInt16)], ((ushort*)guid)[6 / sizeof(System.UInt16)], ((byte*)guid)[8], ((byte*)guid)[9], ((byte*)guid)[10], ((byte*)guid)[11], ((byte*)guid)[12], ((byte*)guid)[13], ((byte*)guid)[14], ((byte*)guid)[15]);
        return guid2;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        int result;
        // A reason greater than 1 means the native DLL entry is past attach, so managed code may
        // run.
        if (__scrt_native_dllmain_reason > (uint)1)
        {
            result = (int)1;
        }
        else
        {
            result = (int)0;
        }
        return result != 0;
    }

    [SecuritySafeCritical]
    internal static unsafe int do_nothing(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool gx()
    {
        int result;
        if (default_domain_done_get() && !fj || native_not_initialized() && !fq && __scrt_current_native_startup_state == default(__scrt_native_startup_state))
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return (byte)result != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool is_default_domain_done()
    {
        return default_domain_done;
    }

    internal static void do_nothing()
    {
    }

    internal static void register_module_uninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    internal static void throw_nested_module_load_exception(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void throw_module_load_exception(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void throw_module_load_exception(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe string_handle* string_handle_set(string_handle* a, string t)
    {
        // The support block's first 32-bit word holds a GCHandle to the current error-message
        // string. This code assumes a 32-bit process.
        IntPtr pointer = new IntPtr(*(int*)a);
        GCHandle handle = (GCHandle)pointer;
        handle.Target = t;
        return a;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void string_handle_free(string_handle* a)
    {
        IntPtr pointer = new IntPtr(*(int*)a);
        GCHandle handle = (GCHandle)pointer;
        handle.Free();
        *(int*)a = 0;
    }

    /// <summary>
    /// Allocates an empty handle and stores it in the block. It must be paired with string_handle_free, which frees
    /// the handle and zeroes the word.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe string_handle* string_handle_alloc(string_handle* a)
    {
        IntPtr handle = (IntPtr)GCHandle.Alloc(null);
        *(int*)a = handle.ToInt32();
        return a;
    }

    [SecurityCritical]
    internal static unsafe LanguageSupport* language_support_create(LanguageSupport* support)
    {
        string_handle_alloc((string_handle*)support);
        return support;
    }

    [SecurityCritical]
    internal static unsafe void language_support_free(LanguageSupport* support)
    {
        string_handle_free((string_handle*)support);
    }

    /// <summary>
    /// Sets the failure message before each step so that a failure reports the stage it happened
    /// in.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void language_support_initialize(LanguageSupport* support)
    {
        bool counted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            string_handle_set((string_handle*)support, "The C++ module failed to load.\n");
            // The increment sits in a finally inside a constrained region, so it cannot be
            // interrupted halfway. The counted flag then records exactly whether cleanup_after_failure must undo it.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref module_ref_count);
                counted = true;
            }
            initialize_module(support);
        }
        catch (Exception e)
        {
            // The count is rolled back only if it was raised, so an early failure does not drive
            // module_ref_count below its true value.
            if (counted)
            {
                cleanup_after_failure(support, e);
            }
            throw_module_load_exception(string_handle_get((string_handle*)support), e);
        }
        catch
        {
            if (counted)
            {
                cleanup_after_failure(support, null);
            }
            throw_module_load_exception(string_handle_get((string_handle*)support), null);
        }
    }

    /// <summary>
    /// Undoes the reference taken in language_support_initialize and runs the exit callbacks. If this cleanup itself throws,
    /// the exception is raised wrapping both the original and the new one.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void cleanup_after_failure(LanguageSupport* support, Exception innerException)
    {
        try
        {
            bool lastReference = Interlocked.Decrement(ref module_ref_count) == 0;
            uninitialize_app_domain();
            if (lastReference)
            {
                last_reference_released();
            }
        }
        catch (Exception c)
        {
            throw_nested_module_load_exception(innerException, c);
        }
        catch
        {
            throw_nested_module_load_exception(innerException, null);
        }
    }

    [SecuritySafeCritical]
    internal static unsafe string string_handle_get(string_handle* a)
    {
        IntPtr pointer = new IntPtr(*(int*)a);
        GCHandle handle = (GCHandle)pointer;
        return (string)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void initialize_uninitializer(LanguageSupport* support)
    {
        string_handle_set((string_handle*)support, "The C++ module failed to load during registration for the unload events.\n");
        register_module_uninitializer(new EventHandler(domain_unload));
    }

    [SecurityCritical]
    internal static void uninitialize_app_domain()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the process exit callbacks and clears the startup flags. The C runtime is shut down
    /// only if native_started shows this module started it, and the native state is then reset so a later start
    /// is seen as fresh.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int uninitialize_default_domain(void* cookie)
    {
        _exit_callback();
        fj = false;
        if (native_started)
        {
            _cexit();
            __scrt_current_native_startup_state = default(__scrt_native_startup_state);
            native_started = false;
        }
        fq = false;
        return 0;
    }
}
