/*
 * A fixed-size dial control in which the user drags a knob along the right half of a gauge image,
 * and the knob's height sets a whole number from 0 at the bottom to 100 at the top. Both the Value
 * setter and the mouse path restart a 100 ms one-shot timer, so ValueChanged is raised once, after
 * the value stops changing, on the UI thread. The constructor loads both embedded images before it
 * computes the thumb geometry, because the knob's orbit radius comes from the image widths. The
 * ShouldSerialize and Reset methods keep Minimum, Maximum and Value out of designer code while
 * they hold their defaults.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
namespace ValviDex
{
	[Designer(typeof(RollerGauge.RollerGaugeDesigner))]
	public class RollerGauge : UserControl
	{
		/// <summary>
		/// Holds a centre point and a radius. _gauge is the gauge centre, only the Radius of
		/// _orbit is used, and _knob is the knob's current centre.
		/// </summary>
		private sealed class Thumb
		{
			public int X;

			public int Y;

			public readonly int Radius;

			public Thumb(int radius)
			{
				Radius = radius;
			}
		}

		/// <summary>
		/// Removes every resize handle in the designer, which matches SetBoundsCore's fixed size.
		/// </summary>
		private sealed class RollerGaugeDesigner : ControlDesigner
		{
			public override SelectionRules SelectionRules
			{
				get
				{
					return base.SelectionRules & ~SelectionRules.AllSizeable;
				}
			}
		}

		private System.Threading.Timer _valueChangeTimer;

		private static readonly int _defaultMaximum;

		private static readonly int _defaultMinimum;

		private static readonly int _defaultValue;

		private static readonly Size _defaultSize;

		private int _maximum;

		private int _minimum;

		private int _value;

		private Image _gaugeImage;

		private Image _knobImage;

		private Thumb _gauge;

		private Thumb _knob;

		private Thumb _orbit;

		private EventHandler _valueChanged;

		private IContainer components;

		[Description("Происходит при изменении значения данного поля регулятора.")]
		[Category("Action")]
		public event EventHandler ValueChanged
		{
			// Synchronized makes add and remove lock on the instance, so concurrent subscriptions
			// do not lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_valueChanged = (EventHandler)Delegate.Combine(_valueChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_valueChanged = (EventHandler)Delegate.Remove(_valueChanged, value);
			}
		}

		static RollerGauge()
		{
			_defaultSize = new Size(130, 130);
			_defaultValue = 0;
			_defaultMinimum = 0;
			_defaultMaximum = 100;
		}

		public RollerGauge()
		{
			InitializeComponent();
			// This must run before InitializeDataMembers, which reads the widths of both images.
			LoadImages();
			InitializeDataMembers();
		}

		/// <summary>
		/// Clamps the value into [_minimum, _maximum]. For example, with 0..100, an input of 130
		/// returns 100 and -5 returns 0.
		/// </summary>
		private int CorrectValue(int value)
		{
			if (value < _minimum)
			{
				value = _minimum;
			}
			if (value > _maximum)
			{
				value = _maximum;
			}
			return value;
		}

		protected virtual void OnValueChanged()
		{
			if (_valueChanged != null)
			{
				_valueChanged.Invoke(this, EventArgs.Empty);
			}
		}

		private void ResetMaximum()
		{
			Maximum = _defaultMaximum;
		}

		private void ResetMinimum()
		{
			Minimum = _defaultMinimum;
		}

		private void ResetValue()
		{
			Value = _defaultValue;
		}

		/// <summary>
		/// The Properties window finds the ShouldSerializeX and ResetX methods by name, and a
		/// property is written to designer code only while it differs from its default.
		/// </summary>
		private bool ShouldSerializeMaximum()
		{
			return !Maximum.Equals(_defaultMaximum);
		}

		private bool ShouldSerializeMinimum()
		{
			return !Minimum.Equals(_defaultMinimum);
		}

		private bool ShouldSerializeValue()
		{
			return !Value.Equals(_defaultValue);
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder(base.ToString());
			stringBuilder.Append(", Minimum: ").Append(Minimum);
			stringBuilder.Append(", Maximum: ").Append(Maximum);
			return stringBuilder.ToString();
		}

		private void LoadImages()
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			// These are manifest resource names, so each must match an embedded resource in this
			// assembly. If a load fails, a message box is shown and the image field stays unset.
			string gaugeResourceName = "ValviDex.RollerGauge.Gauge.png";
			string knobResourceName = "ValviDex.RollerGauge.Knob.png";
			try
			{
				_gaugeImage = Image.FromStream(executingAssembly.GetManifestResourceStream(gaugeResourceName));
				_knobImage = Image.FromStream(executingAssembly.GetManifestResourceStream(knobResourceName));
			}
			catch (Exception ex)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("EXCEPTION: ").AppendLine(ex.Source);
				stringBuilder.Append("MESSAGE: ").AppendLine(ex.Message);
				MessageBox.Show(this, stringBuilder.ToString(), typeof(RollerGauge).FullName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		private void InitializeDataMembers()
		{
			_minimum = _defaultMinimum;
			_maximum = _defaultMaximum;
			_value = _defaultValue;
			Text = "RollerGauge";
			_gauge = new Thumb(_gaugeImage.Width / 2)
			{
				X = _gaugeImage.Width / 2,
				Y = _gaugeImage.Height / 2
			};
			// The orbit radius keeps the knob inside the gauge face. For example, with a 130-wide
			// gauge and a 20-wide knob: 65 - 20 + 20/4 = 50.
			_orbit = new Thumb(_gauge.Radius - _knobImage.Width + _knobImage.Width / 4)
			{
				X = -1,
				Y = -1
			};
			base.DoubleBuffered = true;
			UpdateViewByValue();
		}

		/// <summary>
		/// Returns true when the Euclidean distance from location to center is strictly less than
		/// radius.
		/// </summary>
		private bool IsInKnobCircle(Point location, int radius, Point center)
		{
			double x = location.X - center.X;
			double y = location.Y - center.Y;
			double x2 = Math.Pow(x, 2.0);
			double y2 = Math.Pow(y, 2.0);
			return Math.Sqrt(x2 + y2) < radius;
		}

		private void UpdateViewByValue()
		{
			// The angle is 270 + 1.8 degrees per unit, and Y is negated because screen Y grows
			// downward. Value 0 gives 270° (bottom), 50 gives 360° (right) and 100 gives 450°
			// (top).
			double cosine = Math.Cos((1.8 * Value + 270.0) * Math.PI / 180.0);
			double sine = Math.Sin(-(1.8 * Value + 270.0) * Math.PI / 180.0);
			_knob = new Thumb(_knobImage.Width / 2)
			{
				X = _gauge.X + (int)(_orbit.Radius * cosine),
				Y = _gauge.Y + (int)(_orbit.Radius * sine)
			};
		}

		/// <summary>
		/// Projects the pointer onto the orbit circle through its unit direction (directionX,
		/// directionY) from the gauge centre.
		/// </summary>
		private void UpdateViewByMouseLocation(Point point)
		{
			int dx = point.X - _gauge.X;
			int dy = point.Y - _gauge.Y;
			double distance = Math.Sqrt(Math.Pow(dx, 2.0) + Math.Pow(dy, 2.0));
			// The centre itself has no direction, so it leaves the knob and the value as they are.
			if (distance == 0.0)
			{
				return;
			}
			double directionX = dx / distance;
			double directionY = dy / distance;
			double knobX = _gauge.X + _orbit.Radius * directionX;
			double knobY = _gauge.Y + _orbit.Radius * directionY;
			// On the left half, the knob snaps to the top or bottom of the arc. directionY becomes
			// -1 or 1 by sign, giving 100 or 0.
			if (knobX < _gauge.X)
			{
				directionY = directionY >= 0.0 ? 1.0 : -1.0;
				knobX = _gauge.X;
				knobY = _gauge.Y + _orbit.Radius * directionY;
			}
			_knob.X = (int)knobX;
			_knob.Y = (int)knobY;
			Invalidate();
			// directionY is the sine of the pointer angle, so -1 gives 100, 0 gives 50 and 1 gives
			// 0.
			// The field is written directly, so the value is clamped into the range here, and
			// UpdateViewByValue does not run.
			int newValue = CorrectValue((int)Math.Round(50.0 - 50.0 * directionY, MidpointRounding.AwayFromZero));
			if (newValue != _value)
			{
				_value = newValue;
				// Restarting the timer debounces a drag, so only the last value within 100 ms
				// produces an event.
				StopValueChangeTimer();
				RunValueChangeTimer();
			}
		}

		private void FireValueChanged()
		{
			// The timer calls back on a thread-pool thread, and BeginInvoke posts the event to the
			// control's thread.
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler(TimerCallback));
			}
			else
			{
				OnValueChanged();
			}
		}

		private void RunValueChangeTimer()
		{
			if (_valueChangeTimer == null)
			{
				// Due time 100 ms and an infinite period make the timer fire once.
				_valueChangeTimer = new System.Threading.Timer(ProcessValueChange, null, 100, Timeout.Infinite);
			}
		}

		private void StopValueChangeTimer()
		{
			if (_valueChangeTimer != null)
			{
				_valueChangeTimer.Dispose();
			}
			_valueChangeTimer = null;
		}

		[Category("Data")]
		[RefreshProperties(RefreshProperties.All)]
		[Description("Указывает максимальное значение для регулятора.")]
		public int Maximum
		{
			get
			{
				return _maximum;
			}
			set
			{
				// Lowering Maximum below Minimum pulls Minimum down with it, and Value is then
				// clamped through its setter. For example, min 20, max 100, value 50, and setting
				// Maximum to 10 gives 10 for all three.
				_maximum = value;
				if (_minimum > _maximum)
				{
					_minimum = _maximum;
				}
				Value = CorrectValue(_value);
			}
		}

		[Description("Указывает минимальное значение для регулятора.")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public int Minimum
		{
			get
			{
				return _minimum;
			}
			set
			{
				_minimum = value;
				// Raising Minimum above Maximum pushes Maximum up to match.
				if (_minimum > _maximum)
				{
					_maximum = value;
				}
				Value = CorrectValue(_value);
			}
		}

		[Category("Appearance")]
		[Bindable(true)]
		[Description("Текущее значение регулятора.")]
		public int Value
		{
			get
			{
				return _value;
			}
			set
			{
				// An unchanged value does nothing. A new value outside the range throws, and an
				// accepted one repositions the knob, repaints and restarts the debounce timer.
				if (value != _value)
				{
					if (value < _minimum || value > _maximum)
					{
						throw new ArgumentOutOfRangeException("Value", "Value is in improper range.");
					}
					_value = value;
					StopValueChangeTimer();
					RunValueChangeTimer();
					UpdateViewByValue();
					Invalidate();
				}
			}
		}

		protected override Size DefaultMinimumSize => _defaultSize;

		protected override Size DefaultMaximumSize => _defaultSize;

		protected override Size DefaultSize => _defaultSize;

		public override Size MaximumSize => _defaultSize;

		public override Size MinimumSize => _defaultSize;

		/// <summary>
		/// Any requested width and height is replaced with 130×130, while the position is still
		/// applied.
		/// </summary>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			width = _defaultSize.Width;
			height = _defaultSize.Height;
			base.SetBoundsCore(x, y, width, height, specified);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			pe.Graphics.DrawImage(_gaugeImage, 0, 0);
			// Offsetting by the radius centres the knob image on _knob's point.
			pe.Graphics.DrawImage(_knobImage, _knob.X - _knob.Radius, _knob.Y - _knob.Radius);
		}

		private void RollerGauge_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			UpdateViewByMouseLocation(e.Location);
		}

		private void RollerGauge_MouseDown(object sender, MouseEventArgs e)
		{
			// Running the move handler on a press makes a left click jump the knob at once.
			RollerGauge_MouseMove(sender, e);
		}

		private void ProcessValueChange(object state)
		{
			// Disposing first lets a later change start a fresh timer.
			StopValueChangeTimer();
			FireValueChanged();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			if (disposing)
			{
				// A pending timer would raise ValueChanged on a disposed control.
				StopValueChangeTimer();
				_gaugeImage.Dispose();
				_knobImage.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the fixed 130×130 size and wires the mouse handlers.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			base.AutoScaleMode = AutoScaleMode.None;
			base.DoubleBuffered = true;
			base.Name = "RollerGauge";
			base.Size = _defaultSize;
			MouseMove += RollerGauge_MouseMove;
			MouseDown += RollerGauge_MouseDown;
			ResumeLayout(false);
		}

		private void TimerCallback(object sender, EventArgs e)
		{
			OnValueChanged();
		}
	}
}
