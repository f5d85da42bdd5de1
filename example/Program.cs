using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace SmeterExample
{
	static class Program
	{
		// ----------------------------------------------------------------------------
		// Hosts one meter and feeds it each decibel level given on the command line
		// for two seconds in turn.
		//
		static void Main(string[] args)
		{
			// No arguments give one level of -20; an unreadable argument throws.
			double[] levels = args.Select(double.Parse).DefaultIfEmpty(-20).ToArray();
			Form form = new Form { Text = "MySmeter", ClientSize = new System.Drawing.Size(220, 90) };
			MySmeter.MySmeter meter = new MySmeter.MySmeter { Dock = DockStyle.Fill };
			form.Controls.Add(meter);

			Stopwatch clock = Stopwatch.StartNew();
			Timer timer = new Timer { Interval = 50 };
			// At 4500 ms with three levels, 4500 / 2000 = 2 selects levels[2]; the modulo repeats
			// the list.
			timer.Tick += (sender, e) => meter.Update(levels[(int)(clock.ElapsedMilliseconds / 2000) % levels.Length]);
			timer.Start();
			Application.Run(form);
		}
	}
}
