/*
 * Exercises Module1's process-wide start-up state: what loading left behind, unloading through the
 * at-exit tables, the DllMain reasons that block initialisation, and resolving a method token to
 * its entry point.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

// Module1's start-up state is shared by the whole process: this class owns it.
public unsafe class ModuleTests
{
	static readonly List<string> calls = new List<string>();

	static void First() => calls.Add("first");

	static void Last() => calls.Add("last");

	static void PerProcess() => calls.Add("per-process");

	/// <summary>
	/// Appends one function to an encoded at-exit table in the module's own encoding, writing at
	/// the decoded end and moving the end up one slot; the table must already have room.
	/// </summary>
	static void AddAtExit(ref void* encodedEnd, delegate*<void> function)
	{
		void** end = (void**)Module1._decode_pointer(encodedEnd);
		*end = Module1._encode_pointer(function);
		encodedEnd = Module1._encode_pointer(end + 1);
	}

	[Fact]
	public void StartsUpOnceThenUnloadsOnce()
	{
		Assert.Equal(1, Module1.userCount);
		Assert.True(Module1.initializedPerProcess);
		Assert.Equal(1, Module1.exitHandlerRegistered);
		Assert.Equal(2, Module1.appDomainRefCount);
		Assert.True(Module1.HasAppDomain());
		Assert.False(Module1.NeedsInitialization());

		AddAtExit(ref Module1.__onexitend_app_domain, &First);
		AddAtExit(ref Module1.__onexitend_app_domain, &Last);
		AddAtExit(ref Module1.__onexitend_m, &PerProcess);
		// Unloading runs the app-domain table last first, then the per-process table, and drops
		// the user count and app-domain references to zero.
		Module1.OnDomainUnload(null, EventArgs.Empty);
		Assert.Equal(new[] { "last", "first", "per-process" }, calls);
		Assert.Equal(0, Module1.userCount);
		Assert.False(Module1.initializedPerProcess);
		Assert.Equal(0, Module1.appDomainRefCount);
		Assert.False(Module1.HasAppDomain());

		// A second unload finds the tables emptied and adds no calls.
		Module1.OnDomainUnload(null, EventArgs.Empty);
		Assert.Equal(3, calls.Count);
		Assert.Equal(0, Module1.userCount);
	}

	[Fact]
	public void CanInitializeUnlessLoadingOrUnloadingThroughDllMain()
	{
		Assert.True(Module1.CanInitialize());
		try
		{
			Module1.__native_dllmain_reason = 1u;
			Assert.False(Module1.CanInitialize());
			Module1.__native_dllmain_reason = 0u;
			Assert.False(Module1.CanInitialize());
			Module1.__native_dllmain_reason = 2u;
			Assert.True(Module1.CanInitialize());
			Module1.__native_dllmain_reason = 1u;
			Module1.__native_vcclrit_reason = 1u;
			Assert.True(Module1.CanInitialize());
		}
		finally
		{
			// Restores the no-reason default, since these fields are shared by every test in the
			// process.
			Module1.__native_dllmain_reason = uint.MaxValue;
			Module1.__native_vcclrit_reason = uint.MaxValue;
		}
	}

	[Fact]
	public void ResolveFunctionPointerGivesTheEntryPointOfAToken()
	{
		MethodInfo method = typeof(Module1).GetMethod("MakeWindow", BindingFlags.NonPublic | BindingFlags.Static);
		Assert.Equal(method.MethodHandle.GetFunctionPointer(), (IntPtr)Module1.ResolveFunctionPointer((delegate*<void*>)method.MetadataToken));
	}
}
