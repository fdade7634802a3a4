/*
 * Holds the records and exception types that the module start-up code passes around. These are a
 * progress counter, a handle record nested in LanguageSupport, a single shared uninitializer that
 * hooks handlers to unload and exit, and two load exceptions, the second of which carries one more
 * exception besides the inner one.
 */
using System;
using System.Runtime.InteropServices;

// Support types of the C++ module's start-up code (Module1.Custom.cs, Module1.Method.cs).
// No job runs that code; these only let it compile.
namespace CrtImplementationDetails
{
    internal struct Progress
    {
        public int state;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct string_handle
    {
        public int handle;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct LanguageSupport
    {
        public string_handle message;
    }

    internal sealed class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        /// <summary>
        /// The same handler goes on both DomainUnload and ProcessExit, so it has to tolerate
        /// running once for each of those events that fires.
        /// </summary>
        internal void AddHandler(EventHandler handler)
        {
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }

    [Serializable]
    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message)
        {
        }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// A second exception kept alongside the base InnerException; only the constructor sets it.
        /// </summary>
        public Exception NestedException;

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            this.NestedException = nestedException;
        }
    }

    internal sealed class ThisModule
    {
    }
}
