/*
 * Status line with a small painted indicator on its left. Each TriggerContinuePicture turns a blue
 * slice one step, and SetErrorPicture switches the indicator to a red disc.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZenbeFen.SDKLiveListModule
{
	/// <summary>
	/// Status bar of the live list: the busy picture, turned one step a call, or the error picture, and
	/// the status text.
	/// </summary>
	public class LLCStatusBAR : UserControl
	{
		private PictureBox _Picture = new PictureBox();
		private Label _Text = new Label();
		private int _iStep = 0;
		private bool _bError = false;

		public LLCStatusBAR()
		{
			_Picture.Dock = DockStyle.Left;
			_Picture.Width = 20;
			_Picture.Paint += new PaintEventHandler(PaintPicture);
			_Text.Dock = DockStyle.Fill;
			_Text.TextAlign = ContentAlignment.MiddleLeft;
			// Docking lays out the last-added control first, so the picture takes its 20-pixel
			// left strip and the label fills the rest.
			this.Controls.Add(_Text);
			this.Controls.Add(_Picture);
		}

		public void SetStatusText(string statusText)
		{
			_Text.Text = statusText;
		}

		public void TriggerContinuePicture()
		{
			// There are eight steps of 45 degrees each: step 3 draws the slice from 135 to 225
			// degrees, and after step 7 the next call wraps back to 0.
			_iStep = (_iStep + 1) % 8;
			_Picture.Invalidate();
		}

		public void SetErrorPicture()
		{
			_bError = true;
			_Picture.Invalidate();
		}

		private void PaintPicture(object sender, PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			if (_bError)
			{
				e.Graphics.FillEllipse(Brushes.Red, 3, 3, 14, 14);
			}
			else
			{
				e.Graphics.FillPie(Brushes.SteelBlue, 3, 3, 14, 14, _iStep * 45, 90);
			}
		}
	}
}
