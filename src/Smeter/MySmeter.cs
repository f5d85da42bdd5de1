using System;
using System.Drawing;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;

namespace MySmeter
{
	[Category("Components"), Description("Smeter for radio receivers"), DesignTimeVisible(true)]
	public class MySmeter : UserControl
	{
		private System.ComponentModel.IContainer components;

		float						_lineLenPixels;
		public float		_trimmingDecibels;
		public double		_trimHi = 1;
		public double		_trimLow;

		Graphics 				g;
		Bitmap					_originalBackBitmap;
		Bitmap					_backBitmap;
		float						_zeroAngle = 8;
		float						_dbAngle = 1;				// 1 degree for each db
		float						_maxDecibels = 41;	    // Because over-the-air noise can drive it that high.
		float						_minDecibels = -57;		// 57 db
		int							w;
		int							h;
		float						x0;
		float						y0;
		double		      _oldAngle = -0.8;
		float						_speed = 0.1f;

		// Set these variables at compile time to align the pixels to the face of the meter.
		float						_centerX = .485f;
		float						_centerY = 1.6f;
		float						_lineLen = 1.45f;

		Pen							_armPen = new Pen(Color.FromArgb(90, 80, 60), 3);
		Brush						_transparentBrush = new SolidBrush(Color.FromArgb(150, 200, 200, 210));
		Brush           _textBrush = new SolidBrush(Color.FromArgb(30, 100, 0));
		double					krad = Math.PI / 180;
		double 					peakVeff;
		Stopwatch sw = new Stopwatch();

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MySmeter));
			this.SuspendLayout();
			// 
			// MySmeter
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Cornsilk;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Margin = new System.Windows.Forms.Padding(2);
			this.Name = "MySmeter";
			this.Size = new System.Drawing.Size(220, 90);
			this.Resize += new System.EventHandler(this.MySmeter_Resize);
			this.ResumeLayout(false);
		}


		public MySmeter()
		{
			InitializeComponent();
			// Each resize scales from this unscaled copy, so stretching never compounds.
			_originalBackBitmap = (Bitmap)this.BackgroundImage.Clone();

			sw.Reset();
			sw.Start();

		}	// end regular constructor


		// --------------------------------------------------------------------------------
		private void MySmeter_Resize(object sender, EventArgs e)
		{
			if (ClientSize.Width <= 0 || ClientSize.Height <= 0 || _originalBackBitmap == null)
			{
				return;
			}

			w = ClientSize.Width;
			h = ClientSize.Height;

			_backBitmap = new Bitmap(w, h);
			g = Graphics.FromImage(_backBitmap);

			g.DrawImage(_originalBackBitmap, 0, 0, w, h);
			BackgroundImage = (Bitmap)_backBitmap.Clone();
			// Update only draws through g, so it cannot run before the first resize with a
			// positive size.
			g = Graphics.FromImage(BackgroundImage);

			g.SmoothingMode = SmoothingMode.HighQuality;

			 x0 = w * _centerX;
			 y0 = h * _centerY;

			_lineLenPixels = _lineLen * h;

			Update(-0.8);
		}


		public double TrimHi
		{
			set
			{
				// Decibels to linear gain, e.g. 6 gives about 2.0.
				_trimHi = Math.Pow(10, value / 20.0);
			}
		}


		public double TrimLow
		{
			set
			{
				_trimLow = value / 200.0 - 0.1;
			}
		}


		// ----------------------------------------------------------------------------
		// main routine called by caller.
		//
		// Receives power in decibels as arg.  Converts to V root-mean-square.  Optional
		// trims the meter to appear more accurate.  Then converts to polar coordinates and
		// plots the angle at which to draw the meter needle.
		// 
		public void Update(double decibels)
		{
			// Decibels to amplitude ratio, e.g. -20 gives 0.1.
			double veff = Math.Pow(10, decibels / 20.0);
			veff += _trimLow;
			veff *= _trimHi;

			// These roundings are kind of ad-hoc.  The scale just needs to behave properly.
			if (veff < 0.0005)
			{
				veff = 0.0005;
			}

			double trimmedDecibels = 20 * Math.Log10(veff);
			if (trimmedDecibels < _minDecibels)
			{
				trimmedDecibels = _minDecibels;
			}
			if (trimmedDecibels > _maxDecibels)
			{
				trimmedDecibels = _maxDecibels;
			}
			// convert to angle
			double ang = krad * (_zeroAngle + _dbAngle * trimmedDecibels);
			// Exponential smoothing: each call moves the needle a tenth of the remaining way, so
			// it settles over many calls instead of jumping.
			_oldAngle += (ang - _oldAngle) * _speed;

			float sin = (float)Math.Sin(_oldAngle);
			float cos = (float)Math.Cos(_oldAngle);

			// Add in background image and peak display
			g.Clear(this.BackColor);
			// Redrawing the clean scaled face erases the previous needle.
			g.DrawImage(_backBitmap, 0, 0);

			// Add arm.
			g.DrawLine(_armPen, x0, y0, x0 + sin * _lineLenPixels, y0 - cos * _lineLenPixels);

			// Add Peak Display
			g.FillRectangle(_transparentBrush, 0, h - 12, w, 12);

			// NOTES:  unknown why it takes this *55 scale factor.
			veff *= 55.0;
			// Peak hold: a higher reading replaces the peak at once, a lower one only after 300
			// ms.
			if (veff > peakVeff || sw.ElapsedMilliseconds > 300)
			{
				peakVeff = veff;
				sw.Reset();
				sw.Start();
			}
			if (peakVeff >= 1000)
			{
				g.DrawString((peakVeff * 0.001).ToString("0.0 mV"), Font, _textBrush, 2, 2);
			}
			else if (peakVeff >= 10)
			{
				g.DrawString(peakVeff.ToString("0 uV"), Font, _textBrush, 2, 2);
			}
			else
			{
				g.DrawString(peakVeff.ToString("0.0 uV"), Font, _textBrush, 2, 2);
			}

			Invalidate();
		}

	}	// end class
}	// end namespace
