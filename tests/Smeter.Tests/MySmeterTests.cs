using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MySmeter.Tests
{
	public class MySmeterTests
	{
		/// <summary>
		/// xUnit builds a new instance per test, so trims set in one test never reach another.
		/// </summary>
		MySmeter meter = new MySmeter { Dock = DockStyle.Fill };

		public MySmeterTests()
		{
			Form form = new Form { ClientSize = new Size(440, 180) };
			form.Controls.Add(meter);
		}

		// Feeds one level until the smoothed needle has come to rest and the older peak has gone.
		void Settle(double decibels)
		{
			// At a tenth of the gap per update, 200 updates leave the needle far inside the 0.5
			// degree tolerance.
			for (int i = 0; i < 200; i++)
			{
				meter.Update(decibels);
			}
			// Waiting past the 300 ms hold lets the final update replace a peak left by an earlier
			// level.
			Thread.Sleep(350);
			meter.Update(decibels);
		}

		// Angle of the needle in degrees, read off the arm pixels in a row near the bottom.
		double Needle()
		{
			Bitmap face = (Bitmap)meter.BackgroundImage;
			int y = face.Height - 14, sum = 0, count = 0;
			for (int x = 0; x < face.Width; x++)
			{
				Color c = face.GetPixel(x, y);
				if (Math.Abs(c.R - 90) + Math.Abs(c.G - 80) + Math.Abs(c.B - 60) < 40)
				{
					sum += x;
					count++;
				}
			}
			Assert.NotEqual(0, count);
			// The pivot is taken at 0.485 of the width and 1.6 heights down; Atan2(dx, dy)
			// measures from vertical, positive to the right.
			return Math.Atan2((double)sum / count - face.Width * .485, face.Height * 1.6 - y) * 180 / Math.PI;
		}

		// The peak reading is the text drawn at the top left: compare it with the expected text drawn on a clean face.
		void AssertReading(string expected)
		{
			Bitmap face = (Bitmap)meter.BackgroundImage;
			// GetField returns null if the private field is renamed, so this line then throws.
			Bitmap clean = (Bitmap)typeof(MySmeter).GetField("_backBitmap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(meter);
			Bitmap reference = new Bitmap(face.Width, face.Height);
			using (Graphics g = Graphics.FromImage(reference))
			{
				g.SmoothingMode = SmoothingMode.HighQuality;
				g.Clear(meter.BackColor);
				g.DrawImage(clean, 0, 0);
				g.DrawString(expected, meter.Font, new SolidBrush(Color.FromArgb(30, 100, 0)), 2, 2);
			}
			// Only the top-left 100 by 20 pixels are compared, and any single pixel difference
			// fails.
			for (int x = 0; x < 100; x++)
			{
				for (int y = 0; y < 20; y++)
				{
					Assert.True(face.GetPixel(x, y) == reference.GetPixel(x, y), "reading is not " + expected);
				}
			}
		}

		[Fact]
		public void ShowsTheFaceScaledToTheClientSize()
		{
			Assert.Equal(meter.ClientSize, meter.BackgroundImage.Size);
			Assert.Equal(Color.FromArgb(255, 255, 255), ((Bitmap)meter.BackgroundImage).GetPixel(400, 40));

			meter.Parent.ClientSize = new Size(300, 100);
			Size scaled = meter.ClientSize;
			Assert.Equal(scaled, meter.BackgroundImage.Size);

			// A zero size is passed over.
			meter.Parent.ClientSize = Size.Empty;
			Assert.Equal(scaled, meter.BackgroundImage.Size);
		}

		[Fact]
		public void UpdateMovesTheNeedleAndWritesThePeak()
		{
			Settle(-20);
			Assert.Equal(-12, Needle(), 0.5);
			AssertReading("5.5 uV");
		}

		[Fact]
		public void TrimsCalibrateTheReading()
		{
			meter.TrimHi = 6;
			Settle(-20);
			Assert.Equal(-6, Needle(), 0.5);
			AssertReading("11 uV");

			// The offset is added before the gain.
			meter.TrimLow = 40;
			Settle(-20);
			AssertReading("22 uV");
		}

		[Fact]
		public void LevelsAreClampedAndNeverBelowTheFloor()
		{
			Settle(60);
			Assert.Equal(49, Needle(), 0.5);

			Settle(-100);
			Assert.Equal(-49, Needle(), 0.5);

			// TrimLow 0 is an offset of -0.1 V, which takes a weak level below zero.
			meter.TrimLow = 0;
			Settle(-40);
			Assert.Equal(-49, Needle(), 0.5);
			AssertReading("0.0 uV");
		}

		[Fact]
		public void NeedleMovesATenthOfTheWayEachUpdate()
		{
			Settle(-20);
			meter.Update(30);
			// A tenth of the way from -12 toward the 30 dB angle lands at -7.
			Assert.Equal(-7, Needle(), 0.5);
		}

		[Fact]
		public void PeakIsHeldFor300MillisecondsInItsUnit()
		{
			Settle(30);
			AssertReading("1.7 mV");
			meter.Update(0);
			AssertReading("1.7 mV");

			Thread.Sleep(350);
			meter.Update(0);
			AssertReading("55 uV");
		}
	}
}
