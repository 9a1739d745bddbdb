#region USINGS
/********************************************************************
 *                              USINGS                              *
 ********************************************************************/
using ZenbeFen.JobManager;
#endregion USINGS

namespace MineLinDTM.clsJob
{
	#region SignalAnalog
	/// <summary>
	/// Asynchronous job with the description DisconnectResponse; it passes 0 and the given executor
	/// to clsAsyncJob.
	/// </summary>
	public class clsJobDisconnectResponse : clsAsyncJob
	{
		/// <summary>
		/// Fixed description passed to the base constructor.
		/// </summary>
		private const string _cstrDescription = "DisconnectResponse";

		/// <summary>
		/// stores delegate internallyinsode the class. 
		/// </summary>
		public clsJobDisconnectResponse(delAsyncJobExecute delExecutor)
			: base( 0, _cstrDescription, delExecutor)
		{
		}
	}
	#endregion
}
