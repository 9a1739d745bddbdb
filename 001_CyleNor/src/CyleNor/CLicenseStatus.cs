/*
 * Collects the settings for a license status display (visibility, height, optional external image,
 * text position and content, foreground and background colors, font) and hands them in one call to
 * an ICWGUILicense object through SetLicenseStatus. The GUILicense interface and the properties
 * must be set before SetLicenseStatus is called. Nothing is sent unless a CWBaseDTM module was
 * passed to the constructor and is still held. Dispose and the finalizer drop the references to
 * the module and the GUI interface, after which SetLicenseStatus does nothing.
 */
using System;
using System.Threading;
using System.Drawing;

using Jigfdt.Fdt100;

using CWBASEINTERFACESLib;
using CWBaseDefinitions;

namespace CyleNor
{
	public class CLicenseStatus : IDisposable
	{
		private const int _ciDefaultDynamicHeight = -1;
		private const int _ciCenteredTextXPos = -1;
		private const int _ciLeftTextXPos = 70;
		private const string _strDefaultText = "The text for the license status not defined!";
		private const string _strDefaulFontName = "Tahoma";
		private const int _ciDefaultFontHeight = 14;
		private const string _cstrVendorPatternToReplace = "[VENDOR]";

		#region "Member variablen"
		/// <summary>
		/// Set atomically from 0 to 1 by the first Dispose call, so later Dispose calls skip
		/// Release.
		/// </summary>
		private int _iExecutedDispose = 0;
		private CWBaseDTM _DTMModule = null;
		private ICWGUILicense _GUILicense = null;
		private bool _bShowStatus = false;
		private bool _bUseExternBitmap = false;
		private int _iHeight = _ciDefaultDynamicHeight;
		private string _strImagePath = null;
		private int _iTextXPos = _ciLeftTextXPos;
		private string _strText = _strDefaultText;
		/// <summary>
		/// The defaults are dark red text on a light yellow background; SetLicenseStatus sends each
		/// color as separate R, G and B integers.
		/// </summary>
		private Color _ColorFg = Color.FromArgb(195, 1, 1);
		private Color _ColorBg = Color.FromArgb(255, 237, 118);
		private string _strFontName = _strDefaulFontName;
		private int _iFontHeight = _ciDefaultFontHeight;
		private bool _bBoldFont = false;
		private bool _bItalicFont = false;
		#endregion

		#region "Konstruktoren & Destruktoren"
		/// <summary>
		/// constructor of license status class: 
		/// </summary>
		public CLicenseStatus(CWBaseDTM DTMModule)
		{
			_DTMModule = DTMModule;
		}

		/// <summary>
		/// destructor of license status class
		/// </summary>
		~CLicenseStatus() 
		{ 
			Release(false);
		}

		public void Dispose() 
		{
			// is Dispose method called more than one time ?
			if (System.Threading.Interlocked.CompareExchange(ref _iExecutedDispose, 1, 0) == 0)
			{
				// The finalizer is suppressed only when Release reports success; otherwise the
				// finalizer still runs Release(false) later.
				if (Release(true))
				{
					System.GC.SuppressFinalize(this);
				}
			}
		}

		// release of the object itself
		protected virtual bool Release(bool bCalledFromDisposing) 
		{
			bool bRet;

			try
			{
				_GUILicense = null;
				_DTMModule = null;

				bRet = true;
			}
			catch {bRet = false;}

			return(bRet);
		}
		#endregion

		#region "Eigenschaften Property"
		public ICWGUILicense GUILicense
		{
			set
			{
				_GUILicense = value;
			}
		}

		public bool ShowStatus
		{
			get
			{
				return(_bShowStatus);
			}
			set
			{
				_bShowStatus = value;
			}
		}

		public bool UseExternBitmap
		{
			get
			{
				return(_bUseExternBitmap);
			}
			set
			{
				_bUseExternBitmap = value;
			}
		}

		public int Height
		{
			get
			{
				return(_iHeight);
			}
			set
			{
				_iHeight = value;
			}
		}

		public string ImagePath
		{
			get
			{
				return(_strImagePath);
			}
			set
			{
				_strImagePath = value;
			}
		}

		public int TextXPos
		{
			get
			{
				return(_iTextXPos);
			}
			set
			{
				_iTextXPos = value;
			}
		}

		public string Text
		{
			get
			{
				return(_strText);
			}
			set
			{
				// Assigning null restores the default placeholder text instead of storing null, so
				// the Replace call in SetLicenseStatus always has a string to work on.
				_strText = (value != null) ? value : _strDefaultText;
			}
		}

		public Color ColorFg
		{
			get
			{
				return(_ColorFg);
			}
			set
			{
				_ColorFg = value;
			}
		}

		public Color ColorBg
		{
			get
			{
				return(_ColorBg);
			}
			set
			{
				_ColorBg = value;
			}
		}

		public string FontName
		{
			get
			{
				return(_strFontName);
			}
			set
			{
				_strFontName = value;
			}
		}

		public int FontHeight
		{
			get
			{
				return(_iFontHeight);
			}
			set
			{
				_iFontHeight = value;
			}
		}

		public bool BoldFont
		{
			get
			{
				return(_bBoldFont);
			}
			set
			{
				_bBoldFont = value;
			}
		}

		public bool ItalicFont
		{
			get
			{
				return(_bItalicFont);
			}
			set
			{
				_bItalicFont = value;
			}
		}
		#endregion

		#region "Member - Functions"
		public void SetLicenseStatus()
		{
			if (_DTMModule != null)
			{
				// The result is written back into _strText, so the [VENDOR] marker is substituted
				// only on the first call and later calls find nothing to replace. Example: "Demo
				// for [VENDOR]" with Vendor "V1" becomes "Demo for V1".
				_strText = _strText.Replace(_cstrVendorPatternToReplace, _DTMModule.Parameter.Vendor);
				if (_GUILicense != null)
				{
					try
					{
						_GUILicense.SetLicenseStatus(_bShowStatus, _iHeight, _bUseExternBitmap, _strImagePath, _iTextXPos, _strText, (int)_ColorFg.R, (int)_ColorFg.G, (int)_ColorFg.B,
							(int)_ColorBg.R, (int)_ColorBg.G, (int)_ColorBg.B, _strFontName, _iFontHeight, _bBoldFont, _bItalicFont);
					}
					catch(Exception e)
					{
						// A failing GUI call is only traced, never rethrown, and is traced only
						// when the module still has a tracer.
						if (_DTMModule != null && _DTMModule.Tracer != null)
						{
							_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE,"Exception within handling of SetLicenseStatus", e);
						}
					}
				}
			}
		}
		#endregion
	}
}
