using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Xunit;
namespace ValviDex.Tests
{
	public class RollerGaugeTests : IDisposable
	{
		private readonly Form _form = new Form();

		private readonly RollerGauge _rollerGauge = new RollerGauge();

		private int _valueChangedCount;

		private int _valueChangedThread;

		private readonly Stopwatch _sinceValueChanged = new Stopwatch();

		public RollerGaugeTests()
		{
			_rollerGauge.ValueChanged += delegate
			{
				_valueChangedCount++;
				_valueChangedThread = Thread.CurrentThread.ManagedThreadId;
				_sinceValueChanged.Stop();
			};
			_form.Controls.Add(_rollerGauge);
			_form.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			// A pending ValueChanged is posted to the control, so it must still have its handle
			PumpEvents();
			_form.Dispose();
		}

		[Fact]
		public void PaintsKnobAtValuePlaceOnOrbit()
		{
			Point bottom = new Point(65, 115), right = new Point(115, 65), top = new Point(65, 15);
			AssertKnobAt(bottom, right, top);
			_rollerGauge.Value = 50;
			AssertKnobAt(right, top, bottom);
			_rollerGauge.Value = 100;
			AssertKnobAt(top, bottom, right);
		}

		[Fact]
		public void RangeKeepsMinimumMaximumAndValueInOrder()
		{
			_rollerGauge.Value = 50;
			_rollerGauge.Minimum = 20;
			_rollerGauge.Maximum = 10;
			Assert.Equal(new[] { 10, 10, 10 }, new[] { _rollerGauge.Minimum, _rollerGauge.Maximum, _rollerGauge.Value });
			_rollerGauge.Minimum = 60;
			Assert.Equal(new[] { 60, 60, 60 }, new[] { _rollerGauge.Minimum, _rollerGauge.Maximum, _rollerGauge.Value });
			Assert.Throws<ArgumentOutOfRangeException>(() => _rollerGauge.Value = 61);
			Assert.Throws<ArgumentOutOfRangeException>(() => _rollerGauge.Value = 59);
			Assert.Equal(60, _rollerGauge.Value);
			// A drag keeps to the range too: the top gives Maximum and the bottom Minimum
			Mouse("OnMouseDown", MouseButtons.Left, 65, 15);
			Assert.Equal(60, _rollerGauge.Value);
			Mouse("OnMouseMove", MouseButtons.Left, 65, 115);
			Assert.Equal(60, _rollerGauge.Value);
		}

		[Fact]
		public void BurstOfChangesRaisesValueChangedOnceOnControlThread()
		{
			for (int value = 1; value <= 30; value++)
			{
				_rollerGauge.Value = value;
				_sinceValueChanged.Restart();
			}
			PumpEvents();
			Assert.Equal(1, _valueChangedCount);
			Assert.Equal(Thread.CurrentThread.ManagedThreadId, _valueChangedThread);
			Assert.InRange(_sinceValueChanged.ElapsedMilliseconds, 90, 300);
		}

		[Fact]
		public void LeftDragFollowsPointer()
		{
			Mouse("OnMouseDown", MouseButtons.Left, 65, 115);
			Assert.Equal(0, _rollerGauge.Value);
			// x, y and the value: above the centre, on it, below, the left half's top and bottom, level on the right
			foreach (int[] move in new[] { new[] { 65, 20, 100 }, new[] { 65, 65, 100 }, new[] { 70, 128, 0 }, new[] { 5, 60, 100 }, new[] { 5, 70, 0 }, new[] { 125, 65, 50 } })
			{
				Mouse("OnMouseMove", MouseButtons.Left, move[0], move[1]);
				Assert.Equal(move[2], _rollerGauge.Value);
			}
			PumpEvents();
			Assert.Equal(1, _valueChangedCount);
		}

		[Fact]
		public void OtherButtonsChangeNothing()
		{
			Mouse("OnMouseDown", MouseButtons.Right, 65, 20);
			Mouse("OnMouseMove", MouseButtons.Right, 65, 20);
			Mouse("OnMouseMove", MouseButtons.None, 125, 65);
			PumpEvents();
			Assert.Equal(0, _rollerGauge.Value);
			Assert.Equal(0, _valueChangedCount);
		}

		[Fact]
		public void SizeStaysFixed()
		{
			_rollerGauge.Size = new Size(200, 50);
			Assert.Equal(new Size(130, 130), _rollerGauge.Size);
			_rollerGauge.SetBounds(5, 7, 300, 300);
			Assert.Equal(new Rectangle(5, 7, 130, 130), _rollerGauge.Bounds);
		}

		[Fact]
		public void DesignerAllowsNoResizing()
		{
			using (DesignSurface surface = new DesignSurface(typeof(Form)))
			{
				IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
				IComponent rollerGauge = host.CreateComponent(typeof(RollerGauge));
				ControlDesigner designer = (ControlDesigner)host.GetDesigner(rollerGauge);
				Assert.Equal("RollerGaugeDesigner", designer.GetType().Name);
				Assert.Equal((SelectionRules)0, designer.SelectionRules & SelectionRules.AllSizeable);
			}
		}

		[Fact]
		public void PropertiesWindowSerializesOnlyChangedValues()
		{
			foreach (string name in new[] { "Value", "Minimum", "Maximum" })
			{
				PropertyDescriptor property = TypeDescriptor.GetProperties(_rollerGauge)[name];
				int defaultValue = (int)property.GetValue(_rollerGauge);
				Assert.False(property.ShouldSerializeValue(_rollerGauge), name);
				property.SetValue(_rollerGauge, 40);
				Assert.True(property.ShouldSerializeValue(_rollerGauge), name);
				property.ResetValue(_rollerGauge);
				Assert.Equal(defaultValue, property.GetValue(_rollerGauge));
				Assert.False(property.ShouldSerializeValue(_rollerGauge), name);
			}
		}

		[Fact]
		public void ToStringNamesControlMinimumAndMaximum()
		{
			_rollerGauge.Maximum = 80;
			string text = _rollerGauge.ToString();
			Assert.StartsWith("ValviDex.RollerGauge", text);
			Assert.EndsWith("RollerGauge, Minimum: 0, Maximum: 80", text);
		}

		private void AssertKnobAt(Point knob, params Point[] gauge)
		{
			Assembly assembly = typeof(RollerGauge).Assembly;
			using (Bitmap knobImage = new Bitmap(assembly.GetManifestResourceStream("ValviDex.RollerGauge.Knob.png")))
			using (Bitmap gaugeImage = new Bitmap(assembly.GetManifestResourceStream("ValviDex.RollerGauge.Gauge.png")))
			using (Bitmap shot = new Bitmap(130, 130))
			{
				_rollerGauge.DrawToBitmap(shot, new Rectangle(0, 0, 130, 130));
				Assert.Equal(knobImage.GetPixel(10, 10).ToArgb(), shot.GetPixel(knob.X, knob.Y).ToArgb());
				foreach (Point point in gauge)
				{
					Assert.Equal(gaugeImage.GetPixel(point.X, point.Y).ToArgb(), shot.GetPixel(point.X, point.Y).ToArgb());
				}
			}
		}

		/// <summary>
		/// Raises the control's mouse event as the window would.
		/// </summary>
		private void Mouse(string method, MouseButtons button, int x, int y)
		{
			typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(_rollerGauge, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
		}

		/// <summary>
		/// Runs the message loop long enough for the 100 ms timer and its posted event.
		/// </summary>
		private static void PumpEvents()
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			while (stopwatch.ElapsedMilliseconds < 400)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}
	}
}
