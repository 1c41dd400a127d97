/*
 * Builds the limiter machine's in-place layout and opens and closes its WPF gain meter.
 * ConstructMachine links the extension interface back to the machine and sets the limiter's
 * defaults. OpenGui hosts the meter XAML in an HwndSource, points it at the limiter's min-gain and
 * keeps it reachable from a native record through a GCHandle. CloseGui undoes that in reverse.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

[assembly: InternalsVisibleTo("Limiter.Tests")]
[assembly: InternalsVisibleTo("Host")]

// The machine: CMachineInterface (0), its extension interface miex (24), its Limiter (32).
[StructLayout(LayoutKind.Sequential, Size = 888)]
[NativeCppClass]
internal struct mi
{
}

// The extension interface: CMachineInterfaceEx, then the machine's address at offset 4.
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct miex
{
}

// The limiter: its settings at 36 and 48, its min-gain (float) at 52.
[StructLayout(LayoutKind.Sequential, Size = 856)]
[NativeCppClass]
internal struct Limiter
{
}

// The gain meter's record: its gcroot<ManagedGUI^> at offset 0.
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct GUI
{
}

internal unsafe partial class Module1
{
	/// <summary>
	/// Offset 28 is the extension interface's machine pointer (24 + 4); 68 and 80 are the limiter's
	/// two settings and 84 its min-gain (32 + 36, 48 and 52).
	/// </summary>
	internal unsafe static mi* ConstructMachine(mi* machine)
	{
		*(mi**)((byte*)machine + 28) = machine;
		*(int*)((byte*)machine + 68) = 0;
		*(int*)((byte*)machine + 80) = 0;
		*(float*)((byte*)machine + 84) = 123f;
		return machine;
	}

	internal unsafe static GUI* OpenGui(mi* machine, HWND__* parent)
	{
		UserControl view = (UserControl)Application.LoadComponent(new Uri("/Limiter;component/Meter.xaml", UriKind.Relative));
		ManagedGUI managedGUI = new ManagedGUI(view);
		HwndSourceParameters parameters = new HwndSourceParameters("Limiter", 300, 60);
		// With no parent the meter is a top-level window; otherwise it is a visible child window
		// (WS_CHILD | WS_VISIBLE).
		if (parent != null)
		{
			parameters.ParentWindow = (IntPtr)parent;
			parameters.WindowStyle = 0x50000000;
		}
		managedGUI.HS = new HwndSource(parameters);
		managedGUI.HS.RootVisual = view;
		managedGUI.mingain = (float*)((byte*)machine + 84);
		GUI* gui = (GUI*)@new(4u);
		AllocHandle((gcroot<string>*)gui);
		SetGuiTarget((gcroot<ManagedGUI>*)gui, managedGUI);
		managedGUI.StartTimer();
		return gui;
	}

	internal unsafe static void CloseGui(GUI* gui)
	{
		ManagedGUI managedGUI = GetGuiTarget((gcroot<ManagedGUI>*)gui);
		managedGUI.StopTimer();
		managedGUI.HS.Dispose();
		FreeGuiHandle(gui);
		delete(gui);
	}
}
