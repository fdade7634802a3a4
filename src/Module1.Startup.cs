/*
 * Keeps the module start-up state in static fields, with small getters and setters that the
 * start-up code calls instead of reading the fields directly. FixedAddressValueType pins each
 * marked static at a single address for the life of the domain, so native code can hold a pointer
 * to it.
 */
using System;
using System.Runtime.CompilerServices;
using CrtImplementationDetails;

// State and callbacks of the C++ module's start-up code that Module1.Custom.cs and
// Module1.Method.cs refer to. No job runs this code.
static unsafe partial class Module1
{
    [FixedAddressValueType]
    internal static bool fj;

    [FixedAddressValueType]
    internal static bool fq;

    [FixedAddressValueType]
    internal static bool default_domain_done;

    [FixedAddressValueType]
    internal static int module_ref_count;

    [FixedAddressValueType]
    internal static bool native_started;

    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_m;

    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_m;

    [FixedAddressValueType]
    internal static uint __exit_list_size;

    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    [FixedAddressValueType]
    internal static object domain_object;

    internal static bool default_domain_done_get()
    {
        return default_domain_done;
    }

    internal static bool native_not_initialized()
    {
        // True both while uninitialized and while initializing; only the finished state counts as
        // initialized.
        return __scrt_current_native_startup_state != __scrt_native_startup_state.initialized;
    }

    internal static void initialize_module(LanguageSupport* support)
    {
        // The uninitializer step runs first, so initialized becomes 1 only if that call returns
        // without throwing.
        initialize_uninitializer(support);
        initialized = 1;
    }

    internal static void last_reference_released()
    {
        // Releasing the last reference only marks the default domain as done; module_ref_count is
        // not changed here.
        default_domain_done_set();
    }

    internal static void default_domain_done_set()
    {
        default_domain_done = true;
    }

    internal static object get_domain_object()
    {
        return domain_object;
    }

    internal static void store_domain_object(object value)
    {
        domain_object = value;
    }

    internal static void clear_domain_object()
    {
        domain_object = null;
    }

    /// <summary>
    /// Both exit callbacks have empty bodies, so registering them makes nothing run at exit.
    /// </summary>
    internal static void _app_exit_callback()
    {
    }

    internal static void _exit_callback()
    {
    }
}
