/*
 * Drives a WPF level meter: after StartTimer, every 20 ms a tick reads a gain through the mingain
 * pointer, converts it to decibels and resizes the mask rectangle against the meter rectangle.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Windows.Threading;

class ManagedGUI
{
    public HwndSource HS;
    public UserControl Control;
    public Rectangle MeterRectangle;
  
    public Rectangle MaskRectangle;
    public DispatcherTimer Timer;

    unsafe public float* mingain;
  public unsafe ManagedGUI(UserControl uc)
  {    
    Control = uc;
    MeterRectangle = uc.FindName("meter") as Rectangle;
    MaskRectangle = Control.FindName("mask") as Rectangle;
    mingain = (float*)0;
  }
  
  public void StartTimer()
  {
    Timer = new DispatcherTimer();
    TimeSpan delta = new TimeSpan(0, 0, 0, 0, 20);
    Timer.Interval = delta;
    Timer.Tick += new EventHandler(TimerTick);

    Timer.Start();
  }

  public void StopTimer()
  {
    Timer.Stop();
    Timer = null;
  }  
  
  unsafe public void TimerTick(object sender, EventArgs e)
  {
    float *i;
	// Until mingain is pointed at a float, the mask spans the whole meter width.
	if(mingain==null) {
      	MaskRectangle.Width = MeterRectangle.ActualWidth;
		return;
	}
	i = (float *)mingain;
	// 123 marks a value already drawn, and writing it back below means each new gain is drawn only
	// once.
	if(*i == 123) {
		return ;
	}
	float gain = *i;
	*i = 123;
	double vol = 20 * Math.Log10(gain);
	double volume = 0;
	if (vol < -30)
	{
		volume = -30;
	}
	else
	{
		if (vol > 0)
		{
			volume = 0;
		}
		else
		{
			volume = vol;
		}
	}
	// Maps -30..0 dB onto 0..full width; gain 0.1 gives -20 dB, so the mask covers one third of
	// the meter.
	double width = MeterRectangle.ActualWidth * (volume + 30) / 30;
	MaskRectangle.Width = width;
  }

  
}
