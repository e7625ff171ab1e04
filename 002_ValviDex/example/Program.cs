/*
 * Hosts one RollerGauge and one Label on a form. On each ValueChanged the label shows the new Value,
 * and the value is written to standard output.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace ValviDex.Example
{
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Form form = new Form();
			form.Text = "RollerGauge";
			RollerGauge rollerGauge = new RollerGauge();
			Label label = new Label();
			label.Location = new Point(0, rollerGauge.Bottom + 8);
			label.Text = rollerGauge.Value.ToString();
			rollerGauge.ValueChanged += delegate
			{
				label.Text = rollerGauge.Value.ToString();
				Console.WriteLine(rollerGauge.Value);
			};
			form.Controls.Add(rollerGauge);
			form.Controls.Add(label);
			Application.Run(form);
		}
	}
}
