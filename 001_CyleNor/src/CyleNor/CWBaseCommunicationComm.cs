/*
 * Provides a base communication class whose only working logic is a guarded FDT state machine.
 * FDTStateChangeRequest checks a requested state against DTMModule's current state and commits it
 * through DTMModule.SetState. When the move heads back to COMMUNICATIONSET, it also notifies
 * DTMModule.OnPreparedToReleaseCommunication. The connect, disconnect and transaction-request
 * overrides are sealed and return false, and SetCommunication is sealed with an empty body.
 * TransactionBlockCancel also returns false but stays overridable.
 */
using Jigfdt.Fdt100;
using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// Base class for X/Protocol communications.
	/// </summary>
	public abstract class CWBaseCommunicationComm : CWBaseComm
	{
		public CWBaseCommunicationComm(bool bAsyncMode) : base()
		{
		}

		internal override sealed void SetCommunication(Jigfdt.Fdt100.IFdtCommunication fdtCommunication)
		{
		}

		/// <summary>
		/// Returns true only when the move is in the table below and SetState accepts it.
		/// COMMUNICATIONSET may go to GOINGONLINE, but only if no release is signalled or in
		/// progress. GOINGONLINE may go back to COMMUNICATIONSET, or on to ONLINE_VALIDATING or
		/// ONLINE depending on Configuration.OnlineValidationState. ONLINE_VALIDATING may go to
		/// ONLINE or GOINGOFFLINE, ONLINE only to GOINGOFFLINE, and GOINGOFFLINE to
		/// COMMUNICATIONSET or ONLINE. Any other current state rejects every request.
		/// </summary>
		protected bool FDTStateChangeRequest(CWBaseDefinitions.FDT_STATE eNewRequestedState)
		{
			bool bTransitionAllowed = false;
			bool bCallPreparedToReleaseCommunication = false;

			if(DTMModule.CurrentState==CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
			{
				bTransitionAllowed=((eNewRequestedState==CWBaseDefinitions.FDT_STATE.GOINGONLINE)
					&& (DTMModule.ReleaseCommSignaled==false) && (DTMModule.ReleasingComm==false));
			}
			else if(DTMModule.CurrentState==CWBaseDefinitions.FDT_STATE.GOINGONLINE)
			{
				if(DTMModule.Configuration.OnlineValidationState==true)
				{
					bTransitionAllowed=((eNewRequestedState==CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING)
						|| (eNewRequestedState==CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET));
				}
				else
				{
					bTransitionAllowed=((eNewRequestedState==CWBaseDefinitions.FDT_STATE.ONLINE)
						|| (eNewRequestedState==CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET));
				}

				// Example: from GOINGONLINE a request for COMMUNICATIONSET is always in the table,
				// so the release notification is armed here.
				if (eNewRequestedState==CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
				{
					bCallPreparedToReleaseCommunication = true;
				}
			}
			else if(DTMModule.CurrentState==CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING)
			{
				bTransitionAllowed=((eNewRequestedState==CWBaseDefinitions.FDT_STATE.ONLINE)
						|| (eNewRequestedState==CWBaseDefinitions.FDT_STATE.GOINGOFFLINE));
			}
			else if(DTMModule.CurrentState==CWBaseDefinitions.FDT_STATE.ONLINE)
			{
				bTransitionAllowed=((eNewRequestedState==CWBaseDefinitions.FDT_STATE.GOINGOFFLINE));
			}
			else if(DTMModule.CurrentState==CWBaseDefinitions.FDT_STATE.GOINGOFFLINE)
			{
				bTransitionAllowed=((eNewRequestedState==CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
						|| (eNewRequestedState==CWBaseDefinitions.FDT_STATE.ONLINE));

				if (eNewRequestedState==CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
				{
					bCallPreparedToReleaseCommunication = true;
				}
			}

			// Passing the table check is not final: DTMModule.SetState can still refuse the move,
			// and its answer becomes the return value.
			if (bTransitionAllowed == true)
			{
				bTransitionAllowed = DTMModule.SetState(eNewRequestedState);
			}

			// The notification is sent after SetState and regardless of its result, so it fires
			// even when SetState refused the COMMUNICATIONSET move.
			if (bCallPreparedToReleaseCommunication == true)
			{
				DTMModule.OnPreparedToReleaseCommunication();
			}
			
			return bTransitionAllowed;
		}


		public sealed override bool ConnectRequest(BaseTransactionInfo TransInfo)
		{
			return false;
		}


		public sealed override bool DisconnectRequest(BaseTransactionInfo TransInfo)
		{
			return false;
		}

		public sealed override bool TransactionRequest(BaseTransactionInfo TransInfo)
		{
			return false;
		}

		public sealed override bool TransactionRequest(BaseTransactionInfo TransInfo, CWBaseDefinitions.TRANSACTION_PRIORITY nPriority)
		{
			return false;
		}

		public sealed override bool TransactionRequest(BaseTransactionInfo TransInfo, ITransactionCallback TCallback)
		{
			return false;
		}

		public sealed override bool TransactionRequest(BaseTransactionInfo TransInfo, ITransactionCallback TCallback, CWBaseDefinitions.TRANSACTION_PRIORITY nPriority)
		{
			return false;
		}

		public override bool TransactionBlockCancel(string invokeId)
		{
			return false;
		}

		public sealed override bool TransactionRequest(TransactionQueue TInfos, CWBaseDefinitions.TRANSACTION_TYPE type, string invokeId, string strProgressBar)
		{
			return false;
		}
		
		public sealed override bool TransactionRequest(TransactionQueue TInfos, ITransactionCallback TCallback, CWBaseDefinitions.TRANSACTION_PRIORITY nPriority, CWBaseDefinitions.TRANSACTION_TYPE type, string invokeId, string strProgressBar)
		{
			return false;
		}

		public sealed override bool TransactionRequest(TransactionBlock TBlock)
		{
			return false;
		}
	}
}
