/*
 * Implements the CWBaseXMLConverter contract for PROFIBUS DPV1. Outgoing connect, disconnect, read
 * and write requests are built as complete XML documents that begin with the DPV1 schema root, and
 * incoming transaction responses are parsed back into DPV1TransactionInfo. Request building reads
 * the bus address and communication reference from CommModule, so InitializeComponents has to run
 * first. Public static builders assemble each frame from small attribute helpers. Error frames
 * reuse GetCommErrorTag, and the response parser maps the same communicationError strings back to
 * COMMUNICATION_ERROR values.
 */
using System;
using Jigfdt.Fdt100;
using CWBaseDefinitions;
using System.Xml;


namespace CyleNor
{
	/// <summary>
	/// XMLConverter
	/// </summary>
	public class CWDPV1XMLConverter : CWBaseXMLConverter
	{
		/// <summary>
		/// Opening FDT root with the default and fdt namespaces; every frame below starts with the
		/// XML declaration plus this tag and closes with &lt;/FDT&gt;.
		/// </summary>
		private const string	_strXMLProfibusDPV1CommunicationSchema   ="<FDT xmlns=\"x-schema:FDTProfibusDPV1CommunicationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";
		/// <summary>
		/// XPaths for the errorCode attribute and the CommunicationData byteArray of a
		/// ReadResponse, shared by the instance parser and the static getters below.
		/// </summary>
		private const string	_strXMLReadResponseErrorCode	= "//x:FDT/x:ReadResponse/@errorCode";
		private const string	_strXMLReadResponseByteArray	= "//x:FDT/x:ReadResponse/fdt:CommunicationData/@byteArray";

		private const ushort _ushDefaultApi =0;

		#region CONVERTER OVERRIDES
		public CWDPV1XMLConverter()
		{
		}

		public override string ProtocolId()
		{
			return CWBaseDefinitions.BaseFunctions.GetCategoryGUID(CWBaseDefinitions.BUSCATEGORIES.FDT_PROFIBUS_DPV1);
		}

		/// <summary>
		/// The connect frame uses API 0 and the module's bus address; Convert.ToUInt16 throws
		/// OverflowException when that address is outside 0 to 65535.
		/// </summary>
		public override string ConnectRequest()
		{
			return BuildDPV1ConnectRequestFrame(0, System.Convert.ToUInt16(CommModule.BusAddress));
		}
		
		/// <summary>
		/// Only a failed connect gets a document, holding a noConnection error with an empty tag; a
		/// successful connect yields an empty string.
		/// </summary>
		public override string ConvertConnectResponse(bool bResult, BaseConnectInfo CInfo)
		{
			string strConnectResponse = "";

			if (bResult == false)
			{
				strConnectResponse = "<?xml version=\"1.0\"?>\r\n" + 
					_strXMLProfibusDPV1CommunicationSchema + "\r\n";

				strConnectResponse += "<fdt:CommunicationError communicationError=\"noConnection\" tag=\"\"/>";
				strConnectResponse += "</FDT>";
			}
					
			return strConnectResponse;
		}

		/// <summary>
		/// Always returns an empty string, whatever the result.
		/// </summary>
		public override string ConvertDisconnectResponse(bool bResult, BaseConnectInfo CInfo)
		{
			string	strDisconnectResponse="";

			return strDisconnectResponse;
		}

		/// <summary>
		/// The disconnect also uses API 0 and embeds the module's current communication reference.
		/// </summary>
		public override string DisconnectRequest()
		{
			return BuildDPV1DisconnectRequestFrame(0, System.Convert.ToUInt16(CommModule.BusAddress), CommModule.CommunicationReference);
		}

		/// <summary>
		/// Builds the request frame only when FieldbusFrameRequest is empty, so a frame the caller
		/// already set is sent unchanged. The cast throws InvalidCastException for any other
		/// TransactionInfo type; otherwise the method always returns true.
		/// </summary>
		public override bool ConvertTransactionRequest(BaseTransactionInfo TInfo)
		{
			DPV1TransactionInfo	ProfibusTrans;
			ProfibusTrans=(DPV1TransactionInfo)TInfo;

			if(ProfibusTrans.FieldbusFrameRequest.Length==0)
			{
				string sCommRef;

				// An empty per-transaction reference falls back to the module's reference.
				if(ProfibusTrans.CommRef=="")
				{
					sCommRef = CommModule.CommunicationReference;
				}
				else
				{
					sCommRef = ProfibusTrans.CommRef;
				}

				// Null request data means a read; any data, even an empty array, means a write
				// carrying that data as a byteArray string.
				if(ProfibusTrans.DataRequest==null)
				{
					ProfibusTrans.FieldbusFrameRequest=BuildDPV1ReadRequestFrame(ProfibusTrans.Slot,ProfibusTrans.Index,sCommRef);
				}
				else
				{				
					ProfibusTrans.FieldbusFrameRequest=BuildDPV1WriteRequestFrame(ProfibusTrans.Slot,ProfibusTrans.Index,sCommRef, CWBaseDefinitions.BaseFunctions.ConvertByteArrayToString(ProfibusTrans.DataRequest));
				}
			}

			return true;
		}

		public override BaseTransactionInfo ConvertTransactionRequest(CWChannel channel, string invokeId, string strXMLDoc)
		{
			return null;
		}

		public override bool ConvertTransactionResponse(BaseTransactionInfo TInfo)
		{
			return true;
		}
		
		public virtual bool TransactionRequest(CWChannel Channel, string invokeId, long command, byte[] data)
		{
			bool bResult = false;

			return bResult;
		}

		/// <summary>
		/// Replaces the response frame with an error-only document. Example: BUSY gives the XML
		/// declaration, the schema root, &lt;fdt:CommunicationError communicationError="busy"
		/// tag=""/&gt; and &lt;/FDT&gt;, which ConvertIFdtCommunicationEvent_OnTransactionResponse
		/// maps back to BUSY.
		/// </summary>
		public override bool ConvertFailedTransactionResponse(BaseTransactionInfo TInfo, CWBaseDefinitions.COMMUNICATION_ERROR error)
		{
			TInfo.FieldbusFrameResponse = "<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				CWBaseXMLConverter.GetCommErrorTag(error, "", "", "") +
				"</FDT>";
						
			return true;
		}
		#endregion

		#region CONVERT FDT MESSAGES
		/// <summary>
		/// Fills the DPV1 info from its FieldbusFrameResponse: data bytes, errorCode and CommError.
		/// Any exception, including a failed cast or bad XML, is swallowed and yields false, and
		/// fields set before the exception keep their new values.
		/// </summary>
		public override bool ConvertIFdtCommunicationEvent_OnTransactionResponse(BaseTransactionInfo TBaseInfo)
		{
			bool bConvertResponse = false;

			try
			{
				DPV1TransactionInfo DPV1TInfo;

				DPV1TInfo = (DPV1TransactionInfo)TBaseInfo;


				string sByteArray = "";
				
				XmlSeeker xmlHandler = new XmlSeeker(DPV1TInfo.FieldbusFrameResponse);

				// Only a ReadResponse carries data; for any other response the conversion below
				// runs on an empty string.
				XmlNode nodeDataReturn = xmlHandler.SelectSingleNode(_strXMLReadResponseByteArray);

				if (nodeDataReturn != null)
				{
					sByteArray = nodeDataReturn.Value;
				}

				DPV1TInfo.SetDataResponse = CWBaseDefinitions.BaseFunctions.ConvertStringToByteArray(sByteArray);


				#region ERROR CODE
				// The wildcard element step takes errorCode from the first FDT child that has one,
				// so write and connect responses are covered too; ErrorCode is left untouched when
				// none is found.
				XmlNode nodeErrorCode = xmlHandler.SelectSingleNode("//x:FDT/x:*/@errorCode");

				if (nodeErrorCode != null)
				{
					DPV1TInfo.ErrorCode = nodeErrorCode.Value;
				}
				#endregion	

				#region COMMUNICATION ERROR
				// Reset first so a response without an error element reads as NONE instead of
				// keeping a value from an earlier use of the same info.
				DPV1TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.NONE;

				// Controll communication error
				XmlNode nodeCommunicationError = xmlHandler.SelectSingleNode("//x:FDT/fdt:CommunicationError/@communicationError");

				if (nodeCommunicationError != null)
				{
					// Mirrors the strings written by GetCommErrorTag; any unrecognised string,
					// including unknownError, becomes UNKNOWN_ERROR.
					switch (nodeCommunicationError.InnerText)
					{
						case "abort":
							DPV1TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.ABORT;
							break;
						case "busy":
							DPV1TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.BUSY;
							break;
						case "invalidCommunicationReference":
							DPV1TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.INVALID_COMMREF;
							break;
						case "noConnection":
							DPV1TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.NO_CONNECTION;
							break;
						case "noParallelServices":
							DPV1TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.NO_PARALLEL_SERVICE;
							break;
						case "noPendingRequest":
							DPV1TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.NO_PENDING_REQUEST;
							break;
						case "timeout":
							DPV1TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.TIMEOUT;
							break;
						case "dtmSpecific":
							DPV1TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.DTM_SPECIFIC;
							break;
						default:
							DPV1TInfo.CommError = CWBaseDefinitions.COMMUNICATION_ERROR.UNKNOWN_ERROR;
							break;
					}
				}
				#endregion

				bConvertResponse = true;
			}
			catch
			{}

			return bConvertResponse;
		}
		#endregion

		#region XMLConverter
		/// <summary>
		/// Looks for the reference on a ReadRequest first, then on a WriteRequest, and returns an
		/// empty string when neither exists; parse errors are not caught.
		/// </summary>
		public override string GetCommRefInTransaction(string strXMLTransactionDoc)
		{
			string	strCommRef="";

			XmlSeeker xmlHandler = new XmlSeeker(strXMLTransactionDoc);

			XmlNode nodeXMLCommRef = xmlHandler.SelectSingleNode("//x:FDT/x:ReadRequest/@communicationReference");

			if (nodeXMLCommRef != null)
			{
				strCommRef = nodeXMLCommRef.InnerXml;
			}
			else
			{
				nodeXMLCommRef = xmlHandler.SelectSingleNode("//x:FDT/x:WriteRequest/@communicationReference");
				
				if (nodeXMLCommRef != null)
				{
					strCommRef = nodeXMLCommRef.InnerXml;
				}
			}

			return strCommRef;
		}

		/// <summary>
		/// Example: (0, 12) gives the XML declaration, the schema root, &lt;ConnectRequest api="0"
		/// busAddress="12"&gt;&lt;/ConnectRequest&gt; and &lt;/FDT&gt;, with no line breaks between
		/// parts; numbers are written in decimal.
		/// </summary>
		public static string BuildDPV1ConnectRequestFrame(ushort ushApi, ushort ushBusAddress)
		{
			string strFrame =	"<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				"<ConnectRequest" + 
				BuildDPV1ApiAttributeFrame(System.Convert.ToString(ushApi,10)) + 
				BuildDPV1BusAddressAttributeFrame(System.Convert.ToString(ushBusAddress,10)) +
				"></ConnectRequest>" +
				"</FDT>";

			return strFrame;
		}

		/// <summary>
		/// Attribute order is api, busAddress, communicationReference, errorCode. A null reference
		/// or error code drops that attribute, while an empty string keeps it with an empty value.
		/// </summary>
		public static string BuildDPV1ConnectResponseFrame(	ushort ushAddress, 
			ushort ushApi,
			string strCommunicationReference,
			string strErrorCode)
		{
			string strFrame =	"<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				"<ConnectResponse" + 
				BuildDPV1ApiAttributeFrame(System.Convert.ToString(ushApi,10)) + 
				BuildDPV1BusAddressAttributeFrame(System.Convert.ToString(ushAddress,10)) +
				BuildDPV1CommunicationReferenceAttributeFrame(strCommunicationReference) +
				BuildDPV1ErrorCodeAttributeFrame(strErrorCode) +
				"></ConnectResponse>" +
				"</FDT>";

			return strFrame;
		}

		/// <summary>
		/// Carries only the communication reference; with null it becomes an Abort element with no
		/// attributes.
		/// </summary>
		public static string BuildDPV1AbortFrame( string sCommRef)
		{
			string strFrame =	"<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				"<Abort" + 
				BuildDPV1CommunicationReferenceAttributeFrame(sCommRef) +
				"></Abort>" +
				"</FDT>";

			return strFrame;
		}

		public static string BuildDPV1DisconnectResponseFrame(	ushort ushAddress, 
			ushort ushApi,
			string strCommunicationReference,
			string strErrorCode)
		{
			string strFrame =	"<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				"<DisconnectResponse" + 
				BuildDPV1ApiAttributeFrame(System.Convert.ToString(ushApi,10)) + 
				BuildDPV1BusAddressAttributeFrame(System.Convert.ToString(ushAddress,10)) +
				BuildDPV1CommunicationReferenceAttributeFrame(strCommunicationReference) +
				BuildDPV1ErrorCodeAttributeFrame(strErrorCode) +
				"></DisconnectResponse>" +
				"</FDT>";

			return strFrame;
		}

		public static string BuildDPV1DisconnectRequestFrame(ushort ushApi, ushort ushBusAddress, string strCommunicationReference)
		{
			string strFrame =	"<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				"<DisconnectRequest" + 
				BuildDPV1ApiAttributeFrame(System.Convert.ToString(ushApi,10)) + 
				BuildDPV1BusAddressAttributeFrame(System.Convert.ToString(ushBusAddress,10)) + 
				BuildDPV1CommunicationReferenceAttributeFrame(strCommunicationReference) +
				"></DisconnectRequest>" +
				"</FDT>";

			return strFrame;
		}

		/// <summary>
		/// Example: (1, 47, "r") gives &lt;ReadRequest slot="1" index="47"
		/// communicationReference="r"&gt;&lt;/ReadRequest&gt; inside the root, and
		/// GetCommRefInTransaction reads that reference back.
		/// </summary>
		public static string BuildDPV1ReadRequestFrame(ushort ushSlot, ushort ushIndex, string strCommunicationReference)
		{
			string strFrame =	"<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				"<ReadRequest" + 
				BuildDPV1SlotAttributeFrame(System.Convert.ToString(ushSlot,10)) + 
				BuildDPV1IndexAttributeFrame(System.Convert.ToString(ushIndex,10)) +
				BuildDPV1CommunicationReferenceAttributeFrame(strCommunicationReference) +
				"></ReadRequest>" +
				"</FDT>";

			return strFrame;
		}

		/// <summary>
		/// Unlike the request frames, the element is closed with '&gt;' before the
		/// CommunicationData child so the data sits inside it; a null byte array leaves the element
		/// empty.
		/// </summary>
		public static string BuildDPV1ReadResponseFrame(	ushort ushSlot, 
			ushort ushIndex,
			string strCommunicationReference,
			string strErrorCode,
			string strByteArray)
		{
			string strFrame =	"<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				"<ReadResponse" + 
				BuildDPV1SlotAttributeFrame(System.Convert.ToString(ushSlot,10)) + 
				BuildDPV1IndexAttributeFrame(System.Convert.ToString(ushIndex,10)) +
				BuildDPV1CommunicationReferenceAttributeFrame(strCommunicationReference) +
				BuildDPV1ErrorCodeAttributeFrame(strErrorCode) +
				">" + 
				CWBaseXMLConverter.BuildCommunicationDataElementFrame(strByteArray) +
				"</ReadResponse>" +
				"</FDT>";

			return strFrame;
		}

		public static string BuildDPV1WriteRequestFrame(ushort ushSlot, ushort ushIndex, string strCommunicationReference, string strByteArray)
		{
			string strFrame =	"<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				"<WriteRequest" + 
				BuildDPV1SlotAttributeFrame(System.Convert.ToString(ushSlot,10)) + 
				BuildDPV1IndexAttributeFrame(System.Convert.ToString(ushIndex,10)) +
				BuildDPV1CommunicationReferenceAttributeFrame(strCommunicationReference) +
				">" + 
				CWBaseXMLConverter.BuildCommunicationDataElementFrame(strByteArray) +
				"</WriteRequest>" +
				"</FDT>";

			return strFrame;
		}

		public static string BuildDPV1WriteResponseFrame(	ushort ushSlot, 
			ushort ushIndex,
			string strCommunicationReference,
			string strErrorCode)
		{
			string strFrame =	"<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				"<WriteResponse" + 
				BuildDPV1SlotAttributeFrame(System.Convert.ToString(ushSlot,10)) + 
				BuildDPV1IndexAttributeFrame(System.Convert.ToString(ushIndex,10)) +
				BuildDPV1CommunicationReferenceAttributeFrame(strCommunicationReference) +
				BuildDPV1ErrorCodeAttributeFrame(strErrorCode) +
				"></WriteResponse>" +
				"</FDT>";

			return strFrame;
		}

		/// <summary>
		/// Builds an error-only document like ConvertFailedTransactionResponse, but forwards
		/// errorCode and descriptor, each written only when non-empty.
		/// </summary>
		public static string BuildDPV1CommunicationErrorElementFrame(CWBaseDefinitions.COMMUNICATION_ERROR eCommunicationError, string strErrorCode, string strDescriptor)
		{
			string strHARTCommunicationError = 	"<?xml version=\"1.0\"?>" + _strXMLProfibusDPV1CommunicationSchema +
				CWBaseXMLConverter.GetCommErrorTag(eCommunicationError, "", strErrorCode, strDescriptor) +
				"</FDT>";

			return strHARTCommunicationError;
		}

		#region PRIVATE FUNCTIONS
		/// <summary>
		/// Each attribute helper returns the attribute with a leading space, so results concatenate
		/// directly after the element name, or an empty string for null, which omits the attribute.
		/// </summary>
		private static string BuildDPV1SlotAttributeFrame(string strSlot)
		{
			string	strSlotAttribute = "";

			if (strSlot != null)
				strSlotAttribute = " slot=\"" + strSlot + "\"";

			return strSlotAttribute;
		}

		private static string BuildDPV1IndexAttributeFrame(string strIndex)
		{
			string	strIndexAttribute = "";

			if (strIndex != null)
				strIndexAttribute = " index=\"" + strIndex + "\"";

			return strIndexAttribute;
		}

		private static string BuildDPV1ErrorCodeAttributeFrame(string strErrorCode)
		{
			string	strErrorCodeAttribute = "";

			if (strErrorCode != null)
				strErrorCodeAttribute = " errorCode=\"" + strErrorCode + "\"";

			return strErrorCodeAttribute;
		}

		private static string BuildDPV1ApiAttributeFrame(string strApi)
		{
			string	strApiAttribute = "";

			if (strApi != null)
				strApiAttribute= " api=\"" + strApi + "\"";

			return strApiAttribute;
		}

		private static string BuildDPV1BusAddressAttributeFrame(string strBusAddress)
		{
			string	strBusAddressAttribute = "";

			if (strBusAddress != null)
				strBusAddressAttribute= " busAddress=\"" + strBusAddress + "\"";

			return strBusAddressAttribute;
		}

		private static string BuildDPV1CommunicationReferenceAttributeFrame(string strCommunicationReference)
		{
			string	strCommunicationReferenceAttribute = "";

			if (strCommunicationReference!= null)
				strCommunicationReferenceAttribute= " communicationReference=\"" + strCommunicationReference + "\"";

			return strCommunicationReferenceAttribute;
		}
		#endregion

		#region PUBLIC STATIC FUNCTIONS
		/// <summary>
		/// These static getters query the caller's XmlDocument with the caller's namespace manager
		/// instead of XmlSeeker, so that manager has to bind the x and fdt prefixes used in the
		/// XPaths.
		/// </summary>
		public static bool GetReadResponseErrorCode(XmlNamespaceManager nsmgr, XmlDocument xmlDoc, ref string strErrorCodeValue)
		{
			return GetSingleNodeValue(nsmgr, xmlDoc, _strXMLReadResponseErrorCode, ref strErrorCodeValue);
		}

		public static bool GetReadResponseByteArray(XmlNamespaceManager nsmgr, XmlDocument xmlDoc, ref string strByteArrayValue)
		{
			return GetSingleNodeValue(nsmgr, xmlDoc, _strXMLReadResponseByteArray, ref strByteArrayValue);
		}
		
		/// <summary>
		/// Returns true and sets strNodeValue when the node exists; otherwise strNodeValue keeps
		/// its incoming value and false is returned.
		/// </summary>
		private static bool GetSingleNodeValue(XmlNamespaceManager nsmgr, XmlDocument xmlDoc, string strSingleNode, ref string strNodeValue)
		{
			bool	bGetValueResult=false;

			XmlNode nodeReadData = xmlDoc.SelectSingleNode(strSingleNode, nsmgr);

			if (nodeReadData != null)
			{
				strNodeValue = nodeReadData.Value;
				bGetValueResult=true;
			}

			return bGetValueResult;
		}
		#endregion
		#endregion
	}
}
