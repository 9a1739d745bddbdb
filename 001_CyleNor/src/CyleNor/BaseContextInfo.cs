namespace CyleNor
{
	/// <summary>
	/// The context of a request received from a child DTM: its invokeId and communication
	/// reference, kept so that the answer can be addressed to it.
	/// </summary>
	public class BaseContextInfo
	{
		#region Fields
		private string _strOriginInvokeId;
		private string _strCommRef;
		#endregion Fields

		#region Constructor
		public BaseContextInfo(string originInvokeId, string commRef)
		{
			_strOriginInvokeId = originInvokeId;
			_strCommRef = commRef;
		}
		#endregion Constructor

		#region Properties
		/// <summary>
		/// The invokeId of the child's request.
		/// </summary>
		public string OriginInvokeId
		{
			get { return _strOriginInvokeId; }
			set { _strOriginInvokeId = value; }
		}

		/// <summary>
		/// The communication reference the child used.
		/// </summary>
		public string CommRef
		{
			get { return _strCommRef; }
			set { _strCommRef = value; }
		}
		#endregion Properties
	}
}
