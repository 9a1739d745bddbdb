using Jigfdt.Fdt100;
using ZenbeFen.JobManager;

namespace CyleNor
{
	/// <summary>
	/// Summary description for CWGatewayWithoutOnlineDataDTM.
	/// </summary>
	public abstract class CWGatewayWithoutOnlineDataDTM : CWCommDTM, IFdtCommunicationEvents
	{
		public CWGatewayWithoutOnlineDataDTM() : base()
		{
		}

		#region Base Implementation of IDtmOnlineParameter

		/// <summary>
        /// see base class <see cref="CWCommDTM" />
		/// </summary>        
        protected override bool HandleIDtm_SetCommunication(IFdtCommunication communication)
        {
            bool bResult = false;

            // Only a non-null communication is stored; detaching with null reports failure.
            if (communication != null)
            {
                base.FdtCommunication = communication;
                bResult = true;
            }

            return bResult;
        }
		#endregion

		#region Base Implementation of IFdtCommunicationEvents

		/// <summary>
        /// see base class <see cref="CWBaseCommFDTCommEvents" />
		/// </summary>
		/// <param name="invokeId"></param>
		/// <param name="response"></param>
		public void OnConnectResponse(string invokeId, string response)
		{
			((CWBaseCommFDTCommEvents)CommModule).OnConnectResponse ( invokeId, response );
		}

		/// <summary>
        /// see base class <see cref="CWBaseCommFDTCommEvents" />
		/// </summary>
		/// <param name="invokeId"></param>
		/// <param name="response"></param>
		public void OnTransactionResponse(string invokeId, string response)
		{
			((CWBaseCommFDTCommEvents)CommModule).OnTransactionResponse ( invokeId, response );
		}

		/// <summary>
        /// see base class <see cref="CWBaseCommFDTCommEvents" />
		/// </summary>
		/// <param name="invokeId"></param>
		/// <param name="response"></param>
		public void OnDisconnectResponse(string invokeId, string response)
		{
			((CWBaseCommFDTCommEvents)CommModule).OnDisconnectResponse ( invokeId, response );
		}

		/// <summary>
        /// see base class <see cref="CWBaseCommFDTCommEvents" />
		/// </summary>
		/// <param name="communicationReference"></param>
		public void OnAbort(string communicationReference)
		{
			((CWBaseCommFDTCommEvents)CommModule).OnAbort ( communicationReference );
		}
		#endregion
	}
}
