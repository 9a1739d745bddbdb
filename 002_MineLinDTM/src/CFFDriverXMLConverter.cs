/*
 * Translates between the FDT XML documents that child DTMs exchange with this driver and the
 * driver's job objects for FF H1 communication. Connect, disconnect and transaction requests are
 * parsed into CStdDriver*Job instances, mostly through XPath against a DOM. Connect and
 * transaction jobs get a CFFProtocolGenerator that carries the parsed parameters, and transaction
 * jobs also get a CFFProtocolFilter. After a job runs, the matching Build...Response method reads
 * the job's result, error code and data back out and writes an XML string that opens with the
 * shared FDT start tag. The GetCommRefIn... helpers pull communication references out of requests,
 * using the communication module for error events and for mapping FMS references to their
 * connection.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;
using CWBaseDefinitions;
using CyleNor;
using DorbeDor;
using Jigfdt.Fdt100;
using MineLinDTM.LiveList;

namespace MineLinDTM
{
	/// <summary>
	/// Hidden from COM. Each override below supplies the FF-specific XPath or XML text for a hook
	/// of CStdDriverXMLConverter.
	/// </summary>
	[ComVisibleAttribute(false)]
	public class CFFDriverXMLConverter:CStdDriverXMLConverter
	{
		const int _ciMaximumAllowedDataLength = 32;
		
		/// <summary>
		/// These XPath expressions use the prefixes x, fdt, fms and fftypes. In
		/// BuildJobFromXMLTransactionRequest and GetCommRefInTransaction they resolve through the
		/// namespace manager that BaseFunctions.InitializeXMLNSManager prepares from the request's
		/// root element.
		/// </summary>
		const string _sXmlNsShortAddress	= "//x:FDT/x:ConnectRequest/x:ShortAddress/@shortAddress";
		//smidentify req content
		const string _sXmlSmIdentifyRequest	= "//x:FDT/x:SmIdentifyRequest";
		const string _sXmlSmIdentifyCommRef	= "//x:FDT/x:SmIdentifyRequest/@fftypes:communicationReference";
		/// <summary>
		/// linkId, nodeId and selector are parsed with Convert.ToInt32 and passed in that order to
		/// the SM_IDENTIFY generator.
		/// </summary>
		const string _sXmlSmIdentifyLinkId	= "//x:FDT/x:SmIdentifyRequest/fftypes:DataLinkAddress/@linkId";
		const string _sXmlSmIdentifyNodeId	= "//x:FDT/x:SmIdentifyRequest/fftypes:DataLinkAddress/@nodeId";
		const string _sXmlSmIdentifySelector= "//x:FDT/x:SmIdentifyRequest/fftypes:DataLinkAddress/@selector";
		
		//fms initiate req content
		const string _sXmlInitiate		= "//x:FDT/fms:FmsInitiateRequest";
		const string _sXmlInitiateCommRef	= "//x:FDT/fms:FmsInitiateRequest/@fftypes:communicationReference";
		/// <summary>
		/// The PD tag and VFD tag are optional. A missing one reaches the initiate generator as an
		/// empty string.
		/// </summary>
		const string _sXmlInitiatePDTag		= "//x:FDT/fms:FmsInitiateRequest/@fdt:tag";
		/// <summary>
		/// The VFD tag sits on a child element, while the PD tag is an attribute of the request
		/// element itself.
		/// </summary>
		const string _sXmlInitiateVFDTag	= "//x:FDT/fms:FmsInitiateRequest/fftypes:VfdTag/@vfdTag";

		//fms abort req content .  no extra param
		const string _sXmlAbort			= "//x:FDT/fms:FmsAbortRequest";
		/// <summary>
		/// The abort request carries nothing beyond this reference.
		/// </summary>
		const string _sXmlAbortCommRef		= "//x:FDT/fms:FmsAbortRequest/@fftypes:communicationReference";

		//fms getod req content
		const string _sXmlGetOD			= "//x:FDT/fms:FmsGetOdRequest";
		const string _sXmlGetODCommRef		= "//x:FDT/fms:FmsGetOdRequest/@fftypes:communicationReference";
		/// <summary>
		/// The allAttributes and startFlag texts are handed to the generator as raw strings.
		/// Neither is parsed here.
		/// </summary>
		const string _sXmlGetODAllAttributes	= "//x:FDT/fms:FmsGetOdRequest/@allAttributes";
		const string _sXmlGetODStartFlag	= "//x:FDT/fms:FmsGetOdRequest/@startFlag";
		/// <summary>
		/// The object index defaults to 0 when this node is absent.
		/// </summary>
		const string _sXmlGetODIndex		= "//x:FDT/fms:FmsGetOdRequest/fms:AccessSpecificationOd/fftypes:Index/@fdt:index";

		//fms read req content
		const string _sXmlRead				= "//x:FDT/fms:FmsReadRequest";
		const string _sXmlReadCommRef		= "//x:FDT/fms:FmsReadRequest/@fftypes:communicationReference";
		const string _sXmlReadIndex			= "//x:FDT/fms:FmsReadRequest/fms:AccessSpecificationVar/fftypes:Index/@fdt:index";
		/// <summary>
		/// The subindex is optional, and whether it is present decides which generator overload is
		/// used.
		/// </summary>
		const string _sXmlReadSubIndex		= "//x:FDT/fms:FmsReadRequest/fftypes:SubIndex/@subIndex";


		//fms write req content
		const string _sXmlWrite				= "//x:FDT/fms:FmsWriteRequest";
		const string _sXmlWriteCommRef		= "//x:FDT/fms:FmsWriteRequest/@fftypes:communicationReference";
		const string _sXmlWriteIndex		= "//x:FDT/fms:FmsWriteRequest/fms:AccessSpecificationVar/fftypes:Index/@fdt:index";
		const string _sXmlWriteSubIndex		= "//x:FDT/fms:FmsWriteRequest/fftypes:SubIndex/@subIndex";
		/// <summary>
		/// The payload text is converted to bytes by BaseFunctions.ConvertStringToByteArray. If it
		/// is absent, the job's data stays null.
		/// </summary>
		const string _sXmlWriteData			= "//x:FDT/fms:FmsWriteRequest/fdt:CommunicationData/@byteArray";

		//general extra prams : data
		const string _sXmlNsByteArray		= "//x:FDT/x:DataExchangeRequest/fdt:CommunicationData/@byteArray";
		const string _sXmlNsCommRef			= "//x:FDT/x:DataExchangeRequest/@communicationReference";
		
		/// <summary>
		/// Opening FDT element with its namespace declarations. Every FDT response built here is
		/// this text, one fragment and a literal "&lt;/FDT&gt;", so the fdt, fms and fftypes
		/// prefixes used in the fragments are bound by this tag.
		/// </summary>
		const string _cstrFFFDTStartTag		= 
			"<FDT "+	
			" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" " +			
			" xmlns=\"x-schema:FdtFFH1CommunicationSchema.xml\"" +
			"   xmlns:fms=\"x-schema:FdtFFFmsSchema.xml\"" +
			"   xmlns:fftypes=\"x-schema:FdtFFDataTypesSchema.xml\">" +
			" ";
		/// <summary>
		/// Opening element for scan results. It binds the ffdevice prefix used for each found
		/// device and is closed by a literal "&lt;/TopologyScan&gt;".
		/// </summary>
		const string _cstrFFScanStartTag		= 
			"<TopologyScan "+	
			" xmlns=\"x-schema:DTMTopologyScanSchema.xml\" " +			
			" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" " +
			" xmlns:fftypes=\"x-schema:FdtFFDataTypesSchema.xml\" " +
			" xmlns:ffdevice=\"x-schema:DtmFFSchema.xml\">" +
			" ";
		#region 2005-10-25_XmlValidateSetHandleEvent
		//two identity types for schemafiles
		const string CSCHEMA_DATATYPES = "FdtFFDataTypesSchema.xml";
		/// <summary>
		/// Each schema file name is paired in InitializeXmlValidater with the x-schema namespace
		/// URI of the same name.
		/// </summary>
		const string CSCHEMA_COMMUNICATION = "FdtFFH1CommunicationSchema.xml";
		//add this type fro ffavariable
		const string CSCHEMA_FMSSCHEMA = "FdtFFFmsSchema.xml";
		/// <summary>
		/// This schema is not declared by either start tag above, but the validator still registers
		/// it.
		/// </summary>
		const string CSCHEMA_DTMPARAMETER = "DTMParameterSchema.xml";
		#endregion

		/// <summary>
		/// Resource keys passed to CFFDriverMain.fromResource to get the message prefix when
		/// querying an abort or disconnect document throws.
		/// </summary>
		private const string		_cstrLabelAbortFromChildError = "AbortFromChildError";
        private const string _cstrLabelDisconnectFromChildError = "DisconnectFromChildError";
		/// <summary>
		/// Communication reference of the most recent connect response. It is set whether that
		/// connect succeeded or failed.
		/// </summary>
		private string				_connectionID;

		/// <summary>
		/// Supplied by the constructor. It is used to reach the DTM module for error events and the
		/// FF controller for mapping references.
		/// </summary>
		CFFDriverComm				_CommunicationModule;
        /// <summary>
        /// The module is dereferenced on the exception paths of GetCommRefInAbort and
        /// GetCommRefInDisconnect, and by GetCommRefInTransaction for GetOD, Read, Write and Abort
        /// requests.
        /// </summary>
        public CFFDriverXMLConverter(CFFDriverComm uCommunicationModule)
		{
			_CommunicationModule = uCommunicationModule;
		}

		/// <summary>
		/// Returns a fixed identifier string for the protocol served by this converter.
		/// </summary>
		public override string ProtocolId()
		{
			return "036D1691-387B-11D4-86E1-00E0987270B9";
		}
        /// <summary>
        /// Reads the communicationReference attribute of DisconnectRequest through XmlSeeker and
        /// returns the attribute's InnerXml. Only the query is inside the try; constructing the
        /// XmlSeeker is outside it, so a failure there reaches the caller. When the query throws,
        /// the error is reported and the method continues. A missing attribute or a caught
        /// exception both return an empty string.
        /// </summary>
        public override string GetCommRefInDisconnect(string strXMLDisconnectDoc)
        {
            string commref = string.Empty;
            XmlSeeker oSeeker = new XmlSeeker(strXMLDisconnectDoc);
            System.Xml.XmlNode oCommRef = null;
            try
            {
                oCommRef = oSeeker.SelectSingleNode("//x:FDT/x:DisconnectRequest/@fftypes:communicationReference");
            }
            catch (Exception)
            {
                // The message is raised only when the DTM module is a CFFDriverMain, because
                // fromResource is called on that type. For other module types nothing is reported.
                // The full request text is appended after the resource text.
                if (_CommunicationModule.DTMModule is CFFDriverMain)
                {
                    CFFDriverMain psfx = (CFFDriverMain)_CommunicationModule.DTMModule;
                    string epre = psfx.fromResource(_cstrLabelDisconnectFromChildError);
                    _CommunicationModule.DTMModule.Events.OnErrorMessage(epre + "\n" + strXMLDisconnectDoc);
                }
            }
            if (oCommRef != null)
                commref = oCommRef.InnerXml;
            return commref;
        }
        /// <summary>
        /// The connect XML is not inspected here; it is stored as it is in the job. The attached
        /// generator has to be a CFFProtocolGenerator, because BuildXMLConnectResponseFromJob casts
        /// it back to read DeviceTag when the connect fails.
        /// </summary>
        public override CStdDriverConnectJob BuildJobFromXMLConnectRequest(Jigfdt.Fdt100.IFdtCommunicationEvents callback, CWChannel Channel, string strCommRef, string strProtocolId, string strXMLConnectRequest)
		{

			CStdDriverConnectJob oJob = null;

			// Create job Info
			oJob = new CStdDriverConnectJob(Channel, callback, strCommRef, strProtocolId, strXMLConnectRequest);
			oJob.ProtocolGenerator = new CFFProtocolGenerator();
			return oJob;
		}

        /// <summary>
        /// The job's CommRef comes from GetCommRefInDisconnect and is empty when the attribute is
        /// missing or the query fails. No protocol generator is attached.
        /// </summary>
        public override CStdDriverDisconnectJob BuildJobFromXMLDisconnectRequest(Jigfdt.Fdt100.IFdtCommunicationEvents callback, CWChannel Channel, string strInvokeId, string strXMLDisconnectRequest)
		{
			CStdDriverDisconnectJob oJob = null;

			// Create job Info
            oJob = new CStdDriverDisconnectJob(Channel, callback, strInvokeId, strXMLDisconnectRequest);
			oJob.CommRef = GetCommRefInDisconnect(strXMLDisconnectRequest);
            
			return oJob;
		}

		/// <summary>
		/// Loads the request into a DOM (malformed XML throws from LoadXml to the caller) and
		/// tries, in order, Initiate, Abort, GetOD, Read, Write and then SmIdentify. The first
		/// request element found decides the service. Each branch builds a job whose
		/// BaseContextInfo pairs the invoke id with the request's reference, plus a
		/// CFFProtocolFilter and a CFFProtocolGenerator whose constructor overload selects the
		/// service. The result is null when nothing matches or when a required attribute is
		/// missing, e.g. a Read without communicationReference or without an index.
		/// </summary>
		public override CStdDriverTransactionJob BuildJobFromXMLTransactionRequest(CWChannel Channel, string strInvokeId, string strXMLTransactionRequest)
		{
			// Generate XPATH Document
			CStdDriverTransactionJob oJob = null;
			XmlDocument oCommDomDoc = new XmlDocument();
			XmlNode oCommandNode = null;

			oCommDomDoc.LoadXml(strXMLTransactionRequest);
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(oCommDomDoc.NameTable);
			BaseFunctions.InitializeXMLNSManager(ref nsmgr,(XmlNode)oCommDomDoc.DocumentElement);

			string pdTag, vfdTag, szcommRef;
			// The FMS branches are tried only when the raw text contains "fms" somewhere after its
			// first character (IndexOf > 0). The test is on the string, not on a namespace.
			// Otherwise only SmIdentify is tried, in the else-if below.
			if (strXMLTransactionRequest.IndexOf("fms") > 0)
			{
				// FF FMS services
				oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlInitiate, nsmgr);
				if (oCommandNode!=null) 
				{                    
					// FMSInitiate (FF)
					oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlInitiateCommRef, nsmgr);
					if (oCommandNode != null)
					{
						szcommRef = oCommandNode.Value;
						pdTag = "";
						vfdTag = ""; 
						BaseContextInfo oContextInfo = new BaseContextInfo(strInvokeId, szcommRef);
						// Services that send no payload pass null as the job's data.
						oJob = new CStdDriverTransactionJob(Channel,null, oContextInfo);
						oJob.ProtocolFilter = new CFFProtocolFilter(oJob, null);
						oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlInitiatePDTag, nsmgr);
						if (oCommandNode != null) pdTag = oCommandNode.Value;
						oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlInitiateVFDTag, nsmgr);
					    if (oCommandNode != null) vfdTag = oCommandNode.Value;
                            // The generator gets a new GUID string, the two tags, zeros for its
                            // three numeric arguments and the reference. A tag the request omitted
                            // arrives as an empty string.
                            oJob.ProtocolGenerator = new CFFProtocolGenerator(Guid.NewGuid().ToString(), pdTag, 0, 0, 0, vfdTag, szcommRef);

					} // if (oCommandNode!=null)
				}
				else if ( (oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlAbort, nsmgr)) != null )
				{
					// FMS Abort
					oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlAbortCommRef, nsmgr);
					if (oCommandNode != null)
					{
						szcommRef = oCommandNode.Value;
						BaseContextInfo oContextInfo = new BaseContextInfo(strInvokeId, szcommRef);
						oJob = new CStdDriverTransactionJob(Channel, null, oContextInfo);
						oJob.ProtocolFilter = new CFFProtocolFilter(oJob, null);
						// Abort uses the one-argument generator, which carries only the reference.
						oJob.ProtocolGenerator = new CFFProtocolGenerator(szcommRef);
					} // if (oCommandNode!=null)
				}
				else if ( (oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlGetOD, nsmgr)) != null )
				{
					// FMS GetOD
					oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlGetODCommRef, nsmgr);
					if (oCommandNode != null)
					{
						szcommRef = oCommandNode.Value;
						string sRegister ="";
						string sType ="";
						int iIndex = 0;
						BaseContextInfo oContextInfo = new BaseContextInfo(strInvokeId, szcommRef);
						oJob = new CStdDriverTransactionJob(Channel, null, oContextInfo);
						oJob.ProtocolFilter = new CFFProtocolFilter(oJob, null);
						oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlGetODAllAttributes, nsmgr);
						if (oCommandNode != null)
						{
							sType = oCommandNode.Value;
						} 
						oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlGetODStartFlag, nsmgr);
						if (oCommandNode != null) 
						{
							sRegister = oCommandNode.Value;
						}
						oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlGetODIndex, nsmgr);
						if (oCommandNode != null) 
						{
							// Convert.ToInt32 throws FormatException for non-numeric text and
							// OverflowException outside the Int32 range. Neither exception is
							// caught in this method.
							iIndex = Convert.ToInt32(oCommandNode.Value);
						}

						// Note the argument order: the text from allAttributes (sType) comes
						// before the text from startFlag (sRegister), followed by the index.
						oJob.ProtocolGenerator = new CFFProtocolGenerator(szcommRef, CFFProtocolGenerator.FF_TRANSACTION_TYPE.FMS_GETOD, sType, sRegister, iIndex);
					}
				}
				else if ( (oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlRead, nsmgr)) != null )
				{
					// FMS Read
					oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlReadCommRef, nsmgr);
					if (oCommandNode != null)
					{
						szcommRef = oCommandNode.Value;
						int iIndex = 0;
						int iSubIndex = 0;
						oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlReadIndex, nsmgr);
						// Without an index no job is created, so such a Read request makes the
						// method return null.
						if (oCommandNode != null)
						{
							iIndex = Convert.ToInt32(oCommandNode.InnerText);
							oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlReadSubIndex, nsmgr);
							// With a subindex the four-argument generator is used; without one,
							// the three-argument generator. Example: index 1000 and subIndex 2
							// give CFFProtocolGenerator(ref, 1000, 2, null), while index 1000
							// alone gives CFFProtocolGenerator(ref, 1000, null).
							if (oCommandNode != null )
							{
								iSubIndex = Convert.ToInt32(oCommandNode.InnerText);
								BaseContextInfo oContextInfo = new BaseContextInfo(strInvokeId, szcommRef);
								oJob = new CStdDriverTransactionJob(Channel, null, oContextInfo);
								oJob.ProtocolFilter = new CFFProtocolFilter(oJob, null);
								oJob.ProtocolGenerator = new CFFProtocolGenerator(szcommRef, iIndex, iSubIndex, null);
							}
							else
							{
								BaseContextInfo oContextInfo = new BaseContextInfo(strInvokeId, szcommRef);
								oJob = new CStdDriverTransactionJob(Channel, null, oContextInfo);
								oJob.ProtocolFilter = new CFFProtocolFilter(oJob, null);
								oJob.ProtocolGenerator = new CFFProtocolGenerator(szcommRef, iIndex, null);
							}
						}
					}
				}
				else if ( (oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlWrite, nsmgr)) != null )
				{
					// FMS Write
					oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlWriteCommRef, nsmgr);
					if (oCommandNode != null)
					{
						szcommRef = oCommandNode.Value;
						int iIndex = 0;
						int iSubIndex = 0;
						// Stays null when the request has no CommunicationData, and the null is
						// then passed on to both the job and the generator.
						byte[] data = null;
						oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlWriteIndex, nsmgr);
						// As with Read, a Write without an index produces no job.
						if (oCommandNode != null)
						{
							iIndex = Convert.ToInt32(oCommandNode.InnerText);
							oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlWriteData, nsmgr);
							if (oCommandNode != null)
							{
								string szString = oCommandNode.Value;
								data = BaseFunctions.ConvertStringToByteArray(szString);
							}
							oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlWriteSubIndex, nsmgr);
							// Same subindex split as Read, but the converted payload goes both
							// into the job and into the generator.
							if (oCommandNode != null )
							{
								iSubIndex = Convert.ToInt32(oCommandNode.InnerText);
								BaseContextInfo oContextInfo = new BaseContextInfo(strInvokeId, szcommRef);
								oJob = new CStdDriverTransactionJob(Channel, data, oContextInfo);
								oJob.ProtocolFilter = new CFFProtocolFilter(oJob, null);
								oJob.ProtocolGenerator = new CFFProtocolGenerator(szcommRef, iIndex, iSubIndex, data);
							}
							else
							{
								BaseContextInfo oContextInfo = new BaseContextInfo(strInvokeId, szcommRef);
								oJob = new CStdDriverTransactionJob(Channel, data, oContextInfo);
								oJob.ProtocolFilter = new CFFProtocolFilter(oJob, null);
								oJob.ProtocolGenerator = new CFFProtocolGenerator(szcommRef, iIndex, data);
							}
						}
					}
				}
				else if ( (oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyRequest, nsmgr)) != null )
				{
					// SMIdentify (FF)
					oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyCommRef, nsmgr);
					// All four SmIdentify attributes are expected to be present. If one is
					// missing, oCommandNode is null and the next member access throws.
					string szComRef = oCommandNode.Value;
					oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyLinkId, nsmgr);
					int linkId = Convert.ToInt32(oCommandNode.InnerText);
					oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyNodeId, nsmgr);
					int nodeId = Convert.ToInt32(oCommandNode.InnerText);
					oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifySelector, nsmgr);
					int selector = Convert.ToInt32(oCommandNode.InnerText);
					BaseContextInfo oContextInfo = new BaseContextInfo(strInvokeId, szComRef);
					oJob = new CStdDriverTransactionJob(Channel, null, oContextInfo);
					oJob.ProtocolFilter = new CFFProtocolFilter(oJob, null);
                    // The reference goes only into the context info. The generator gets a fixed PD
                    // tag string and the link, node and selector values from DataLinkAddress.
                    oJob.ProtocolGenerator = new CFFProtocolGenerator(CFFProtocolGenerator.FF_TRANSACTION_TYPE.SM_IDENTIFY, "dummyPDTag", linkId, nodeId, selector);
				}
			}
			else if ( (oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyRequest, nsmgr)) != null )
			{
				// SMIdentify (FF)
				oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyCommRef, nsmgr);
				// Same parsing as the SmIdentify branch in the FMS block, reached when the text
				// has no "fms" after its first character.
				string szComRef = oCommandNode.Value;
				oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyLinkId, nsmgr);
				int linkId = Convert.ToInt32(oCommandNode.InnerText);
				oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyNodeId, nsmgr);
				int nodeId = Convert.ToInt32(oCommandNode.InnerText);
				oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifySelector, nsmgr);
				int selector = Convert.ToInt32(oCommandNode.InnerText);
				BaseContextInfo oContextInfo = new BaseContextInfo(strInvokeId, szComRef);
				oJob = new CStdDriverTransactionJob(Channel, null, oContextInfo);
				oJob.ProtocolFilter = new CFFProtocolFilter(oJob, null);
                oJob.ProtocolGenerator = new CFFProtocolGenerator(CFFProtocolGenerator.FF_TRANSACTION_TYPE.SM_IDENTIFY, "dummyPDTag", linkId, nodeId, selector);
			}

			// Null when no branch produced a job.
			return oJob;
		}

		/// <summary>
		/// On success the response is a ConnectResponse that echoes the job's CommRef. On failure
		/// it is a noConnection CommunicationError that carries the device tag read from the job's
		/// generator, and that cast needs the generator built in BuildJobFromXMLConnectRequest.
		/// </summary>
		public override string BuildXMLConnectResponseFromJob(bool bResult, CStdDriverConnectJob Job)
		{
			string XMLResponse = "";
			if (bResult == true)
			{
				XMLResponse  = _cstrFFFDTStartTag + 
					"<ConnectResponse fftypes:communicationReference=\"" + Job.CommRef  +"\" />" + 
					"</FDT>";
			}
			else
			{
				string tag = ((CFFProtocolGenerator)Job.ProtocolGenerator).DeviceTag;
				XMLResponse = _cstrFFFDTStartTag + "<fdt:CommunicationError communicationError=\"noConnection\"" +
				" tag=\"" + tag + "\"/>" + "</FDT>";
			}
			// Recorded after either outcome, so it always holds the reference of the latest
			// connect answered.
			_connectionID = Job.CommRef;

			return XMLResponse;
		}
		
		/// <summary>
		/// On success the job's CommRef, taken from the request, is echoed back. On failure the
		/// error carries no reference.
		/// </summary>
		public override string BuildXMLDisconnectResponseFromJob(bool bResult, CStdDriverDisconnectJob Job)
		{
			string XMLResponse = "";
			if (bResult == true)
			{
				XMLResponse  = _cstrFFFDTStartTag + 
					"<DisconnectResponse " + "fftypes:communicationReference=\"" + Job.CommRef + "\" /></FDT>";
			}
			else
			{
				XMLResponse  = _cstrFFFDTStartTag + "<fdt:CommunicationError communicationError=\"noConnection\"/></FDT>";
			}
			return XMLResponse;
		}

		/// <summary>
		/// Only a scan job in FinishedSuccess produces XML; any other state yields an empty string.
		/// Each ScanDeviceInfo becomes one FoundationFieldbusH1Device element holding one
		/// VfdIdentification per VFD and one DataLinkAddress. Example: two devices with one VFD
		/// each give two device elements, each holding one VfdIdentification and one
		/// DataLinkAddress.
		/// </summary>
		public override string BuildXMLScanResponseFromJob(CStdDriverScanJob Job)
		{
			StringBuilder XMLResponse = new StringBuilder("");
			if (Job.JobState == DorbeDor.enumJobState.FinishedSuccess)
			{
                // Casting null gives null, which the check below handles. A non-null ResponseData
                // that is not an ArrayList throws InvalidCastException.
                ArrayList scanDevInfos = (ArrayList)(Job.ResponseData);

                if (scanDevInfos != null)
                {
                    XMLResponse.Append(_cstrFFScanStartTag);
                    // With zero entries, only the opening and closing TopologyScan tags are
                    // written.
                    if (scanDevInfos.Count > 0)
                    {
                        // Indicate device has been detected
                        foreach (LiveList.ScanDeviceInfo scanDeviceInfo in scanDevInfos)
                        {
                            XMLResponse.Append("<ffdevice:FoundationFieldbusH1Device ");

                            XMLResponse.Append("fftypes:deviceType=\"" + scanDeviceInfo.deviceType + "\" ");                            
                            // Only tag and devID go through BaseFunctions.XmlEscapeString.
                            // deviceType and every VFD and address field are written as they are.
                            XMLResponse.Append("fdt:tag=\"" + BaseFunctions.XmlEscapeString(scanDeviceInfo.tag) + "\" ");                            
                            XMLResponse.Append("fftypes:devID=\"" + BaseFunctions.XmlEscapeString(scanDeviceInfo.devID) + "\">");
                            foreach (LiveList.vfdIdentification vfdIdentification in scanDeviceInfo.vfdIdentifications)
                            {
                                XMLResponse.Append("  <fftypes:VfdIdentification ");
                                XMLResponse.Append("    deviceRevision=\"" + vfdIdentification.deviceRevision + "\" ");
                                XMLResponse.Append("    ddRevision=\"" + vfdIdentification.ddRevision + "\" ");
                                XMLResponse.Append("    devType=\"" + vfdIdentification.devType + "\" ");
                                XMLResponse.Append("    fdt:manufacturerId=\"" + vfdIdentification.manufacturerId + "\" ");
                                XMLResponse.Append("    vfdTag=\"" + vfdIdentification.vfdTag + "\" />");
                            }
                            XMLResponse.Append(" <fftypes:DataLinkAddress ");
                            XMLResponse.Append("          linkId=\"" + scanDeviceInfo.dataLinkAddress.linkId + "\" ");
                            XMLResponse.Append("          nodeId=\"" + scanDeviceInfo.dataLinkAddress.nodeId + "\" ");
                            XMLResponse.Append("          selector=\"" + scanDeviceInfo.dataLinkAddress.selector + "\" />");
                            XMLResponse.Append("</ffdevice:FoundationFieldbusH1Device>");

                        }
                    }
                    XMLResponse.Append("</TopologyScan>");
                }
                else
                {
                    XMLResponse.Append(_cstrFFScanStartTag);
                    XMLResponse.Append("</TopologyScan>");
                }
			}
			return XMLResponse.ToString();
		}

		public override string BuildXMLTransactionRequestFromJob(string strCommRef, CStdDriverTransactionJob Job)
		{
			// Should not happen, Driver do not create request
			return "";
		}

		/// <summary>
		/// Switches on the generator's transaction type. If the generator is not a
		/// CFFProtocolGenerator, or the type has no case, the result stays null. An ErrorCode of 0
		/// means success. For GetOD, Read and Write, other codes become an FmsServiceError through
		/// GenerateErrorInfoXml, and Initiate gets an FmsInitiateError built the same way.
		/// SM_IDENTIFY reports noConnection instead. FMS_ABORT does not look at the error code.
		/// </summary>
		public override string BuildXMLTransactionResponseFromJob(string strCommRef, CStdDriverTransactionJob Job)
		{
			string XMLResponse = null;
			if (Job.ProtocolGenerator is CFFProtocolGenerator)
			{
				CFFProtocolGenerator oProtocolGenerator = (CFFProtocolGenerator)Job.ProtocolGenerator;
				switch (oProtocolGenerator.FFTransactionType)
				{
				
					case CFFProtocolGenerator.FF_TRANSACTION_TYPE.FMS_GETOD:
						{
							// The controller reads the one description of the requested index.
							if (Job.ErrorCode == 0)
							{
								// Reports exactly one object description with moreFollows 0. The
								// job's raw response bytes become the byteArray text through
								// ConvertByteArrayToString.
								XMLResponse = _cstrFFFDTStartTag + 
									"<fms:FmsGetOdResponse fftypes:communicationReference=\"" + Job.ContextInfo.CommRef + "\" " +
                                        "moreFollows=\"0\" numberOfObjectDescriptions=\"1\" " +
									"><fdt:CommunicationData byteArray=\"" + 
									BaseFunctions.ConvertByteArrayToString(Job.DataResponse) +
									"\" /></fms:FmsGetOdResponse>" + "</FDT>";
							}
							else
							{
								XMLResponse = _cstrFFFDTStartTag + "<fms:FmsServiceError fftypes:communicationReference=\"" + Job.ContextInfo.CommRef + "\">" +
									" <fms:CommonErrorType>" + GenerateErrorInfoXml(Job.ErrorCode) + "</fms:CommonErrorType>" + 
									"</fms:FmsServiceError>" + "</FDT>";
							}
							// Done after the response is built, so the reply still carries the
							// request's reference while the job afterwards holds the
							// connection-level reference kept by the generator.
							Job.ContextInfo.CommRef = ((CFFProtocolGenerator)Job.ProtocolGenerator).ConnectCommunicationReference;
						}
						break;
					

					case CFFProtocolGenerator.FF_TRANSACTION_TYPE.SM_IDENTIFY:
						{
							if (Job.ErrorCode == 0)
							{								
								// The tag and devID are read from the generator and XML-escaped.
								// The reference comes from the job's context.
								XMLResponse = _cstrFFFDTStartTag + "<SmIdentifyResponse" +
									"     fftypes:communicationReference=\"" + Job.ContextInfo.CommRef + "\">" +
									"<SmIdentifyResponseEntry "  +
									"fdt:tag=\"" + BaseFunctions.XmlEscapeString(((CFFProtocolGenerator)Job.ProtocolGenerator).DeviceTag) + "\" " +
                                    "fftypes:devID=\"" + BaseFunctions.XmlEscapeString(((CFFProtocolGenerator)Job.ProtocolGenerator).DeviceID) + "\"" +
									"/></SmIdentifyResponse></FDT>";
							}
							else
							{
								XMLResponse = _cstrFFFDTStartTag + "<fdt:CommunicationError communicationError=\"noConnection\"/></FDT>";
							}
							
						}
						break;
					case CFFProtocolGenerator.FF_TRANSACTION_TYPE.FF_INITIATE:
						{
							if (Job.ErrorCode == 0)
							{
								// The success response takes its reference from the generator's
								// CommunicationReference, not from the context. The error form has
								// no reference attribute.
								XMLResponse = _cstrFFFDTStartTag + "<fms:FmsInitiateResponse " +
									" fftypes:communicationReference=\"" + ((CFFProtocolGenerator)Job.ProtocolGenerator).CommunicationReference + "\" />" + "</FDT>";
							}
							else
							{
								XMLResponse = _cstrFFFDTStartTag + 
									"<fms:FmsInitiateError><fms:CommonErrorType>" +
									GenerateErrorInfoXml(Job.ErrorCode) + "</fms:CommonErrorType></fms:FmsInitiateError></FDT>";
							}
						}
						break;
					case CFFProtocolGenerator.FF_TRANSACTION_TYPE.FMS_ABORT:
						{
							XMLResponse = _cstrFFFDTStartTag + "<fms:FmsStandardResponse " +
								" fftypes:communicationReference=\"" + Job.ContextInfo.CommRef + "\" responseType=\"FmsAbort\"/>" + "</FDT>";
							// As with GetOD, the context reference is switched to the
							// connection-level one only after the response text has used the
							// original.
							Job.ContextInfo.CommRef = ((CFFProtocolGenerator)Job.ProtocolGenerator).ConnectCommunicationReference;
						}
						break;
					case CFFProtocolGenerator.FF_TRANSACTION_TYPE.FMS_READ:
						{
							if (Job.ErrorCode == 0)
							{
								// The read bytes are written into byteArray the same way as in
								// GetOD.
								XMLResponse = _cstrFFFDTStartTag + "<fms:FmsReadResponse " +
									" fftypes:communicationReference=\"" + Job.ContextInfo.CommRef + "\">" +
									" <fdt:CommunicationData byteArray=\"" + BaseFunctions.ConvertByteArrayToString(Job.DataResponse) + "\" />" +
									"</fms:FmsReadResponse>" + "</FDT>";
							}
							else
							{
								XMLResponse = _cstrFFFDTStartTag + "<fms:FmsServiceError fftypes:communicationReference=\"" + Job.ContextInfo.CommRef + "\">" +
									" <fms:CommonErrorType>" + GenerateErrorInfoXml(Job.ErrorCode) + "</fms:CommonErrorType>" + 
									"</fms:FmsServiceError>" + "</FDT>";
							}
							Job.ContextInfo.CommRef = ((CFFProtocolGenerator)Job.ProtocolGenerator).ConnectCommunicationReference;
						}
						break;
					
					case CFFProtocolGenerator.FF_TRANSACTION_TYPE.FMS_WRITE:
						{
							if (Job.ErrorCode == 0)
							{
								XMLResponse = _cstrFFFDTStartTag + "<fms:FmsStandardResponse " +
									" fftypes:communicationReference=\"" + Job.ContextInfo.CommRef + "\" responseType=\"FmsWrite\"/>" + "</FDT>";
							}
							else
							{
								XMLResponse = _cstrFFFDTStartTag + "<fms:FmsServiceError fftypes:communicationReference=\"" + Job.ContextInfo.CommRef + "\" >" +
									" <fms:CommonErrorType>" + GenerateErrorInfoXml(Job.ErrorCode) + "</fms:CommonErrorType>" + 
									"</fms:FmsServiceError>" + "</FDT>";
							}
							// Same reference switch as for GetOD, Read and Abort, done after
							// building either the success or the error response.
							Job.ContextInfo.CommRef = ((CFFProtocolGenerator)Job.ProtocolGenerator).ConnectCommunicationReference;
						}
						break;
				} // switch (oProtocolGenerator.FFTransactionType)
			} // if (Job.ProtocolGenerator is CFFProtocolGenerator)
			return XMLResponse;
		}

		/// <summary>
		/// Maps the status code through CFFErrorCodeMapping.ToErrorClassAndCode into an error
		/// class, error code and additional code, and puts the text from nifStatusToString into
		/// additionalDescription. The element is returned as a fragment for the caller to wrap in
		/// CommonErrorType.
		/// </summary>
		private string GenerateErrorInfoXml(int niError_t)
		{
            CFFErrorCodeMapping.MappedCommDTM cMappedError = CFFErrorCodeMapping.ToErrorClassAndCode(niError_t);
			string ret = string.Format("<fms:ErrorInfo errorClass=\"{0}\" errorCode=\"{1}\" additionalCode=\"{2}\" additionalDescription=\"" + CFFErrorCodeMapping.nifStatusToString(niError_t)
				+ "\"></fms:ErrorInfo>", cMappedError.errorClass, cMappedError.errorCode, cMappedError.additionalCode);

			return ret;
		}





		#region 2005-10-25_XmlValidateSetHandleEvent
		//fot initialize xmlvalidater
		internal void InitializeXmlValidater(string strSchemaPath, string strDataPath)
		{
			// Every call creates a new validator, replacing any earlier one. It is initialized
			// with the schema and data paths and then given four namespace-URI/file-name pairs.
			_XmlValidater = new XmlValidater();
			_XmlValidater.Initialize(strSchemaPath,strDataPath);
			_XmlValidater.AddSchema("x-schema:FdtFFDataTypesSchema.xml", CSCHEMA_DATATYPES);
			_XmlValidater.AddSchema("x-schema:FdtFFH1CommunicationSchema.xml", CSCHEMA_COMMUNICATION);
			_XmlValidater.AddSchema("x-schema:FdtFFFmsSchema.xml",CSCHEMA_FMSSCHEMA);
			_XmlValidater.AddSchema("x-schema:DTMParameterSchema.xml",CSCHEMA_DTMPARAMETER);

		}
		//set validate handle event
		private void ValidationEventHandle(object sender, System.Xml.Schema.ValidationEventArgs args)
		{
			// Only writes the validation message to the console; nothing else happens.
			Console.WriteLine("\r\n\tValidation error: " + args.Message);
		}
		#endregion

		/// <summary>
		/// Returns true for every failed transaction and uses neither TInfo nor error.
		/// </summary>
		public override bool ConvertFailedTransactionResponse(BaseTransactionInfo TInfo, COMMUNICATION_ERROR error)
		{
			// request was already anwsered - we have nothing to do here..
			return true;
		}

         /// <summary>
         /// Same pattern as GetCommRefInDisconnect, but it queries the Abort element and reports
         /// with the AbortFromChildError resource text. An empty string is returned when the
         /// attribute is missing or the query throws.
         /// </summary>
         public override string GetCommRefInAbort(string strXMLAbortDoc)
        {
            string commref = string.Empty;
            XmlSeeker oSeeker = new XmlSeeker(strXMLAbortDoc);
			System.Xml.XmlNode oCommRef = null;
			//handle exception
			try
			{
				oCommRef = oSeeker.SelectSingleNode("//x:FDT/x:Abort/@fftypes:communicationReference");
			}
			catch(System.Exception)
			{
				if (_CommunicationModule.DTMModule is CFFDriverMain)
				{
					CFFDriverMain psfx = (CFFDriverMain)_CommunicationModule.DTMModule;
					string epre = psfx.fromResource(_cstrLabelAbortFromChildError);
					_CommunicationModule.DTMModule.Events.OnErrorMessage(epre + "\n" + strXMLAbortDoc);
				}
			}
            if (oCommRef != null)
                commref = oCommRef.InnerXml;
            return commref;
        }
      
        /// <summary>
        /// Uses the same DOM, namespace setup and "fms" text test as
        /// BuildJobFromXMLTransactionRequest, but only extracts the reference. Initiate and
        /// SmIdentify return the request's own value. GetOD, Read, Write and Abort return the
        /// reference that FFController.GetConnectCommReference maps it to. An empty string comes
        /// back when nothing matches or the attribute is absent.
        /// </summary>
        public override string GetCommRefInTransaction(string strXMLTransactionRequest)
        {
                string commRef = string.Empty;
                XmlDocument oCommDomDoc = new XmlDocument();
                System.Xml.XmlNode oCommandNode = null;
                oCommDomDoc.LoadXml(strXMLTransactionRequest);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(oCommDomDoc.NameTable);
                BaseFunctions.InitializeXMLNSManager(ref nsmgr, (XmlNode)oCommDomDoc.DocumentElement);


                if (strXMLTransactionRequest.IndexOf("fms") > 0)
                 {
                    // FF FMS services
                    oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlInitiate, nsmgr);
                    if (oCommandNode != null)
                    {
                        // FMSInitiate (FF)
                        oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlInitiateCommRef, nsmgr);
                        if (oCommandNode != null)
                        {
                            commRef = oCommandNode.Value;
                        }
                    }
                    else if ((oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlGetOD, nsmgr)) != null)
                    {
                        //fms getod
                        oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlGetODCommRef, nsmgr);
                        if (oCommandNode != null)
                        {
                            commRef = oCommandNode.Value;
                            // Maps the service-level reference to the reference of the connection
                            // it belongs to.
                            commRef = _CommunicationModule.FFController.GetConnectCommReference(commRef);
                        }
                    }
                    else if ((oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlRead, nsmgr)) != null)
                    {
                        // FMS Read
                        oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlReadCommRef, nsmgr);
                        if (oCommandNode != null)
                        {
                            commRef = oCommandNode.Value;
                            commRef = _CommunicationModule.FFController.GetConnectCommReference(commRef);
                        }
                    }
                    else if ((oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlWrite, nsmgr)) != null)
                    {
                        // FMS write
                        oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlWriteCommRef, nsmgr);
                        if (oCommandNode != null)
                        {
                            commRef = oCommandNode.Value;
                            commRef = _CommunicationModule.FFController.GetConnectCommReference(commRef);
                        }
                    }
                    else if ((oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyRequest, nsmgr)) != null)
                    {
                        // SMIdentify (FF)
                        oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyCommRef, nsmgr);
                        if (oCommandNode != null)
                        {
                            commRef = oCommandNode.Value;                        
                        }
                    }
                    else if ((oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlAbort, nsmgr)) != null)
                    {
                        // FMS Abort
                        oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlAbortCommRef, nsmgr);
                        if (oCommandNode != null)
                        {
                            commRef = oCommandNode.Value;
                            commRef = _CommunicationModule.FFController.GetConnectCommReference(commRef);
                        }
                    }
                 }
                 else if ((oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyRequest, nsmgr)) != null)
                 {
                    // SMIdentify (FF)
                    oCommandNode = oCommDomDoc.SelectSingleNode(_sXmlSmIdentifyCommRef, nsmgr);
                    if (oCommandNode != null)
                    {
                        commRef = oCommandNode.Value;                        
                    }
                 }
               
                return commRef;
		
        }
	}
}
