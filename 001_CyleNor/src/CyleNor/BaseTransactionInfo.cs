using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// One fieldbus transaction (request and response) passing through the block queue of the
	/// communication layer.
	/// </summary>
	public class BaseTransactionInfo
	{
		#region Fields
		private string _strInvokeID;
		private CWChannel _Channel;
		private string _strCommRef = "";
		private string _strFieldbusFrameRequest = "";
		private string _strFieldbusFrameResponse = "";
		private BaseContextInfo _ContextInfo;
		private COMMUNICATION_ERROR _CommError = COMMUNICATION_ERROR.NONE;
		private TransactionBlock _TBlock;
		#endregion Fields

		#region Constructor
		/// <summary>
		/// The invokeId is a new GUID string, so every transaction is unique even when its
		/// creator sets none.
		/// </summary>
		public BaseTransactionInfo()
		{
			_strInvokeID = System.Guid.NewGuid().ToString().ToLower();
		}

		public BaseTransactionInfo(string invokeId, string fieldbusFrame)
		{
			_strInvokeID = invokeId;
			_strFieldbusFrameRequest = fieldbusFrame;
		}

		public BaseTransactionInfo(CWChannel channel, string invokeId, string fieldbusFrame)
			: this(invokeId, fieldbusFrame)
		{
			_Channel = channel;
		}
		#endregion Constructor

		#region Properties
		public string InvokeID
		{
			get { return _strInvokeID; }
			set { _strInvokeID = value; }
		}

		/// <summary>
		/// The channel relaying a child DTM's request; null for the DTM's own transactions.
		/// </summary>
		public CWChannel Channel
		{
			get { return _Channel; }
			set { _Channel = value; }
		}

		/// <summary>
		/// "" means the module's communication reference is used.
		/// </summary>
		public string CommRef
		{
			get { return _strCommRef; }
			set { _strCommRef = value; }
		}

		/// <summary>
		/// "" until the converter builds the frame.
		/// </summary>
		public string FieldbusFrameRequest
		{
			get { return _strFieldbusFrameRequest; }
			set { _strFieldbusFrameRequest = value; }
		}

		public string FieldbusFrameResponse
		{
			get { return _strFieldbusFrameResponse; }
			set { _strFieldbusFrameResponse = value; }
		}

		/// <summary>
		/// The child's invokeId and reference used to address a gateway response.
		/// </summary>
		public BaseContextInfo ContextInfo
		{
			get { return _ContextInfo; }
			set { _ContextInfo = value; }
		}

		public COMMUNICATION_ERROR CommError
		{
			get { return _CommError; }
			set { _CommError = value; }
		}

		/// <summary>
		/// The block owning this transaction, set by the block when it is built.
		/// </summary>
		public TransactionBlock TBlock
		{
			get { return _TBlock; }
			internal set { _TBlock = value; }
		}
		#endregion Properties
	}
}
