/*
 * Tracks the receive state of one reply and provides byte-level helpers for framing: an XOR
 * checksum, escaping and unescaping of control characters, and a char-to-byte conversion. The
 * constructor stores the job and the XPath navigator, resets the state machine to wait for SOH,
 * and builds a shared number format that uses ',' as the decimal mark. Callers read the outcome
 * through Failed, FinishedSuccessfully, IsError and FilterState, and IsError also turns a timeout
 * into the finished-error state. The response and next-byte timeouts are static, so a value set
 * through either property applies to every instance.
 */
namespace MineLinDTM
{
        #region using statements

        using System;
        using System.Globalization;
        using System.Xml.XPath;

        using DorbeDor;

        #endregion
        
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class CFFProtocolFilter : IProtocolFilter
	{
		#region enumeration declarations

		public enum enumCommand
		{
			CmdReadAsIs						= 0,
			CmdReadAsInteger1				= 1,
			CmdReadAsInteger2				= 2,
			CmdReadAsInteger4				= 3,
			CmdReadAsMeasurement		    = 42,
			CmdWriteAsIs					= 10,
			CmdWriteAsInteger				= 11,
			CmdWriteAsFloat					= 12,
			CmdWriteAsCommand				= 13
		}
		
		public enum enumType
		{
			Int			= 1,
			Char		= 2,
			Verbatim	= 3,
			Meassurment = 4,
			Response	= 5
		}
		
		public enum enumState
		{
			StateWaitForDelimiterSOH		= 0x01,
			StateWaitForDelimiterSTX		= 0x02,
			StateWaitForCommandStatus		= 0x03,
			StateWaitForDelimiterETX		= 0x04,
			StateWaitForChecksum			= 0x05,
			StateFinishedError				= 0x06,
			StateFinishedSuccess			= 0x07,
			StateTimeout					= 0x08
		}
		
		/// <summary>
		/// Backed by byte, so it converts to and from the raw _byCommandStatus byte with a plain
		/// cast, as ResetStateMachine does for OK.
		/// </summary>
		public enum enumCommandStatus : byte
		{
			OK							= 0x00, // OK
			PosMayActivated				= 0x01,	// Position may be activated
			PosCanNotEdit				= 0x02,	// Position is not editable
			PosDoesNotExist				= 0x03,	// Position doesn't exist
			UndefinedOption				= 0x04, // Option in Parameter is not defined
			PosUnused					= 0x05, // Position is unused
			PosNotViaSeriell			= 0x06, // Postion not support serial interface
			ParamHasIllegalChars		= 0x07, // Used parameter has improper chars
			ParamLogicalWrong			= 0x08, // The parameter has an improper value
			DateFormatOrGeneralError	= 0x09, // Date has falsy format or other error
			TimeFormatWrong				= 0x0A, // Time has falsy format
			EnumValueNotInEnum			= 0x0B, // Value is not in Enum list
			DataConversionError			= 0x80,	// Data conversion error in field device
			DataBiggerThan1Byte			= 0x81,	// Data bigger then 1 Byte are not supported
			DataBiggerThan2Byte			= 0x82	// Data bigger then 2 Bytes are not supported
		}
		#endregion
		
		#region definitions and constants
		private const byte  _cbyReceiveStateLength	= 2; 
		
		private const int	_ciTimerResolution		= 1; // /1 msec
		
		/// <summary>
		/// The setter clamps the value into 256.7 to 5000 ms. Min first caps it at the maximum,
		/// then Max raises it to the minimum, so 100 becomes 256.7 and 9000 becomes 5000. The field
		/// is static, so all filters share one value, which starts at 5000.
		/// </summary>
		public  static double ResponseTimeout
		{
			get 
			{
				return _sdbResponseTimeout; 
			}
			set 
			{	
				_sdbResponseTimeout	= Math.Min (value, _cdbMaximumResponseTimeout);
				_sdbResponseTimeout	= Math.Max (_sdbResponseTimeout, _cdbMinimumResponseTimeout);
			}
		}
		
		private const double _cdbMinimumResponseTimeout	= 256.7; // 256.7 msec
		private const double _cdbMaximumResponseTimeout	= 5000.0f; // 5 sec

		private static double _sdbResponseTimeout	= _cdbMaximumResponseTimeout;
		
		/// <summary>
		/// Clamped the same way as ResponseTimeout but into 20 to 5000 ms, so 10 becomes 20. The
		/// shared value is 1000 ms until it is first set.
		/// </summary>
		public	static double NextByteTimeout
		{
			get 
			{
				return _sdbNextByteTimeout; 
			}
			set 
			{	
				_sdbNextByteTimeout	= Math.Min (value, _cdbMaximumNextByteTimeout);
				_sdbNextByteTimeout	= Math.Max (_sdbNextByteTimeout, _cdbMinimumNextByteTimeout);
			}
		}

		private const double _cdbMinimumNextByteTimeout	= 20.0f; // 20 msec
		private const double _cdbMaximumNextByteTimeout	= 5000.0f; // 5 sec
		
		private static double _sdbNextByteTimeout	= 1000.0f;
		
		private const char  _cchDecimalPoint =  ',';

		/// <summary>
		/// Static and rebuilt by each constructor call, so all instances share the format built
		/// most recently.
		/// </summary>
		private static NumberFormatInfo numberInformation = null;
		#endregion

		#region member variables
		/// <summary>
		/// Set to StateWaitForDelimiterSOH by ResetStateMachine and forced to StateFinishedError by
		/// IsError when an error is found.
		/// </summary>
		private	enumState			_eState;
		private	byte				_byCommandStatus;
		
		/// <summary>
		/// Cleared by ResetStateMachine; while it is true, IsError reports an error.
		/// </summary>
		private bool				_bTimeout;
		
		private DorbeDor.ICommonJob job;
		
        private byte _byAddress = 0;

		private System.Xml.XPath.XPathNavigator _Xpn;

		private byte[]		_byArrayData;
		#endregion

		#region properties
        public System.Xml.XPath.XPathNavigator xpn 
        {
            set 
            { 
                _Xpn = value; 
            }
        }

        public byte Address 
        { 
            get 
            { 
                return _byAddress; 
            }
            set
            {
                _byAddress = value;
            }
        }
        
        public byte[] ArrayData 
        { 
            get 
            { 
                return _byArrayData; 
            } 
            set 
            { 
                _byArrayData = value; 
            } 
        }
        
        public int ErrorCode
        {
            get
            {
                return	0;
            }
        }

        public byte CommandStatus 
        { 
            get 
            { 
                return _byCommandStatus; 
            }
        }

		public enumState FilterState
		{ 
			get
			{
				return _eState;
			}
		}
		#endregion
		
		#region constructor
		public CFFProtocolFilter(DorbeDor.ICommonJob job, System.Xml.XPath.XPathNavigator xpn)
		{
			this.job	= job;
            this._Xpn = xpn;	

			// Every new filter therefore starts waiting for SOH, with status OK and no timeout.
			ResetStateMachine();

            // set a special number format information for decimal point marks.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InstalledUICulture;
            
            // The installed culture's NumberFormat is cloned so the separators are set on a
            // writable copy and the culture object itself is left unchanged.
            numberInformation = (NumberFormatInfo)ci.NumberFormat.Clone();
            numberInformation.NumberDecimalSeparator = _cchDecimalPoint.ToString();
            numberInformation.NumberGroupSeparator = ".";
		}
		#endregion

		#region methods
        public void ReleaseComponents()
        {
            job = null;
            _Xpn = null;
        }

		/// <summary>
		/// True for both StateFinishedError and StateTimeout. A filter still in a waiting state
		/// counts as neither failed nor finished successfully.
		/// </summary>
		public bool Failed()
		{
			bool	bRet	= (_eState == enumState.StateFinishedError) || (_eState == enumState.StateTimeout);
			
			return bRet;
		}
		
		public bool FinishedSuccessfully()
		{
			bool	bRet	= (_eState == enumState.StateFinishedSuccess);
			
			return bRet;
		}
		
		public void HandleReceivedData(byte[] byArray)
		{
			return;
		}
		#endregion
		
		#region event registration
		public event FilterEvent OnFrameCompleted
		{
			add
			{
			}
			remove
			{
			}
		}

		public event FilterEvent OnFrameError
		{
			add
			{
			}
			remove
			{
			}
		}
		#endregion
		
		#region public methods
		/// <summary>
		/// The constructor also calls this. Call it again before reusing the filter for another
		/// reply, because no other method here clears the timeout flag or the status.
		/// </summary>
		public void ResetStateMachine()
		{
			_eState				= enumState.StateWaitForDelimiterSOH;
			_byCommandStatus	= (byte)enumCommandStatus.OK;
			_bTimeout			= false;
		}

		/// <summary>
		/// Has a side effect: if the timeout flag is set or the state is already
		/// StateFinishedError, the state is forced to StateFinishedError. Afterwards FilterState no
		/// longer shows StateTimeout, while Failed still returns true. A StateTimeout state with
		/// _bTimeout false returns false here.
		/// </summary>
		public bool IsError()
		{
			bool	bRet	= (_bTimeout == true) || (_eState == enumState.StateFinishedError);
			
			if (bRet == true)
			{
				_eState = enumState.StateFinishedError;
			}
			
			return bRet;
		}
		#endregion
		
		#region helper methods

		/// <summary>
		/// XORs every byte from iStartIndex through iLastIndex, both ends included, so 0x01, 0x02,
		/// 0x03 gives 0x00. An empty range, where start is greater than last, returns 0x00. Indices
		/// outside the array throw.
		/// </summary>
		protected byte Checksum(ref byte[] byArray, int iStartIndex, int iLastIndex)
		{
			byte byChecksum		= 0x00;

			for (int iI = iStartIndex; iI <= iLastIndex; iI++)
			{
				byChecksum ^= byArray[iI];
			}

			return byChecksum;
		}

		/// <summary>
		/// Characters 0x01 to 0x15 and 0xFF become two characters: 0xFF followed by the original
		/// with bit 0x80 set, so 0x02 becomes 0xFF 0x82. 0xFF becomes 0xFF 0xFF, because 0x80 |
		/// 0xFF is 0xFF. Every other character, including 0x00, passes through unchanged.
		/// </summary>
		protected string Escape(char c)
		{
			string strReturn	= "";
			
			if ((c >= (char)0x01 && c <= (char)0x15) || c == (char)0xFF)
			{
				strReturn += ((char)0x00FF).ToString() + ((char)(0x0080 | (ushort)c)).ToString();
			}
			else
			{
				strReturn += c;
			}
			return strReturn;
		}

		/// <summary>
		/// Reverses Escape: each 0xFF and the character after it collapse into one character. That
		/// character stays 0xFF if it was 0xFF; otherwise bit 0x80 is cleared, so 0xFF 0x82 gives
		/// 0x02. Every 0xFF must have a following character, because a 0xFF at the end makes
		/// s[iIndex + 1] throw.
		/// </summary>
		protected string UnEscape(string s)
		{
			char	c;
			string	strReplace;
			
			int		iIndex	= -1;
			do 
			{
				// Searching from iIndex + 1 skips the single character just inserted, so an
				// unescaped 0xFF is not read again as a new escape mark.
				iIndex = s.IndexOf((char)0xFF, iIndex + 1);
				
				if (iIndex >= 0)
				{
					c				= s[iIndex + 1];

					strReplace		= ((char)(c == (char)0xFF ? (c) : (0x007F & (ushort)c))).ToString();
					s				= s.Remove(iIndex, 2);
					s				= s.Insert(iIndex, strReplace);
				}
			} 
			while (iIndex >= 0);
			
			return s;
		}
		
		/// <summary>
		/// Keeps only the low 8 bits of each char, so 0x0141 becomes 0x41. Only strings whose chars
		/// all lie in 0x00 to 0xFF, such as Escape output, convert without loss.
		/// </summary>
		protected byte[] String2ByteArray(string s)
		{
			byte[]	byData			= new byte[s.Length];
		
			for (int iI = 0; iI < s.Length; iI++)
			{
				byData[iI]			= (byte)s[iI];
			}
			return byData;
		}
		#endregion

	}
}
