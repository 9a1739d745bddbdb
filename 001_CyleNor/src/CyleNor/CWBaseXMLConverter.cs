/*
 * Defines the abstract contract for turning communication-module requests and FDT responses to and
 * from XML frames, plus shared helpers. InitializeComponents needs to run first: it supplies the
 * CWBaseComm that derived converters read and that the response parsers use for exception tracing.
 * ReleaseComponents drops that module again. The virtual parsers read connect and disconnect
 * response documents through XmlSeeker. The static GetCommErrorTag and
 * BuildCommunicationDataElementFrame build the error and data fragments that derived converters
 * splice into their frames.
 */
using System;
using System.Xml;
using Jigfdt.Fdt100;
using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// Base class for XMLConverter
	/// </summary>
	public abstract class CWBaseXMLConverter
	{
		private CWBaseComm m_CommModule;
		private CWChannel m_Channel;

		public abstract string ProtocolId();

		public abstract string ConnectRequest();
		
		public abstract string DisconnectRequest();

		public abstract string GetCommRefInTransaction(string strXMLTransactionDoc);
		
		public abstract string ConvertConnectResponse(bool bResult, BaseConnectInfo CInfo);
		
		public abstract string ConvertDisconnectResponse(bool bResult, BaseConnectInfo CInfo);

		public abstract bool ConvertTransactionRequest(BaseTransactionInfo TInfo);

		public abstract bool ConvertTransactionResponse(BaseTransactionInfo TInfo);

		/// <summary>
		/// ConvertTransactionRequest function. path 1: Converts V6RendezVous Message into a BaseTransaction Object
		/// </summary>
		/// <param name="strXMLDoc"></param>
		/// <returns></returns>
		public abstract BaseTransactionInfo ConvertTransactionRequest(CWChannel channel, string invokeId, string strXMLDoc);

		public abstract bool ConvertFailedTransactionResponse(BaseTransactionInfo TInfo, CWBaseDefinitions.COMMUNICATION_ERROR error);

		protected CWBaseComm CommModule{
			get{ return m_CommModule;}
		}

		/// <summary>
		/// Returns 'true' when the class supports the 'protocolId'
		/// </summary>
		/// <param name="protocolId"></param>
		/// <returns></returns>
		public virtual bool SupportsProtocolId(string protocolId)
		{
			return false;
		}

		/// <summary>
		/// Parses a connect response and copies its communicationReference attribute into CommRef,
		/// returning true. CommRef keeps its incoming value and false is returned when the
		/// attribute is missing, equals the GUID literal below, or the document fails to parse;
		/// parse exceptions are traced, not rethrown.
		/// </summary>
		public virtual bool ConvertIFdtCommunicationEvent_OnConnectResponse(string response, ref string CommRef)
		{	
			bool	bRet = false;

			try
			{
				XmlSeeker xmlHandler = new XmlSeeker(response);

				XmlNode nodeCommRef = xmlHandler.SelectSingleNode("//x:FDT/x:ConnectResponse/@communicationReference");

				if (nodeCommRef != null)
				 if (nodeCommRef.Value != "00000000-0000-0000-0000-000000000000")
				 {
					 CommRef=nodeCommRef.Value;
					 bRet=true;
				 }
			}
			catch (System.Exception ex)
			{
				m_CommModule.Tracer.Exception(TRACE_MODULE.FDT, ex);
			}

			return bRet;
		}

		/// <summary>
		/// Treats a disconnect as successful unless the response holds an FDTCommunicationError
		/// element; a document that throws while parsing is traced and still reports true.
		/// </summary>
		public virtual bool ConvertIFdtCommunicationEvent_OnDisconnectResponse(string response)
		{
			bool	bRet=true;

			try
			{
				XmlSeeker xmlHandler = new XmlSeeker(response);

				XmlNode nodeDisconnectCommError = xmlHandler.SelectSingleNode("//x:FDT/fdt:FDTCommunicationError");

				if (nodeDisconnectCommError!=null)
				{
					bRet=false;
				}
			}
			catch (System.Exception ex)
			{
				m_CommModule.Tracer.Exception(TRACE_MODULE.FDT, ex);
			}

			return bRet;
		}

		public virtual bool ConvertIFdtCommunicationEvent_OnTransactionResponse(BaseTransactionInfo TInfo)
		{
			return true;
		}

		public CWBaseXMLConverter()
		{
		}

		/// <summary>
		/// Stores the module and channel for this converter; derived classes reach the module only
		/// through CommModule.
		/// </summary>
		public void InitializeComponents(CWBaseComm CommModule, CWChannel Channel)
		{
			m_CommModule= CommModule;
			m_Channel = Channel;
		}


		/// <summary>
		/// Clears only the module reference; the channel stays set until the next
		/// InitializeComponents.
		/// </summary>
		public void ReleaseComponents()
		{
			m_CommModule = null;
		}

		public virtual BaseConnectInfo  ConvertConnectRequest(Jigfdt.Fdt100.IFdtCommunicationEvents callBack, string invokeId, string protocolId, string fieldbusFrame)
		{
			BaseConnectInfo	ConnectInfo = new BaseConnectInfo(callBack, invokeId, fieldbusFrame);

			return ConnectInfo;
		}

		/// <summary>
		/// Returns the communicationReference attribute of a DisconnectRequest, or an empty string
		/// when absent; with no try/catch here, a malformed document throws to the caller.
		/// </summary>
		public virtual string GetCommRefInDisconnect(string strXMLDisconnectDoc)
		{
			string	strCommRef="";

			XmlSeeker xmlHandler = new XmlSeeker(strXMLDisconnectDoc);

			XmlNode nodeXMLCommRef = xmlHandler.SelectSingleNode("//x:FDT/x:DisconnectRequest/@communicationReference");

			if (nodeXMLCommRef != null)
			{
				strCommRef = nodeXMLCommRef.InnerXml;
			}

			return strCommRef;
		}

		/// <summary>
		/// Same lookup as GetCommRefInDisconnect, but on the Abort element.
		/// </summary>
		public virtual string GetCommRefInAbort(string strXMLAbortDoc)
		{
			string	strCommRef="";

			XmlSeeker xmlHandler = new XmlSeeker(strXMLAbortDoc);

			XmlNode nodeXMLCommRef = xmlHandler.SelectSingleNode("//x:FDT/x:Abort/@communicationReference");

			if (nodeXMLCommRef != null)
			{
				strCommRef = nodeXMLCommRef.InnerXml;
			}

			return strCommRef;
		}

		public virtual BaseConnectInfo  ConvertDisconnectRequest(BaseConnectInfo CInfo)
		{
			return null;
		}

		public XmlValidater XmlValidater{
			get{ return _XmlValidater;}
		}
		protected XmlValidater _XmlValidater=null;


		/// <summary>
		/// Builds a self-closing fdt:CommunicationError element, writing any unlisted enum value as
		/// unknownError. Example: (TIMEOUT, "", "5", null) gives &lt;fdt:CommunicationError
		/// communicationError="timeout" tag="" errorCode="5"/&gt;. The tag attribute is always
		/// written, even when empty, while errorCode and descriptor are dropped when null or empty.
		/// </summary>
		public static  string GetCommErrorTag(CWBaseDefinitions.COMMUNICATION_ERROR error, string strTag, string strErrorCode, string strDescriptor)
		{
			string	strError="<fdt:CommunicationError communicationError=\"";
			
			switch (error)
			{
			case CWBaseDefinitions.COMMUNICATION_ERROR.ABORT:strError+="abort";break;
			case CWBaseDefinitions.COMMUNICATION_ERROR.BUSY: strError+="busy";break;
			case CWBaseDefinitions.COMMUNICATION_ERROR.DTM_SPECIFIC: strError+="dtmSpecific";break;
			case CWBaseDefinitions.COMMUNICATION_ERROR.INVALID_COMMREF: strError+="invalidCommunicationReference";break;
			case CWBaseDefinitions.COMMUNICATION_ERROR.NO_CONNECTION: strError+="noConnection";break;
			case CWBaseDefinitions.COMMUNICATION_ERROR.NO_PARALLEL_SERVICE: strError+="noParallelServices";break;
			case CWBaseDefinitions.COMMUNICATION_ERROR.NO_PENDING_REQUEST: strError+="noPendingRequest";break;
			case CWBaseDefinitions.COMMUNICATION_ERROR.TIMEOUT: strError+="timeout";break;
			case CWBaseDefinitions.COMMUNICATION_ERROR.UNKNOWN_ERROR: strError+="unknownError";break;
			default: strError+="unknownError";break;
			}
			strError+="\"";

			strError+=" tag=\"" + strTag + "\"";

			if (strErrorCode!= null && strErrorCode.Length > 0)
				strError+=" errorCode=\"" + strErrorCode + "\"";

			if (strDescriptor != null && strDescriptor.Length > 0)
				strError+=" descriptor=\"" + strDescriptor + "\"";

			strError+="/>";

			
			return strError;
		}

		/// <summary>
		/// Returns the fdt:CommunicationData element carrying strByteArray, or an empty string for
		/// null; an empty but non-null string still yields the element with an empty byteArray.
		/// </summary>
		protected static string BuildCommunicationDataElementFrame(string strByteArray)
		{
			string strCommunicationDataElement = "";

			if (strByteArray != null)
				strCommunicationDataElement = "<fdt:CommunicationData byteArray=\"" + strByteArray + "\"/>";

			return strCommunicationDataElement;
		}
	}
}
