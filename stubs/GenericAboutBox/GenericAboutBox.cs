// Stand-in for the maker's about-box base (GenericAboutBox.GenericAboutBox): an SDK module of 448 x 436
// that shows, below the pictures a derived box places, three meta lines and six rows of a label and a
// value, all from virtual getters a derived box overrides; a getter that returns false hides its
// lines. The bottom pictures sit in frames of the given border style and colour. Also
// TransparentPictureBox (namespace CWBaseSDKControl, as its callers name it): a picture box whose
// background shows its parent.
using System.Drawing;
using System.Windows.Forms;

namespace GenericAboutBox
{
	public class GenericAboutBox : CWGenericSDKModule.CWBaseSDKControl
	{
		private Panel _BottomLeftFrame = new Panel();
		private Panel _BottomRightFrame = new Panel();

		public GenericAboutBox() : base(false)
		{
			Size = new Size(448, 436);
			_BottomLeftFrame.SetBounds(14, 358, 64, 64);
			_BottomRightFrame.SetBounds(366, 358, 64, 64);
			Controls.Add(_BottomLeftFrame);
			Controls.Add(_BottomRightFrame);
		}

		#region Frames of the bottom pictures

		public BorderStyle BottomLeftBorderStyle
		{
			get { return _BottomLeftFrame.BorderStyle; }
			set { _BottomLeftFrame.BorderStyle = value; }
		}

		public Color BottomLeftBackColor
		{
			get { return _BottomLeftFrame.BackColor; }
			set { _BottomLeftFrame.BackColor = value; }
		}

		public BorderStyle BottomRightBorderStyle
		{
			get { return _BottomRightFrame.BorderStyle; }
			set { _BottomRightFrame.BorderStyle = value; }
		}

		public Color BottomRightBackColor
		{
			get { return _BottomRightFrame.BackColor; }
			set { _BottomRightFrame.BackColor = value; }
		}

		#endregion

		/// <summary>
		/// Lays out the meta lines and the shown rows, and puts the frames behind the pictures.
		/// </summary>
		protected override void OnInitialized()
		{
			int y = 128;
			string strMeta1, strMeta2, strMeta3;
			if (GetMetaInfo(out strMeta1, out strMeta2, out strMeta3))
			{
				foreach (string strMeta in new string[] { strMeta1, strMeta2, strMeta3 })
				{
					AddLabel(strMeta, 16, y, 416);
					y += 18;
				}
			}
			y += 8;
			string[] astrValues = new string[6];
			string[] astrLabels = { GetManufacturerLabel(), GetDeviceLabel(), GetClassificationLabel(), GetDTMVersionLabel(),
				GetDeviceTypeVersionLabel(), GetCompilationTimeLabel() };
			bool[] abShown = { GetManufacturerName(out astrValues[0]), GetDeviceName(out astrValues[1]), GetClassificationName(out astrValues[2]),
				GetDTMVersion(out astrValues[3]), GetDeviceTypeVersion(out astrValues[4]), GetCompilationTime(out astrValues[5]) };
			for (int i = 0; i < astrLabels.Length; i++)
			{
				if (abShown[i])
				{
					AddLabel(astrLabels[i], 16, y, 140);
					AddLabel(astrValues[i], 160, y, 272);
					y += 20;
				}
			}
			_BottomLeftFrame.SendToBack();
			_BottomRightFrame.SendToBack();
		}

		private void AddLabel(string strText, int x, int y, int iWidth)
		{
			Label label = new Label();
			label.Text = strText;
			label.SetBounds(x, y, iWidth, 18);
			Controls.Add(label);
		}

		#region Getters

		protected virtual bool GetTopImage(out Image imageTop)
		{
			imageTop = null;
			return false;
		}

		protected virtual bool GetBottomLeftImage(out Image imageBottomLeft)
		{
			imageBottomLeft = null;
			return false;
		}

		protected virtual bool GetBottomRightImage(out Image imageBottomRight)
		{
			imageBottomRight = null;
			return false;
		}

		protected virtual bool GetMetaInfo(out string strMeta1, out string strMeta2, out string strMeta3)
		{
			strMeta1 = strMeta2 = strMeta3 = string.Empty;
			return false;
		}

		protected virtual string GetManufacturerLabel()
		{
			return string.Empty;
		}

		protected virtual bool GetManufacturerName(out string strManufacturer)
		{
			strManufacturer = string.Empty;
			return false;
		}

		protected virtual string GetDeviceLabel()
		{
			return string.Empty;
		}

		protected virtual bool GetDeviceName(out string strDevice)
		{
			strDevice = string.Empty;
			return false;
		}

		protected virtual string GetClassificationLabel()
		{
			return string.Empty;
		}

		protected virtual bool GetClassificationName(out string strClassification)
		{
			strClassification = string.Empty;
			return false;
		}

		protected virtual string GetDTMVersionLabel()
		{
			return string.Empty;
		}

		/// <summary>
		/// The version of the DTM.
		/// </summary>
		protected virtual bool GetDTMVersion(out string strVersion)
		{
			strVersion = SDKManager.DDInformation.Version;
			return true;
		}

		protected virtual string GetDeviceTypeVersionLabel()
		{
			return string.Empty;
		}

		protected virtual bool GetDeviceTypeVersion(out string strDeviceTypeVersion)
		{
			strDeviceTypeVersion = string.Empty;
			return false;
		}

		protected virtual string GetCompilationTimeLabel()
		{
			return string.Empty;
		}

		protected virtual bool GetCompilationTime(out string strCompilationTime)
		{
			strCompilationTime = string.Empty;
			return false;
		}

		#endregion
	}
}

namespace CWBaseSDKControl
{
	public class TransparentPictureBox : PictureBox
	{
		public TransparentPictureBox()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
		}
	}
}
