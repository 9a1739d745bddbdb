// Stand-in for the maker's GUI SDK row module (CWGenericSDKModule.CWStdGUISDKControl): a module shown as
// one row of a label, a control (or, in the same place, its read-only alternative) and a status picture.
using System;
using System.Windows.Forms;

namespace CWGenericSDKModule
{
	public class CWStdGUISDKControl : CWBaseSDKControl
	{
		private Control _Fst;
		private Control _Snd;
		private Control _SndReadOnly;
		private PictureBox _Status;
		private int _iSndOffset;
		private int _iStatusOffset;

		public CWStdGUISDKControl(bool bFlag) : base(bFlag)
		{
		}

		/// <summary>
		/// The parts of the row and their horizontal offsets; the label shows the given text.
		/// </summary>
		protected void SetControls(Control Fst, string strFstText, int iFstOffset, Control Snd, Control SndReadOnly, int iSndOffset,
			PictureBox Status, int iStatusOffset)
		{
			_Fst = Fst;
			_Snd = Snd;
			_SndReadOnly = SndReadOnly;
			_Status = Status;
			_iSndOffset = iSndOffset;
			_iStatusOffset = iStatusOffset;
			Fst.Left = iFstOffset;
			Fst.Text = strFstText;
			RefreshLayout();
		}

		/// <summary>
		/// The width the label needs for its text.
		/// </summary>
		protected int RequestedFstCtrlWidth
		{
			get { return TextRenderer.MeasureText(_Fst.Text, _Fst.Font).Width; }
		}

		protected int RequestedSndCtrlWidth { get; set; }

		/// <summary>
		/// Widens the label and the control to the widths they request, never narrower, and places the
		/// control and the status picture after them.
		/// </summary>
		protected void RefreshLayout()
		{
			_Fst.Width = Math.Max(_Fst.Width, RequestedFstCtrlWidth);
			_Snd.Width = _SndReadOnly.Width = Math.Max(Math.Max(_Snd.Width, _SndReadOnly.Width), RequestedSndCtrlWidth);
			_Snd.Left = _SndReadOnly.Left = Math.Max(_Snd.Left, _Fst.Right + _iSndOffset);
			_Status.Left = _Snd.Right + 4 + _iStatusOffset;
			Width = Math.Max(Width, _Status.Right + 4);
		}
	}
}
