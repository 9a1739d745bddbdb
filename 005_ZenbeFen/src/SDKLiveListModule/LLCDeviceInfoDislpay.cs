using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeFen.SDKLiveListModule
{
	/// <summary>
	/// Detail pane of the live list: the state of the selected device with its picture, the device name
	/// as the heading, and one row each for address, tag, ID, revisions, type and manufacturer.
	/// </summary>
	public class LLCDeviceInfoDislpay : UserControl
	{
		private static readonly string[] _astrCaptions = { "Status:", "Node Address:", "Tag:", "Device ID:", "DD Revision:",
			"Device Revision:", "Device Type:", "Manufacturer ID:", "Manufacturer:" };

		private PictureBox _StatusPicture = new PictureBox();
		private Label _Header = new Label();
		private Label[] _aValues = new Label[_astrCaptions.Length];

		public LLCDeviceInfoDislpay()
		{
			_StatusPicture.SetBounds(16, 16, 32, 32);
			_Header.SetBounds(56, 16, 400, 32);
			_Header.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
			_Header.TextAlign = ContentAlignment.MiddleLeft;
			this.Controls.Add(_StatusPicture);
			this.Controls.Add(_Header);
			for (int i = 0; i < _astrCaptions.Length; i++)
			{
				Label caption = new Label();
				caption.Text = _astrCaptions[i];
				caption.SetBounds(16, 64 + i * 22, 120, 20);
				_aValues[i] = new Label();
				_aValues[i].SetBounds(140, 64 + i * 22, 400, 20);
				_aValues[i].UseMnemonic = false;
				this.Controls.Add(caption);
				this.Controls.Add(_aValues[i]);
			}
		}

		/// <summary>
		/// Clears every text and the picture.
		/// </summary>
		public void ResetLayout()
		{
			foreach (Label value in _aValues)
			{
				value.Text = string.Empty;
			}
			_Header.Text = string.Empty;
			_StatusPicture.Image = null;
		}

		/// <summary>
		/// Widens the heading and the values to the pane.
		/// </summary>
		public void ReSizeLayout()
		{
			_Header.Width = Math.Max(100, this.ClientSize.Width - _Header.Left - 16);
			foreach (Label value in _aValues)
			{
				value.Width = Math.Max(100, this.ClientSize.Width - value.Left - 16);
			}
		}

		public void SetStatusPicture(Image statusPicture)
		{
			_StatusPicture.Image = statusPicture;
		}

		public void SetDeviceTypeHeader(string text)
		{
			_Header.Text = text;
		}

		public void SetStatusString(string text) { _aValues[0].Text = text; }
		public void SetDeviceAddress(string text) { _aValues[1].Text = text; }
		public void SetDeviceTag(string text) { _aValues[2].Text = text; }
		public void SetDeviceID(string text) { _aValues[3].Text = text; }
		public void SetDDRev(string text) { _aValues[4].Text = text; }
		public void SetDeviceRev(string text) { _aValues[5].Text = text; }
		public void SetDeviceType(string text) { _aValues[6].Text = text; }
		public void SetManufacturerID(string text) { _aValues[7].Text = text; }
		public void SetManufacturerName(string text) { _aValues[8].Text = text; }
	}
}
