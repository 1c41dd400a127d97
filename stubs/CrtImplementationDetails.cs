// Stand-in for the Visual C++ runtime's mixed-mode start-up code (msvcmrt: <CrtImplementationDetails>, the at-exit
// tables, pointer encoding) and its operator new and delete, none of which a library here has: the members of Module1
// that the module's start-up and shut-down call, and the runtime's types.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
	internal static class Progress
	{
		internal enum State
		{
			Uninitialized,
			Started,
			Completed
		}
	}

	[StructLayout(LayoutKind.Sequential, Size = 4)]
	[NativeCppClass]
	internal struct LanguageSupport
	{
	}

	internal static class ThisModule
	{
	}

	internal class ModuleLoadException : Exception
	{
		internal ModuleLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}

// gcroot<T>: a managed object held from native memory, as one GCHandle (see AllocHandle).
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct gcroot<T>
{
}

internal enum __enative_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}

internal unsafe partial class Module1
{
	// uint.MaxValue: no load reason given (the module is not loaded through DllMain or the vcclrit entry points).
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	internal static __enative_startup_state __native_startup_state;

	// Which parts are initialised: per process, native, and native by the module itself (its exit then calls _cexit).
	internal static bool initializedPerProcess;

	internal static bool initializedNative;

	internal static bool initializedNativeFromModule;

	// The module's users: the last to leave uninitialises the default domain.
	internal static int userCount;

	// The per-process at-exit table: its size, and its begin and end, encoded.
	internal static uint __exit_list_size_m;

	internal static void* __onexitbegin_m;

	internal static void* __onexitend_m;

	private static readonly ulong pointerCookie = (ulong)new Random().Next(1, int.MaxValue);

	// Whether there is per-process initialisation: the per-process at-exit table.
	internal static bool HasPerProcess()
	{
		return true;
	}

	// Whether there are native initialisers: none in a managed build.
	internal static bool HasNative()
	{
		return false;
	}

	internal static void InitializePerProcess()
	{
		_initatexit_m();
		initializedPerProcess = true;
	}

	internal unsafe static void InitializeModule(CrtImplementationDetails.LanguageSupport* support)
	{
		if (NeedsInitialization())
		{
			InitializeDefaultDomain(support);
		}
		_initatexit_app_domain();
		RegisterUnloadEvents(support);
		exitHandlerRegistered = 1;
	}

	internal static void UninitializeDefaultDomain()
	{
		if (initializedPerProcess || initializedNative)
		{
			ExitCallback(null);
		}
	}

	internal unsafe static void AllocAppDomainHandle(object o)
	{
		appDomainHandle = GCHandle.ToIntPtr(GCHandle.Alloc(o)).ToPointer();
	}

	internal unsafe static void FreeAppDomainHandle()
	{
		GCHandle.FromIntPtr(new IntPtr(appDomainHandle)).Free();
		appDomainHandle = null;
	}

	internal unsafe static void _app_exit_callback()
	{
		RunAtExitTable(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
	}

	internal unsafe static void _exit_callback()
	{
		RunAtExitTable(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size_m);
	}

	// Calls the table's functions, last first, frees it, empties its fields and releases the app-domain reference taken
	// when it was made; an emptied table does nothing.
	private unsafe static void RunAtExitTable(ref void* encodedBegin, ref void* encodedEnd, ref uint size)
	{
		if (encodedBegin == null)
		{
			return;
		}
		void** begin = (void**)_decode_pointer(encodedBegin);
		for (void** end = (void**)_decode_pointer(encodedEnd); --end >= begin;)
		{
			((delegate*<void>)_decode_pointer(*end))();
		}
		Marshal.FreeHGlobal((IntPtr)begin);
		encodedBegin = null;
		encodedEnd = null;
		size = 0u;
		ReleaseAppDomainRef();
	}

	public static void ThrowModuleLoadException(string message, Exception innerException)
	{
		throw new CrtImplementationDetails.ModuleLoadException(message, innerException);
	}

	public static void ThrowModuleLoadException(string message)
	{
		ThrowModuleLoadException(message, null);
	}

	public static void ThrowNestedModuleLoadException(Exception primaryException, Exception nestedException)
	{
		throw new CrtImplementationDetails.ModuleLoadException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", primaryException ?? nestedException);
	}

	public static void RegisterUnloadHandler(EventHandler handler)
	{
		AppDomain.CurrentDomain.DomainUnload += handler;
		AppDomain.CurrentDomain.ProcessExit += handler;
	}

	/// <summary>
	/// This stub XORs with a random per-process cookie, where the runtime's version calls Windows
	/// EncodePointer. Applying it twice gives the pointer back.
	/// </summary>
	public unsafe static void* _encode_pointer(void* pointer)
	{
		return (void*)((ulong)pointer ^ pointerCookie);
	}

	public unsafe static void* _decode_pointer(void* pointer)
	{
		return (void*)((ulong)pointer ^ pointerCookie);
	}

	public unsafe static void* @new(uint size)
	{
		// A failed allocation throws OutOfMemoryException here, where C++ operator new throws
		// std::bad_alloc.
		return Marshal.AllocHGlobal((int)size).ToPointer();
	}

	public unsafe static void delete(void* pointer)
	{
		Marshal.FreeHGlobal((IntPtr)pointer);
	}
}
