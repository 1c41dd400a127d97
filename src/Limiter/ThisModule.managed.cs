/*
 * Runs start-up and shutdown for a native-interop module and supplies a table of machine callbacks
 * plus a few limiter helpers. The static constructor allocates a GCHandle in a stack
 * LanguageSupport. Initialize counts the module as a user and runs InitializeModule. On failure,
 * Cleanup undoes that count and runs the exit callbacks, and a module load exception is thrown
 * with whatever message text the handle holds at that moment. Exit lists and an app-domain
 * reference count are set up separately. Managed objects are reached from native memory through
 * GCHandles stored as 32-bit ints in the first word of the pointed-to struct.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Threading;

[assembly: System.Reflection.AssemblyVersion("0.0.0.0")]

internal unsafe partial class Module1
{
	/// <summary>
	/// OnDomainUnload sets this to 1 with Interlocked.Exchange, so only the first unload
	/// notification runs the exit work; ResetExitStarted sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitStarted;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State progressState;

	/// <summary>
	/// ResetInitialized clears this flag.
	/// </summary>
	[FixedAddressValueType]
	internal static bool isInitialized;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State perAppDomainState;

	/// <summary>
	/// OnDomainUnload does nothing while this is 0; ResetExitHandlerRegistered sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitHandlerRegistered;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State perProcessState;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State moduleState;

	/// <summary>
	/// _initatexit_app_domain sets this to 32 entries for a 128-byte block, which is 4 bytes per
	/// entry.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Holds the start of the app-domain exit list in encoded form, as returned by _encode_pointer.
	/// </summary>
	[FixedAddressValueType]
	internal static void* __onexitbegin_app_domain;

	/// <summary>
	/// Starts equal to the begin pointer, which marks the list as empty.
	/// </summary>
	[FixedAddressValueType]
	internal static void* __onexitend_app_domain;

	/// <summary>
	/// When non-null, GetAppDomainHandle turns this value back into a GCHandle; null means no
	/// app-domain handle exists yet.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* appDomainHandle;

	/// <summary>
	/// Counts AddAppDomainRef calls that have not yet been released; when ReleaseAppDomainRef
	/// brings it to 0, the handle is freed.
	/// </summary>
	[FixedAddressValueType]
	internal static int appDomainRefCount;

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _getFiberPtrId();

	/// <summary>
	/// Native imports follow; with SetLastError set, the Win32 error code from each call can be
	/// read afterwards through Marshal.GetLastWin32Error.
	/// </summary>
	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("kernel32", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint p0);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void jv();

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern void terminate();

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _encoded_null();

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("kernel32", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint GetModuleFileNameA(HINSTANCE__* p0, sbyte* p1, uint p2);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int strcpy_s(sbyte* p0, uint p1, sbyte* p2);

	[DllImport("user32", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SetWindowLongA(HWND__* p0, int p1, int p2);

	[DllImport("user32", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int GetWindowLongA(HWND__* p0, int p1);

	[DllImport("user32", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe HWND__* CreateWindowExA(uint p0, sbyte* p1, sbyte* p2, uint p3, int p4, int p5, int p6, int p7, HWND__* p8, HMENU__* p9, HINSTANCE__* p10, void* p11);

	[DllImport("user32", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe int DefWindowProcA(HWND__* p0, uint p1, uint p2, int p3);

	[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* strstr(sbyte* p0, sbyte* p1);

	[DllImport("user32", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe ushort RegisterClassA(tagWNDCLASSA* p0);

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CanInitialize()
	{
		// A dllmain reason equal to uint.MaxValue always allows initialization. Otherwise, if the
		// vcclrit reason is uint.MaxValue, a dllmain reason of 0 or 1 blocks initialization and
		// any other value, such as 2, allows it.
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason == uint.MaxValue)
		{
			return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
		}
		return true;
	}

	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		// Ignores the cookie and always reports 0.
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		// True when the per-process part exists but is not yet initialized, or when the native
		// part exists, is not initialized and its startup state is still the default.
		return HasPerProcess() && !initializedPerProcess || HasNative() && !initializedNative && __native_startup_state == default(__enative_startup_state);
	}

	/// <summary>
	/// Each Reset method returns a single field to 0, false or its default state; none of them
	/// touches the other fields.
	/// </summary>
	internal static void ResetExitHandlerRegistered()
	{
		exitHandlerRegistered = 0;
	}

	internal static void ResetExitStarted()
	{
		exitStarted = 0;
	}

	internal static void ResetInitialized()
	{
		isInitialized = false;
	}

	internal static void ResetPerProcessState()
	{
		perProcessState = default(CrtImplementationDetails.Progress.State);
	}

	internal static void ResetPerAppDomainState()
	{
		perAppDomainState = default(CrtImplementationDetails.Progress.State);
	}

	internal static void ResetModuleState()
	{
		moduleState = default(CrtImplementationDetails.Progress.State);
	}

	internal static void ResetProgressState()
	{
		progressState = default(CrtImplementationDetails.Progress.State);
	}

	internal unsafe static void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* support)
	{
		// Sets the failure message before the work starts, so a later GetHandleText on the same
		// handle reports this stage if InitializePerProcess throws.
		SetHandleText((gcroot<string>*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializePerProcess();
	}

	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* support)
	{
		SetHandleText((gcroot<string>*)support, "The C++ module failed to load during registration for the unload events.\n");
		// Hooks OnDomainUnload, which is the point where exitHandlerRegistered and exitStarted
		// take effect.
		RegisterUnloadHandler(OnDomainUnload);
	}

	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	internal unsafe static int ExitCallback(void* cookie)
	{
		// Runs the exit callbacks first and only then clears the initialization flags. _cexit and
		// the reset of the native startup state happen only when this module started the native
		// part itself.
		_exit_callback();
		initializedPerProcess = false;
		if (initializedNativeFromModule)
		{
			_cexit();
			__native_startup_state = default(__enative_startup_state);
			initializedNativeFromModule = false;
		}
		initializedNative = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		// Requires the handler to be registered. The atomic exchange lets exactly one caller
		// through, and any later or concurrent call sees 1 and returns.
		if (exitHandlerRegistered != 0 && Interlocked.Exchange(ref exitStarted, 1) == 0)
		{
			// The count is decremented before the app exit callback runs. Only the caller that
			// brings it to 0 tears down the default domain.
			bool isLastUser = Interlocked.Decrement(ref userCount) == 0;
			_app_exit_callback();
			if (isLastUser)
			{
				UninitializeDefaultDomain();
			}
		}
	}

	[DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(CrtImplementationDetails.LanguageSupport* support, Exception innerException)
	{
		try
		{
			// Mirrors the increment in Initialize: it undoes this module's user count, runs the
			// exit callbacks, and uninitializes the default domain only for the last user.
			bool isLastUser = Interlocked.Decrement(ref userCount) == 0;
			RunAppExitCallback();
			if (isLastUser)
			{
				UninitializeDefaultDomain();
			}
		}
		catch (Exception ex)
		{
			// An error during cleanup is rethrown as a nested load exception that also carries the
			// failure that triggered cleanup.
			ThrowNestedModuleLoadException(innerException, ex);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[DebuggerStepThrough, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Initialize(CrtImplementationDetails.LanguageSupport* support)
	{
		// Records whether userCount was actually incremented, so the catch blocks undo only a
		// count that was taken.
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleText((gcroot<string>*)support, "The C++ module failed to load.\n");
			// The increment and the flag are set together inside a finally block of an empty try
			// in a constrained region. A thread abort therefore cannot land between them and leave
			// the count and the flag out of step.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref userCount);
				flag = true;
			}
			// Any SetHandleText call made during module initialization replaces the message, so a
			// failure is reported with the text of the last stage reached.
			InitializeModule(support);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				Cleanup(support, ex);
			}
			// Cleanup runs before the throw, so the user count is already rolled back when the
			// caller sees the exception.
			ThrowModuleLoadException(GetHandleText((gcroot<string>*)support), ex);
		}
		catch
		{
			if (flag)
			{
				Cleanup(support, null);
			}
			ThrowModuleLoadException(GetHandleText((gcroot<string>*)support), null);
		}
	}

	// The module constructor: the host's first call into the module starts it up.
	static Module1()
	{
		// Lives on the stack; its first word holds the GCHandle that carries the current error
		// message.
		CrtImplementationDetails.LanguageSupport languageSupport;
		ConstructLanguageSupport(&languageSupport);
		try
		{
			Initialize(&languageSupport);
		}
		finally
		{
			// Frees the handle whether Initialize succeeded or threw.
			DestructLanguageSupport(&languageSupport);
		}
	}

	internal unsafe static CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* support)
	{
		// Treats the first word of support as the handle slot used by SetHandleText and
		// GetHandleText.
		AllocHandle((gcroot<string>*)support);
		return support;
	}

	internal unsafe static void DestructLanguageSupport(CrtImplementationDetails.LanguageSupport* support)
	{
		FreeHandle((gcroot<string>*)support);
	}

	[DebuggerStepThrough]
	internal unsafe static gcroot<string>* AllocHandle(gcroot<string>* handle)
	{
		// Allocates a normal handle with no target yet. The handle's value is stored as a 32-bit
		// int in the first word of *handle.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)handle = (int)intPtr.ToPointer();
		return handle;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeHandle(gcroot<string>* handle)
	{
		// Rebuilds the GCHandle from the stored int, frees it, and then zeroes the slot.
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Free();
		*(int*)handle = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static gcroot<string>* SetHandleText(gcroot<string>* handle, string t)
	{
		// Needs a slot already filled by AllocHandle; only the target changes, and the handle
		// value stays the same.
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return handle;
	}

	internal unsafe static string GetHandleText(gcroot<string>* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)intPtr;
		// Casts the target to string, so this returns null when no text has been set since
		// AllocHandle.
		return (string)gcHandle.Target;
	}

	[DebuggerStepThrough]
	internal unsafe static ValueType GetAppDomainHandle()
	{
		// Returns the handle boxed as a ValueType, or null when none exists; HasAppDomain relies
		// only on that null test.
		ValueType result;
		if (appDomainHandle != null)
		{
			IntPtr intPtr = new IntPtr(appDomainHandle);
			result = GCHandle.FromIntPtr(intPtr);
		}
		else
		{
			result = null;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasAppDomain()
	{
		return GetAppDomainHandle() != null;
	}

	[DebuggerStepThrough]
	internal unsafe static void AddAppDomainRef()
	{
		// The first call creates a handle for a fresh object and resets the count to 0. The
		// increment below then leaves the count at 1, and two calls leave it at 2.
		if (!HasAppDomain())
		{
			object o = new object();
			appDomainHandle = null;
			AllocAppDomainHandle(o);
			appDomainRefCount = 0;
		}
		appDomainRefCount = appDomainRefCount + 1;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryAddAppDomainRef()
	{
		AddAppDomainRef();
		// Reports whether a handle exists after the reference was added.
		return HasAppDomain();
	}

	[DebuggerStepThrough]
	internal static void ReleaseAppDomainRef()
	{
		// Example: a count of 1 drops to 0 and the handle is freed; a count of 2 drops to 1 and
		// the handle is kept.
		appDomainRefCount = appDomainRefCount - 1;
		if (appDomainRefCount == 0)
		{
			FreeAppDomainHandle();
		}
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (TryAddAppDomainRef())
		{
			// Allocates 128 bytes for 32 entries. The stored begin pointer is encoded, and end
			// equal to begin means no entries yet.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_m = _encode_pointer(intPtr.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32u;
			// Returns 1 only when an app-domain reference was obtained; otherwise nothing is
			// allocated and the result is 0.
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (TryAddAppDomainRef())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = _encode_pointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		// Unlike _initatexit_m, this always returns 1, even when no reference was obtained and
		// nothing was allocated.
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		// Uses the module that defines ThisModule, so tokens passed to ResolveFunctionPointer are
		// looked up in that module.
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		ModuleHandle module = GetThisModuleHandle();
		// The incoming pointer value is read as a metadata method token, not as an address. It is
		// resolved in this module, and the method's entry point is returned.
		RuntimeMethodHandle method = module.ResolveMethodHandle((int)methodToken);
		IntPtr pointer = method.GetFunctionPointer();
		return (delegate*<void*>)pointer.ToPointer();
	}

	[DebuggerStepThrough]
	internal unsafe static gcroot<ManagedGUI>* SetGuiTarget(gcroot<ManagedGUI>* handle, ManagedGUI t)
	{
		// Uses the same slot layout as SetHandleText, but the target is a ManagedGUI.
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Target = t;
		return handle;
	}

	internal unsafe static ManagedGUI GetGuiTarget(gcroot<ManagedGUI>* handle)
	{
		IntPtr intPtr = new IntPtr(*(int*)handle);
		GCHandle gcHandle = (GCHandle)intPtr;
		// The cast throws if the target is not a ManagedGUI; a null target returns null.
		return (ManagedGUI)gcHandle.Target;
	}

	/// <summary>
	/// The machine callbacks from here through Reserved36 take the host's machine pointer. Their
	/// bodies are empty or return false, null or -1.
	/// </summary>
	internal unsafe static void Init(CMachineInterface* machine, CMachineDataInput* pi)
	{
	}

	internal unsafe static void Tick(CMachineInterface* machine)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Work(CMachineInterface* machine, float* psamples, int numsamples, int mode)
	{
		// Returning false reports that no audio was produced for this call.
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool WorkMonoToStereo(CMachineInterface* machine, float* pin, float* pout, int numsamples, int mode)
	{
		return false;
	}

	internal unsafe static void Stop(CMachineInterface* machine)
	{
	}

	internal unsafe static void Save(CMachineInterface* machine, CMachineDataOutput* po)
	{
	}

	internal unsafe static void AttributesChanged(CMachineInterface* machine)
	{
	}

	internal unsafe static void Command(CMachineInterface* machine, int value)
	{
	}

	internal unsafe static void SetNumTracks(CMachineInterface* machine, int count)
	{
	}

	internal unsafe static void MuteTrack(CMachineInterface* machine, int track)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsTrackMuted(CMachineInterface* machine, int track)
	{
		return false;
	}

	internal unsafe static void MidiNote(CMachineInterface* machine, int channel, int value, int velocity)
	{
	}

	internal unsafe static void Event(CMachineInterface* machine, uint data)
	{
	}

	/// <summary>
	/// Returns null, so the caller gets no text for the value.
	/// </summary>
	internal unsafe static sbyte* DescribeValue(CMachineInterface* machine, int param, int value)
	{
		return null;
	}

	internal unsafe static CEnvelopeInfo** GetEnvelopeInfos(CMachineInterface* machine)
	{
		return null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool PlayWave(CMachineInterface* machine, int wave, int note, float volume)
	{
		return false;
	}

	internal unsafe static void StopWave(CMachineInterface* machine)
	{
	}

	internal unsafe static int GetWaveEnvPlayPos(CMachineInterface* machine, int env)
	{
		// Returns -1 rather than a position.
		return -1;
	}

	internal unsafe static sbyte* DescribeParam(CMachineInterfaceEx* machine, int param)
	{
		return null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetInstrument(CMachineInterfaceEx* machine, sbyte* name)
	{
		return false;
	}

	internal unsafe static void GetSubMenu(CMachineInterfaceEx* machine, int index, CMachineDataOutput* pout)
	{
	}

	internal unsafe static void AddInput(CMachineInterfaceEx* machine, sbyte* macname, [MarshalAs(UnmanagedType.U1)] bool stereo)
	{
	}

	internal unsafe static void DeleteInput(CMachineInterfaceEx* machine, sbyte* macename)
	{
	}

	internal unsafe static void RenameInput(CMachineInterfaceEx* machine, sbyte* macoldname, sbyte* macnewname)
	{
	}

	internal unsafe static void Input(CMachineInterfaceEx* machine, float* psamples, int numsamples, float amp)
	{
	}

	internal unsafe static void MidiControlChange(CMachineInterfaceEx* machine, int ctrl, int channel, int value)
	{
	}

	internal unsafe static void SetInputChannels(CMachineInterfaceEx* machine, sbyte* macname, [MarshalAs(UnmanagedType.U1)] bool stereo)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HandleInput(CMachineInterfaceEx* machine, int index, int amp, int pan)
	{
		return false;
	}

	internal unsafe static void CreatePattern(CMachineInterfaceEx* machine, CPattern* p, int numrows)
	{
	}

	internal unsafe static void CreatePatternCopy(CMachineInterfaceEx* machine, CPattern* pnew, CPattern* pold)
	{
	}

	internal unsafe static void DeletePattern(CMachineInterfaceEx* machine, CPattern* p)
	{
	}

	internal unsafe static void RenamePattern(CMachineInterfaceEx* machine, CPattern* p, sbyte* name)
	{
	}

	internal unsafe static void SetPatternLength(CMachineInterfaceEx* machine, CPattern* p, int length)
	{
	}

	internal unsafe static void PlayPattern(CMachineInterfaceEx* machine, CPattern* p, CSequence* s, int offset)
	{
	}

	internal unsafe static void* CreatePatternEditor(CMachineInterfaceEx* machine, void* parenthwnd)
	{
		return null;
	}

	internal unsafe static void SetEditorPattern(CMachineInterfaceEx* machine, CPattern* p)
	{
	}

	/// <summary>
	/// Reserved01 to Reserved36 take only the machine pointer and have empty bodies.
	/// </summary>
	internal unsafe static void Reserved01(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved02(CMachineInterfaceEx* machine)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EnableCommand(CMachineInterfaceEx* machine, int id)
	{
		return false;
	}

	internal unsafe static void DrawPatternBox(CMachineInterfaceEx* machine, CDrawPatternBoxContext* ctx)
	{
	}

	internal unsafe static void SetPatternTargetMachine(CMachineInterfaceEx* machine, CPattern* p, CMachine* pmac)
	{
	}

	internal unsafe static void SelectItem(CMachineInterfaceEx* machine, int index)
	{
	}

	internal unsafe static void NotifyDeleted(CMachineInterfaceEx* machine, [MarshalAs(UnmanagedType.U1)] bool deleted)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasEditor(CMachineInterfaceEx* machine)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HandlesPattern(CMachineInterfaceEx* machine, CPattern* p)
	{
		return false;
	}

	internal unsafe static void RecordControlChange(CMachineInterfaceEx* machine, CMachine* pmac, int group, int track, int param, int value)
	{
	}

	internal unsafe static void Reserved03(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved04(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved05(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved06(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved07(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved08(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved09(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved10(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved11(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved12(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved13(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved14(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved15(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved16(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved17(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved18(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved19(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved20(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved21(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved22(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved23(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved24(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved25(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved26(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved27(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved28(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved29(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved30(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved31(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved32(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved33(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved34(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved35(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void Reserved36(CMachineInterfaceEx* machine)
	{
	}

	internal unsafe static void MakeWindow(Limiter* limiter, float* buffer, int size, int shape)
	{
		// Fills only the first size/2 entries with half of a window, then scales them. Shape 0
		// gives a sine curve, shape 1 a ramp of k+1, and any other shape keeps whatever the buffer
		// held while still summing it.
		float sum = 0f;
		int half = size / 2;
		for (int k = 0; k < half; k++)
		{
			if (shape == 0)
			{
				// Dividing by size+1 keeps the sine argument strictly between 0 and pi, so no
				// written entry is zero.
				buffer[k] = (float)Math.Sin((k + 1) * Math.PI / (size + 1));
			}
			else if (shape == 1)
			{
				buffer[k] = k + 1;
			}
			sum = buffer[k] + sum;
		}
		// When size is below 2, half is 0, nothing is written and the scaling step is skipped.
		if (0 < half)
		{
			// Scales the written half so it sums to 0.5. For example, size 4 with shape 1 gives 1
			// and 2, a sum of 3 and a scale of 1/6, so the entries become 1/6 and 2/6. With an odd
			// size such as 5, the middle entry is left untouched.
			float scale = 1f / (sum * 2f);
			for (int k = 0; k < half; k++)
			{
				buffer[k] = buffer[k] * scale;
			}
		}
	}

	internal unsafe static int GetScaledSetting(miex* machine)
	{
		// Follows the pointer stored 4 bytes into machine and adds 32 bytes to reach the Limiter.
		Limiter* limiter = (Limiter*)((byte*)*(void**)((byte*)machine + 4) + 32);
		// Uses integer arithmetic and multiplies before dividing. For example, a value of 64 at
		// offset 36 and 100 at offset 48 give 63 × 100 / 127 = 6300 / 127, which truncates to 49.
		return (*(int*)((byte*)limiter + 36) - 1) * (*(int*)((byte*)limiter + 48)) / 127;
	}

	internal unsafe static CMachineInterface* CreateMachine()
	{
		// Allocates 888 bytes and constructs the machine in place.
		mi* ptr = (mi*)(@new(888u));
		bool constructed = false;
		mi* result;
		try
		{
			if (ptr != null)
			{
				result = ConstructMachine(ptr);
			}
			else
			{
				result = null;
			}
			// Set only after construction returns, so the finally block frees the memory only when
			// ConstructMachine threw. A null allocation returns null without constructing
			// anything.
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(ptr);
			}
		}
		return (CMachineInterface*)result;
	}

	internal unsafe static void FreeGuiHandle(GUI* gui)
	{
		// Same steps as FreeHandle, applied to the handle stored in the GUI's first word, which is
		// zeroed after it is freed.
		IntPtr intPtr = new IntPtr(*(int*)gui);
		GCHandle gcHandle = (GCHandle)intPtr;
		gcHandle.Free();
		*(int*)gui = 0;
	}
}
