using System;
using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// The DTM's in-process event hub: state, communication state and language changes.
	/// </summary>
	public class PacDelegates
	{
		#region private data

		private CWBaseDTM _DTMModule;

		#endregion

		#region events

		/// <summary>
		/// Raised on every state change of the DTM.
		/// </summary>
		public event DelegateStateChanged DelegateStateChanged;

		/// <summary>
		/// Raised when the DTM gets or loses its communication, i.e. enters or leaves the states
		/// COMMUNICATIONSET, GOINGONLINE, ONLINE_VALIDATING, ONLINE and GOINGOFFLINE.
		/// </summary>
		public event DelegateCommunicationStateChanged DelegateCommunicationStateChanged;

		/// <summary>
		/// Raised when the frame sets another language.
		/// </summary>
		public event DelegateLanguageChanged DelegateLanguageChanged;

		#endregion

		internal PacDelegates(CWBaseDTM DTMModule)
		{
			_DTMModule = DTMModule;
		}

		/// <summary>
		/// Drops every subscriber.
		/// </summary>
		internal void Release()
		{
			DelegateStateChanged = null;
			DelegateCommunicationStateChanged = null;
			DelegateLanguageChanged = null;
			_DTMModule = null;
		}

		#region triggers

		/// <summary>
		/// Raises DelegateStateChanged, then DelegateCommunicationStateChanged if the change
		/// enters or leaves the communication states.
		/// </summary>
		internal void OnStateChange(FDT_STATE oldState, FDT_STATE newState)
		{
			DelegateStateChanged stateChanged = DelegateStateChanged;
			if (null != stateChanged)
			{
				stateChanged(oldState, newState);
			}

			bool bHasCommunication = HasCommunication(newState);
			if (HasCommunication(oldState) != bHasCommunication)
			{
				if (_DTMModule.Tracer.IsEnabled)
				{
					_DTMModule.Tracer.Trace(TRACE_MODULE.GENERICBASE, TRACE_LEVEL.ALWAYS, 
						"Communication state change: " + bHasCommunication.ToString());
				}
				DelegateCommunicationStateChanged communicationStateChanged = DelegateCommunicationStateChanged;
				if (null != communicationStateChanged)
				{
					communicationStateChanged(bHasCommunication);
				}
			}
		}

		/// <summary>
		/// Raises DelegateLanguageChanged.
		/// </summary>
		internal void OnLanguageIdChange(int iLanguageId)
		{
			DelegateLanguageChanged languageChanged = DelegateLanguageChanged;
			if (null != languageChanged)
			{
				languageChanged(iLanguageId);
			}
		}

		#endregion

		#region private helpers

		private static bool HasCommunication(FDT_STATE state)
		{
			return (FDT_STATE.COMMUNICATIONSET == state || FDT_STATE.GOINGONLINE == state || 
				FDT_STATE.ONLINE_VALIDATING == state || FDT_STATE.ONLINE == state || 
				FDT_STATE.GOINGOFFLINE == state);
		}

		#endregion
	}
}
