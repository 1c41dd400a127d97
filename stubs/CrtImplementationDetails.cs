// Stand-in for the Visual C++ runtime's mixed-mode start-up code (msvcmrt: <CrtImplementationDetails>, the at-exit
// tables, pointer encoding) and its operator new and delete, none of which a library here has: the members of Module1
// that the module's start-up and shut-down call, and the runtime's types, under the decompiler's short names.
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

	// bf: per-process part initialised; bh: native part initialised; bl: native part initialised by the module constructor.
	internal static bool bf;

	internal static bool bh;

	internal static bool bl;

	// The module's users.
	internal static int bi;

	// The per-process at-exit table: its size, and its begin and end, encoded.
	internal static uint bp;

	internal static void* bq;

	internal static void* br;

	private static readonly ulong pointerCookie = (ulong)new Random().Next(1, int.MaxValue);

	// Whether there is per-process initialisation: the per-process at-exit table.
	internal static bool eh()
	{
		return true;
	}

	// Whether there are native initialisers: none in a managed build.
	internal static bool ei()
	{
		return false;
	}

	internal static void ek()
	{
		_initatexit_m();
		bf = true;
	}

	internal unsafe static void ey(CrtImplementationDetails.LanguageSupport* support)
	{
		if (NeedsInitialization())
		{
			InitializeDefaultDomain(support);
		}
		_initatexit_app_domain();
		RegisterUnloadEvents(support);
		exitHandlerRegistered = 1;
	}

	internal static void fb()
	{
		if (bf || bh)
		{
			ExitCallback(null);
		}
	}

	internal unsafe static void fn(object o)
	{
		appDomainHandle = GCHandle.ToIntPtr(GCHandle.Alloc(o)).ToPointer();
	}

	internal static object fo()
	{
		return GetAppDomainHandle();
	}

	internal unsafe static void fp()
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
		RunAtExitTable(ref bq, ref br, ref bp);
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

	public static void ju(string p0, Exception p1)
	{
		throw new CrtImplementationDetails.ModuleLoadException(p0, p1);
	}

	public static void ju(string p0)
	{
		ju(p0, null);
	}

	public static void jw(Exception p0, Exception p1)
	{
		throw new CrtImplementationDetails.ModuleLoadException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", p0 ?? p1);
	}

	public static void jx(EventHandler p0)
	{
		AppDomain.CurrentDomain.DomainUnload += p0;
		AppDomain.CurrentDomain.ProcessExit += p0;
	}

	public unsafe static void* _encode_pointer(void* p0)
	{
		return (void*)((ulong)p0 ^ pointerCookie);
	}

	public unsafe static void* _decode_pointer(void* p0)
	{
		return (void*)((ulong)p0 ^ pointerCookie);
	}

	public unsafe static void* @new(uint p0)
	{
		return Marshal.AllocHGlobal((int)p0).ToPointer();
	}

	public unsafe static void delete(void* p0)
	{
		Marshal.FreeHGlobal((IntPtr)p0);
	}
}
