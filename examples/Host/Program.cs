/*
 * Drives the limiter machine through the calls a host makes: checks four or five arguments,
 * creates, initialises and runs the machine, writes two limiter settings, prints the scaled
 * setting and a half window, optionally shows the meter, then frees the machine.
 */
using System;
using System.Globalization;
using System.Windows.Threading;

// The host's part, as Buzz plays it: create the machine, call it, set its limiter, read its window; --gui opens the meter.
internal static unsafe class Program
{
	[STAThread]
	private static int Main(string[] args)
	{
		// Anything other than four arguments, or a fifth that is not --gui, prints usage and exits
		// with 2.
		if (args.Length < 4 || args.Length > 5 || (args.Length == 5 && args[4] != "--gui"))
		{
			Console.Error.WriteLine("usage: mono Host.exe SETTING RANGE SIZE SHAPE [--gui]");
			return 2;
		}
		int size = int.Parse(args[2]);
		CMachineInterface* machine = Module1.CreateMachine();
		Module1.Init(machine, null);
		Module1.Tick(machine);
		float* samples = stackalloc float[256];
		Console.WriteLine("Work: " + Module1.Work(machine, samples, 256, 3));
		Module1.Stop(machine);
		// Writes the limiter's two settings, which change what GetScaledSetting returns.
		Limiter* limiter = (Limiter*)((byte*)machine + 32);
		*(int*)((byte*)limiter + 36) = int.Parse(args[0]);
		*(int*)((byte*)limiter + 48) = int.Parse(args[1]);
		Console.WriteLine("GetScaledSetting: " + Module1.GetScaledSetting((miex*)((byte*)machine + 24)));
		// MakeWindow fills size/2 values, so SIZE 8 gives four.
		float[] window = new float[size / 2];
		fixed (float* buffer = window)
		{
			Module1.MakeWindow(limiter, buffer, size, int.Parse(args[3]));
		}
		Console.WriteLine("MakeWindow: " + string.Join(", ", Array.ConvertAll(window, v => v.ToString("0.####", CultureInfo.InvariantCulture))));
		if (args.Length == 5)
		{
			ShowGui((mi*)machine);
		}
		Module1.delete(machine);
		return 0;
	}

	// Windows only: WPF does not run under Mono.
	private static void ShowGui(mi* machine)
	{
		GUI* gui = Module1.OpenGui(machine, null);
		Module1.GetGuiTarget((gcroot<ManagedGUI>*)gui).HS.Disposed += (sender, e) => Dispatcher.ExitAllFrames();
		Dispatcher.Run();
		Module1.CloseGui(gui);
	}
}
