/*
 * Keeps the list of child devices under this channel, keyed by child system tag, and ties each
 * child to its own license client. The license is attached before a child is kept and detached
 * when the child is removed or the channel is disposed. The topology callbacks (validate, add,
 * remove) and InitializedSystemTag keep the table and the licenses in step. Transaction requests
 * go to the base channel, except that an initiate transaction needs existing connect info for its
 * communication reference. Abort frames first try to drop one initiate reference before falling
 * back to full abort handling.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using CWBaseDefinitions;
using CyleNor;
using DorbeDor;

namespace MineLinDTM
{
	public class CFFDriverChannel : CStdDriverChannel
	{
		#region Attributes
		/// <summary>
		/// Maps a child system tag string to its ChildData. Entries come from ValidateAddChild,
		/// OnAddChild and InitializedSystemTag, and leave on OnRemoveChild or Dispose.
		/// </summary>
		Hashtable _htChildData = new Hashtable();
		#endregion
		#region Properties
		public ArrayList DTMSystemTags
		{
			get
			{
				// Builds a new list on every read, so callers get a snapshot; its order follows
				// Hashtable enumeration, which is unspecified.
				ArrayList DtmTags = new ArrayList();
				foreach(ChildData child in _htChildData.Values)
				{
					DtmTags.Add(child.ChildSystemTag);
				}

				return DtmTags;
			}
		}

		#endregion

		#region constructor
		public CFFDriverChannel(string strChannelName, CWBaseDTM uDTMModule, CFFDriverComm uCommunicationModule, CWBaseBusinessObject uBOModule,string[] astrSupportedProtocols) : base(strChannelName, uDTMModule, uCommunicationModule, uBOModule,astrSupportedProtocols) 
		{   
			SetXMLConverter = new CFFDriverXMLConverter(uCommunicationModule);
		}
		#endregion

		#region Interface functions
		[Obsolete("That function is not supported any longer. Override Dispose function instead.", true)]
		protected override void OnRelease()
		{
		}
		#endregion

		#region Overrrides
		protected override void Dispose(bool Disposing)
		{
			if (!Disposed)
			{
				if(Disposing)
				{
					// Every stored child's license is detached before the table is cleared; the
					// Disposed check keeps this block from running again once disposal is
					// recorded.
					foreach(ChildData child in _htChildData.Values)
					{
						DetachLicence(child.uLicense);
					}
					_htChildData.Clear();
				}
				base.Dispose(Disposing);
			}

		}
		#endregion

		#region ICHannelSubTopology
		protected override bool HandleIFdtChannelSubTopology_ScanRequest(string invokeId)
		{
			bool blnReply = false;

			CStdDriverScanJob job = new CStdDriverScanJob(this, invokeId);
			if (job != null)
			{
				// The reply only says whether the comm module accepted the job; the scan result
				// arrives later through the job status callback.
				blnReply = ((CStdDriverComm)CommModule).AddJob(job);
			}

			return blnReply;
		}

		protected override bool HandleIFdtChannelSubTopology_OnRemoveChild(string childSystemTag)
		{
			// An unknown tag is ignored, but the device combobox is still refreshed and true is
			// returned.
			if (_htChildData.Contains(childSystemTag))
			{
				ChildData child = (ChildData)_htChildData[childSystemTag];
				DetachLicence(child.uLicense);
				_htChildData.Remove(childSystemTag);
			}
			
			((CFFDriverBO)BOModule).SetDeviceCombobox(true);
			return true;
		}

		protected override bool HandleIFdtChannelSubTopology_ValidateAddChild(string childSystemTag)
		{
			bool blnReply = true;

			ChildData child = new ChildData(childSystemTag);

			// The license is tried before the duplicate check, so the result is false when the
			// license status is not valid or the tag is already stored; e.g. an existing tag "A"
			// gets a valid license, then Contains is true and nothing is added.
			blnReply = AttachLicence(child.uLicense);

			if(blnReply)
			{
				if(blnReply = !_htChildData.Contains(childSystemTag))
				{
					_htChildData.Add(childSystemTag, child);
				}
			}
			return blnReply;
		}

		protected override bool HandleIFdtChannelSubTopology_OnAddChild(string childSystemTag)
		{
			bool blnReply = true;
			// A tag already stored (for example by ValidateAddChild) returns true with no second
			// license; a new tag is added before AttachLicence runs, so it stays in the table even
			// when false is returned.
			if(!_htChildData.Contains(childSystemTag))
			{
				ChildData child = new ChildData(childSystemTag);
				_htChildData.Add(childSystemTag, child);
				blnReply = AttachLicence(child.uLicense);
			}

			return blnReply;
		}
		#endregion 

		#region CFFDriverChannel
		protected override void AbortHelper(string strFieldbusFrame)
		{
			string strDstCommRef = XMLConverter.GetCommRefInAbort(strFieldbusFrame);
			if (strDstCommRef != string.Empty)
			{
				// An empty reference does nothing. If removing the single initiate reference
				// reports false, all initiate references for it are removed and base abort
				// handling runs.
				if (((CFFDriverComm)CommModule).RemoveFFInititateCommRef(strDstCommRef) == false)
				{
					((CFFDriverComm)CommModule).RemoveAllFFInitiateCommRef(strDstCommRef);
					base.AbortHelper(strFieldbusFrame);
				}
			}
		}
		#endregion

		#region IFdtCommunication
		protected override bool HandleIFdtCommunication_TransactionRequest(string strInvokeId, string strXMLTransactionRequest)
		{
			bool blnReply = false;

			CStdDriverXMLConverter uXMLConverter = (CStdDriverXMLConverter)XMLConverter;
			if (uXMLConverter != null)
			{
				CStdDriverTransactionJob ffJob = uXMLConverter.BuildJobFromXMLTransactionRequest(this, strInvokeId, strXMLTransactionRequest);
				if(ffJob == null)
				{
					blnReply = false;
				}
				else
				{
					// An initiate job reaches the base only when GetCommInfo finds its connect
					// reference; otherwise the request returns false.
					if (((CFFProtocolGenerator)ffJob.ProtocolGenerator).FFTransactionType == CFFProtocolGenerator.FF_TRANSACTION_TYPE.FF_INITIATE)
					{
						// Check if an Establish Channel has already be triggered
						BaseConnectInfo commInfo = base.GetCommInfo(((CFFProtocolGenerator)ffJob.ProtocolGenerator).ConnectCommunicationReference);
						if (commInfo != null)
						{
							blnReply = base.HandleIFdtCommunication_TransactionRequest(strInvokeId, strXMLTransactionRequest);
						}
					}
					else
					{
						blnReply = base.HandleIFdtCommunication_TransactionRequest(strInvokeId, strXMLTransactionRequest);
					}
				}
			}

			return blnReply;
		}
		#endregion

		#region internal
		internal void OnConfigured()
		{
			// Children and their licenses are loaded before the XML validator is set up.
			InitializedSystemTag();
			((CFFDriverXMLConverter)XMLConverter).InitializeXmlValidater(DTMModule.XMLSchemaPath, DTMModule.DtmDataPath);
		}

		internal void InitializedSystemTag()
		{
			string[] aSystemTags = null;
			ArrayList removeList = new ArrayList();
			DTMModule.Topology.GetChildNodes(DTMModule.SystemTag, ChannelPath, ref aSystemTags);

			foreach(string strSysTag in aSystemTags)
			{
				ChildData child = new ChildData(strSysTag);
				if(AttachLicence(child.uLicense))
				{
					_htChildData.Add(strSysTag, child);
				}
				else
				{
					// Children whose license is refused are collected and deleted from the
					// topology only after every tag has been tried.
					removeList.Add(child);
				}
			}

			foreach(ChildData child in removeList)
			{
				DTMModule.Topology.DeleteChild(child.ChildSystemTag,this.ChannelPath);
			}

		}
		#endregion

		#region private

		private struct ChildData
		{
			private string _strChildSystemTag;
			private License _uLicense;

			internal License uLicense
			{
				get { return _uLicense; }
			}

			internal string ChildSystemTag
			{
				get { return _strChildSystemTag; }
			}

			public ChildData(string strChildSystemTag)
			{
				_strChildSystemTag = strChildSystemTag;
				_uLicense = new License();
			}
		}

		private bool AttachLicence(License uLicense)
		{
			string feature = "ZENBEFEN|10";
			
			bool blnReply = false;
			// Only ID_LIC_VALID counts as success; any other status returns false.
			if(uLicense.AttachClient(feature, "Channels=1&","FF CommDTM (FDT1.2)") == CyleNor.License.enumLicenseStatus.ID_LIC_VALID)
			{
				blnReply = true;
			}

			return blnReply;
		}

		private void DetachLicence(CyleNor.License uLicense)
		{
			uLicense.DetachClient();
		}

		public void OnAbort(string strCommRef)
		{
			// Forwards the abort to the callback that GetCommCallback returns for this
			// communication reference.
			GetCommCallback(strCommRef).OnAbort(strCommRef);
		}
		#endregion
	}
}
