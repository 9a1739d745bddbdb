using Jigfdt.Fdt100;

namespace CyleNor
{
	/// <summary>
	/// One connection of a child DTM to a channel of this DTM. The child's invokeId is the origin
	/// of the context; the communication reference handed to the child is generated here.
	/// </summary>
	public class BaseConnectInfo : BaseContextInfo
	{
		#region Fields
		private IFdtCommunicationEvents _Callback;
		#endregion Fields

		#region Constructor
		/// <summary>
		/// The reference is a new lower-case GUID string; it keys the channel's link table.
		/// </summary>
		public BaseConnectInfo(IFdtCommunicationEvents callBack, string invokeId, string fieldbusFrame)
			: base(invokeId, System.Guid.NewGuid().ToString().ToLower())
		{
			_Callback = callBack;
		}
		#endregion Constructor

		#region Properties
		/// <summary>
		/// The child's event sink for the connect, disconnect and abort answers.
		/// </summary>
		public IFdtCommunicationEvents Callback
		{
			get { return _Callback; }
		}
		#endregion Properties
	}
}
