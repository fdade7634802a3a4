using System;
using System.Runtime.CompilerServices;
using d;

// State and callbacks of the C++ module's start-up code that Module1.Custom.cs and
// Module1.Method.cs refer to. No job runs this code.
static unsafe partial class Module1
{
    [FixedAddressValueType]
    internal static bool fj;

    [FixedAddressValueType]
    internal static bool fq;

    [FixedAddressValueType]
    internal static bool fh;

    [FixedAddressValueType]
    internal static int fk;

    [FixedAddressValueType]
    internal static bool fn;

    [FixedAddressValueType]
    internal static delegate*<void>* gb;

    [FixedAddressValueType]
    internal static delegate*<void>* gf;

    [FixedAddressValueType]
    internal static uint gc;

    internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    [FixedAddressValueType]
    internal static object gt;

    internal static bool gv()
    {
        return fh;
    }

    internal static bool gw()
    {
        return __scrt_current_native_startup_state != __scrt_native_startup_state.initialized;
    }

    internal static void hn(LanguageSupport* support)
    {
        hm(support);
        fl = 1;
    }

    internal static void hq()
    {
        gz();
    }

    internal static void gz()
    {
        fh = true;
    }

    internal static object id()
    {
        return gt;
    }

    internal static void ic(object value)
    {
        gt = value;
    }

    internal static void ie()
    {
        gt = null;
    }

    internal static void _app_exit_callback()
    {
    }

    internal static void _exit_callback()
    {
    }
}
