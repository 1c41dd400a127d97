/*
 * Checks MakeWindow's output for two shapes, and the defaults and setting scaling of a freshly
 * created machine.
 */
using System;
using Xunit;

public unsafe class LimiterTests
{
	[Fact]
	public void MakeWindowGivesHalfASymmetricWindowSummingToOneHalf()
	{
		float* buffer = stackalloc float[4];
		// Size 8, shape 0: entry k is sin((k+1)π/9) divided by twice the sum of sin(kπ/9) for k =
		// 1..4, so the four entries add up to one half.
		Module1.MakeWindow(null, buffer, 8, 0);
		double sum = 0;
		for (int k = 1; k <= 4; k++)
		{
			sum += Math.Sin(k * Math.PI / 9);
		}
		for (int k = 0; k < 4; k++)
		{
			Assert.Equal(Math.Sin((k + 1) * Math.PI / 9) / (2 * sum), buffer[k], 6);
		}
		// Size 7 writes only three entries, 1/12, 2/12 and 3/12; the -1 marker in the fourth shows
		// it is left alone.
		buffer[3] = -1f;
		Module1.MakeWindow(null, buffer, 7, 1);
		Assert.Equal(new[] { 1f / 12, 2f / 12, 3f / 12, -1f }, new[] { buffer[0], buffer[1], buffer[2], buffer[3] });
	}

	[Fact]
	public void CreateMachineGivesAMachineWhoseExtensionInterfaceScalesItsSetting()
	{
		CMachineInterface* machine = Module1.CreateMachine();
		miex* ex = (miex*)((byte*)machine + 24);
		Assert.True(*(void**)((byte*)ex + 4) == machine);
		Limiter* limiter = (Limiter*)((byte*)machine + 32);
		Assert.Equal(123f, *(float*)((byte*)limiter + 52));
		*(int*)((byte*)limiter + 36) = 65;
		*(int*)((byte*)limiter + 48) = 254;
		// Settings 65 and 254 scale to 128, 3 and 100 to 1, and 1 and 100 to 0.
		Assert.Equal(128, Module1.GetScaledSetting(ex));
		*(int*)((byte*)limiter + 36) = 3;
		*(int*)((byte*)limiter + 48) = 100;
		Assert.Equal(1, Module1.GetScaledSetting(ex));
		*(int*)((byte*)limiter + 36) = 1;
		Assert.Equal(0, Module1.GetScaledSetting(ex));
		Module1.delete(machine);
	}

	[Fact]
	public void HostCallsOnTheMachineAnswerTheDefaults()
	{
		CMachineInterface* machine = Module1.CreateMachine();
		Module1.Init(machine, null);
		Module1.Tick(machine);
		Assert.False(Module1.Work(machine, null, 256, 3));
		Assert.Equal(-1, Module1.GetWaveEnvPlayPos(machine, 0));
		Assert.True(Module1.DescribeValue(machine, 0, 0) == null);
		Module1.Stop(machine);
		Module1.delete(machine);
	}
}
