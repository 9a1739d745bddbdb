/*
 * Connects one DTM channel to the FDT channel interfaces: sub-topology, ActiveX information,
 * function block data, communication and both scan styles. Each public interface method checks the
 * DTM's FDT state where needed, writes trace output, and forwards to a protected virtual Handle...
 * hook that subclasses override, catching and tracing exceptions so the caller gets false or a
 * default string. Connect requests are parsed by the converter set through SetXMLConverter.
 * Depending on the state, a connect is answered at once or parked in the pending table until
 * ConnectionResult reports the outcome; accepted links are kept by communication reference for
 * disconnect, abort and lookup. The one-argument ScanRequest tracks its request in m_strScanActive
 * and answers through OnScanResponse, while the FDT 1.2 ScanRequest tracks its own invoke id under
 * a lock and answers through IFdtChannelScanOnScanResponse.
 */
namespace CyleNor
{
    using Jigfdt.Fdt100;
    using System;
    using System.Collections;
    using System.Xml;

    /// <summary>
    /// Generic base class for FDT 1.2 Channel functionality.
    /// </summary>
    public abstract class CWChannel : CWBaseChannel, 
                                      IFdtChannelSubTopology, 
                                      IFdtChannelActiveXInformation, 
                                      IFdtFunctionBlockData, 
                                      IFdtCommunication, 
                                      ITransactionCallback
    {
        /// <summary>
        /// Invoke id of the outstanding scan started through the one-argument ScanRequest; an empty
        /// string means no such scan is pending. OnScanResponse clears it, and so does ScanRequest
        /// when its hook refuses or throws.
        /// </summary>
        private string m_strScanActive = "";
#region FDT 1.2 additional stuff
        /// <summary>
        /// Invoke id of the outstanding FDT 1.2 scan. ScanRequest(invokeId, request) and
        /// IFdtChannelScanOnScanResponse read and swap it only while holding
        /// m_IFdtChannelScanInvokeIdLock, and CancelAction compares incoming ids against it.
        /// </summary>
        private string m_IFdtChannelScanInvokeId = "";
        /// <summary>
        /// Guards m_IFdtChannelScanInvokeId; it is created in the constructor that takes arguments,
        /// before any scan call can arrive.
        /// </summary>
        private object m_IFdtChannelScanInvokeIdLock = null;
        /// <summary>
        /// Invoke id that lets the one-argument ScanRequest start a scan while the DTM is only
        /// CONFIGURED; any other id needs a communication-set or online state.
        /// </summary>
        private const string c_HARTScanInvokeId = "C382775E-FA1C-4f40-95B1-980491531FFF";
#endregion

        /// <summary>
        /// Parses incoming fieldbus frames and builds connect and disconnect responses; it stays
        /// null until SetXMLConverter assigns it. ConnectRequest accepts any protocol while it is
        /// null, but the default connect, disconnect and abort hooks call it directly, so a
        /// subclass that relies on those hooks must set it first.
        /// </summary>
        private CWBaseXMLConverter _XMLConverter = null;

        /// <summary>
        /// Opening FDT element for protocol documents;
        /// HandleIFdtCommunication_GetSupportedProtocols places it after the XML declaration and
        /// then appends the bus categories and the closing tag.
        /// </summary>
        protected const string _strXMLDTMProtocolsSchema = 
            "<FDT xmlns=\"x-schema:DTMProtocolsSchema.xml\" " +
                      "xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">";
        private const string _strTag = "TAG";

        /// <summary>
        /// Cache for the CustomBO property, filled on first successful read.
        /// </summary>
        private CWCustomBusinessObject _CustomBO;

        /// <summary>
        /// Holds the handle returned by the last BeginInvoke in TransactionRequest; each async
        /// request overwrites it.
        /// </summary>
        private IAsyncResult m_AsyncResult;
        /// <summary>
        /// Exists only when the channel was built in async mode; otherwise it stays null, and
        /// Dispose only disposes it in async mode.
        /// </summary>
        private Asynchronizer m_Asynchronizer;
        /// <summary>
        /// Wraps PerformTransactionRequest; TransactionRequest passes it to BeginInvoke with an
        /// argument array of invokeId followed by fieldbusFrame.
        /// </summary>
        private DelegateTransactionRequest m_AsyncTransactionDelegate;
        private DelegateAsyncConnectRequest m_AsyncConnectRequestDelegate;
        /// <summary>
        /// Fixed at construction; it selects whether TransactionRequest runs the transaction hook
        /// inline or through the Asynchronizer.
        /// </summary>
        private bool m_bAsyncMode;
        /// <summary>
        /// Protocol ids the channel accepts. SupportsProtocol compares them case-insensitively,
        /// ValidateAddChild passes them to the topology, and GetSupportedProtocols writes them into
        /// its document as they are.
        /// </summary>
        private string[] _SupportedProtocols;
        /// <summary>
        /// Maps invoke id to BaseConnectInfo for connects accepted before the DTM is online;
        /// ConnectionResult answers and empties it. Hashtable.Add throws on a duplicate invoke id,
        /// and ConnectRequest catches that and returns false.
        /// </summary>
        private Hashtable _PendingConnectRequests;
        /// <summary>
        /// Established communication links, mapping CommRef to its BaseConnectInfo; entries are
        /// added on a successful connect response and removed on disconnect, abort or
        /// AbortAllCommLinks.
        /// </summary>
        private Hashtable _ChildDTMs;
        
        /// <summary>
        /// Casts BOModule to the custom business object on first use and caches it. A failed cast
        /// is swallowed and null is returned, and the cast is tried again on the next read because
        /// the cache is still null.
        /// </summary>
        public CWCustomBusinessObject CustomBO
        {
            get
            {
                if (_CustomBO == null)
                {
                    try
                    {
                        // A null BOModule casts to null without throwing, so the cache stays empty
                        // in that case too.
                        _CustomBO = (CWCustomBusinessObject)(this.BOModule);
                    }
                    catch { }
                }
                return _CustomBO;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        [Obsolete("Constructor without arguments is not allowed.", true)]
        public CWChannel()
        {
        }

        /// <summary>
        /// Passes name and modules to the base channel, then sets up scan, async and link state. If
        /// no protocols are given, params yields an empty array, so SupportsProtocol and
        /// ValidateAddChild reject everything and GetSupportedProtocols lists no bus category.
        /// </summary>
        public CWChannel(string ChannelName,
                         CWBaseDTM DTMModule, 
                         CWBaseComm CommModule, 
                         CWBaseBusinessObject BOModule,
                         bool bAsyncMode,
                         params string[] SupportedProtocols):
                        base(ChannelName, DTMModule, CommModule, BOModule)
        {
#region FDT 1.2 additional stuff
            // Created first so the FDT 1.2 scan methods always have a lock to take.
            m_IFdtChannelScanInvokeIdLock = new object();
#endregion
         
            m_bAsyncMode = bAsyncMode;
            m_AsyncResult = null;
            _ChildDTMs = new Hashtable();
            _PendingConnectRequests = new Hashtable();
            // In async mode the Asynchronizer and delegates are built once here. Without async
            // mode they stay null, and TransactionRequest never touches them because it checks the
            // same flag.
            if (m_bAsyncMode)
            {
                m_Asynchronizer = new Asynchronizer();
                m_AsyncConnectRequestDelegate = new DelegateAsyncConnectRequest(this.PerformAsyncConnectRequest);
                m_AsyncTransactionDelegate = 
                    new DelegateTransactionRequest(this.PerformTransactionRequest);
            }
            // The params array is kept as passed, so the protocol list is fixed after
            // construction.
            _SupportedProtocols = SupportedProtocols;
        }

        /// <summary>
        /// The Disposed check makes a repeated call do nothing here. Managed members are only
        /// disposed or cleared when Disposing is true, but the references are dropped in both cases
        /// before the base class runs its own cleanup.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            if (!this.Disposed)
            {
                if (Disposing)
                {
                    if (m_bAsyncMode)
                    {
                        m_Asynchronizer.Dispose();
                    }
                    // The pending table is emptied before it is dropped; ConnectionResult checks
                    // for null, so a late result after disposal does nothing.
                    _PendingConnectRequests.Clear();
                }
                m_Asynchronizer = null;
                _PendingConnectRequests = null;
                // Going through the setter calls ReleaseComponents on the current converter before
                // the reference is cleared.
                this.SetXMLConverter = null;
                base.Dispose(Disposing);
            }
        }
        /// <summary>
        /// Read-only view of the pending one-argument scan's invoke id, or an empty string when
        /// none is pending.
        /// </summary>
        protected string ActiveScan
        {
            get
            {
                return m_strScanActive;
            }
        }

#region FDT 1.2 additional stuff

        /// <summary>
        /// Read-only view of the pending FDT 1.2 scan id; it is read without taking the lock.
        /// </summary>
        protected string IFdtChannelScanInvokeId
        {
            get
            {
                return m_IFdtChannelScanInvokeId;
            }
        }

#pragma warning disable 612, 618 // disable Obsolete warning
        [Obsolete("That function is not supported any longer. Override Dispose function instead.", true)]
        protected virtual void OnRelease()
        {
        }
#pragma warning restore 612, 618 // restore Obsolete warning

        /// <summary>
        /// Starts a topology scan under the one-argument interface. It is allowed in the
        /// communication-set, going-online, online-validating and online states, and in CONFIGURED
        /// only for c_HARTScanInvokeId. For example, CONFIGURED with any other id is rejected,
        /// traced, and returns false. A scan still pending is answered first with an empty
        /// TopologyScan document so its caller is not left waiting. The new id is then recorded
        /// before the hook runs, so a response raised during the hook reports the new id.
        /// </summary>
        public bool ScanRequest(string invokeId)
        {
            bool bRetval = false;

            if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.CONFIGURED && 
                 invokeId == c_HARTScanInvokeId))
            {
                // A non-empty id means the earlier scan was never answered, so it is superseded.
                if (m_strScanActive != "")
                {
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, 
                                     "ScanRequest by Frame, while old request was not responded!");
                        Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, 
                                     "Old ScanRequest discarded!");
                    }
                    this.OnScanResponse("<?xml version=\"1.0\" ?>"
                                       +"<TopologyScan xmlns=\"x-schema:DTMTopologyScanSchema.xml\" "
                                                     +"xmlns:fdthart=\"x-schema:FDTHARTCommunicationSchema.xml\" "
                                                     +"xmlns:dtminfo=\"x-schema:DTMInformationSchema.xml\" "
                                                     +"xmlns:fdthartdevice=\"x-schema:DTMHARTDeviceSchema.xml\" "
                                                     +"xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"/>");
                }
                // Stored before the hook so that OnScanResponse, whether called inside the hook or
                // later, answers this request.
                m_strScanActive = invokeId;
                try
                {
                    bRetval = HandleIFdtChannelSubTopology_ScanRequest(invokeId);
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.FDT, e);
                }
                // bRetval is still false after an exception, so a throwing hook also clears the
                // pending id and the method returns false.
                if (!bRetval)
                {
                    m_strScanActive = "";
                }
            }
            else
            {
                if (Tracer.IsEnabled)
                {
                    Tracer.Error(TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "ScanRequest rejected due to wrong FDT state");
                }
            }
            return bRetval;
        }

        /// <summary>
        /// FDT 1.2 scan hook; the default refusal makes ScanRequest(invokeId, request) clear the
        /// recorded id and return false.
        /// </summary>
        protected virtual bool HandleIFdtChannelScan_ScanRequest(string invokeId, string request)
        {
            return false;
        }

        /// <summary>
        /// FDT 1.2 cancel hook; the default refusal makes CancelAction return false even for the
        /// current scan.
        /// </summary>
        protected virtual bool HandleIFdtChannelScan_CancelAction(string invokeId)
        {
            return false;
        }

        /// <summary>
        /// Notifies the channel that a child was added, in any state from RUNNING through
        /// GOINGOFFLINE. The hook's return value is discarded and its exceptions are traced; in
        /// other states the call is only traced.
        /// </summary>
        public void OnAddChild(string childsystemTag)
        {
            if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.RUNNING)        ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.CONFIGURED)     ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE)    ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE)         ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGOFFLINE))
            {
                try
                {
                    HandleIFdtChannelSubTopology_OnAddChild(childsystemTag);
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.FDT, e);
                }
            }
            else
            {
                if (Tracer.IsEnabled)
                {
                    Tracer.Error(TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "OnAddChild ignored due to wrong FDT state");
                }
            }
        }

        /// <summary>
        /// Mirror of OnAddChild for removals: same accepted states, hook result discarded,
        /// exceptions traced.
        /// </summary>
        public void OnRemoveChild(string childsystemTag)
        {
            if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.RUNNING)        ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.CONFIGURED)     ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE)    ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE)         ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGOFFLINE))
            {
                try
                {
                    HandleIFdtChannelSubTopology_OnRemoveChild(childsystemTag);
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.FDT, e);
                }
            }
            else
            {
                if (Tracer.IsEnabled)
                {
                    Tracer.Error(TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "OnRemoveChild ignored due to wrong FDT state");
                }
            }
        }
        /// <summary>
        /// Approves a child only when its DTM can be resolved by system tag and it supports at
        /// least one of this channel's protocols; only then is the subclass hook asked. For
        /// example, with protocols {"HART"} and a child that supports none of them, the result is
        /// false and the hook is never called. States outside RUNNING through GOINGOFFLINE give
        /// false.
        /// </summary>
        public bool ValidateAddChild(string childsystemTag)
        {
            bool bRetval = false;

            if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.RUNNING)        ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.CONFIGURED)     ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE)    ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE)         ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGOFFLINE))
            {
                // The DTM reference is only used to test that the tag resolves, and it is released
                // right after the check.
                IDtm dtm = DTMModule.Topology.GetDtmForSystemTag(childsystemTag);
                if (dtm != null)
                {
                    DTMModule.Topology.ReleaseDtmForSystemTag(childsystemTag);
                    // Stops at the first protocol the child supports; an empty protocol list
                    // leaves bRetval false.
                    foreach (string protocol in _SupportedProtocols)
                    {
                        if (DTMModule.Topology.DTMSupportsProtocol(childsystemTag, protocol, false))
                        {
                            bRetval = true;
                            break;
                        }
                    }
                    if (bRetval)
                    {
                        try
                        {
                            bRetval = HandleIFdtChannelSubTopology_ValidateAddChild(childsystemTag);
                        }
                        catch (Exception e)
                        {
                            Tracer.Exception(TRACE_MODULE.FDT, e);
                            // A throwing hook is treated as a refusal.
                            bRetval = false;
                        }
                    }
                }
            }
            else
            {
                if (Tracer.IsEnabled)
                {
                    Tracer.Error(TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "ValidateAddChild rejected due to wrong FDT state");
                }
            }
            return bRetval;
        }

        /// <summary>
        /// Same state and existence checks as ValidateAddChild but without the protocol test, so
        /// any resolvable child goes straight to the hook.
        /// </summary>
        public bool ValidateRemoveChild(string childsystemTag)
        {
            bool bRetval = false;

            if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.RUNNING)        ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.CONFIGURED)     ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE)    ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE)         ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGOFFLINE))
            {
                // Resolved only to confirm the tag exists; an unknown tag returns false without
                // asking the hook.
                IDtm dtm = DTMModule.Topology.GetDtmForSystemTag(childsystemTag);
                if (dtm != null)
                {
                    DTMModule.Topology.ReleaseDtmForSystemTag(childsystemTag);
                    try
                    {
                        bRetval = HandleIFdtChannelSubTopology_ValidateRemoveChild(childsystemTag);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.FDT, e);
                        bRetval = false;
                    }
                }
            }
            else
            {
                if (Tracer.IsEnabled)
                {
                    Tracer.Error(TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "ValidateRemoveChild rejected due to wrong FDT state");
                }
            }
            return bRetval;
        }

        /// <summary>
        /// Returns the hook's function document, or a minimal empty FDT document when the hook
        /// returns false. If the hook throws, whatever it wrote into Functions before throwing is
        /// returned, which is the empty string if it wrote nothing.
        /// </summary>
        public string GetChannelFunctions(String operationState)
        {
            string Functions = "";

            try
            {
                if (!HandleIFdtChannelActiveXInformation_GetChannelFunctions(
                        operationState, ref Functions))
                {
                    Functions = "<?xml version=\"1.0\" ?><FDT></FDT>";
                }
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }
            return Functions;
        }

        /// <summary>
        /// Reads functionId from the FDTFunctionCall document and passes it with the full call to
        /// the hook; for functionId="3", nId is 3. The parse runs before the try, so a missing
        /// attribute or non-numeric value reaches the caller as an exception rather than a trace.
        /// The hook's return value is ignored and the result is whatever it wrote into strGuid,
        /// empty by default.
        /// </summary>
        public string GetChannelActiveXGuid(string functionCall)
        {
            string strGuid = "";

            int nId;
            XmlSeeker seeker = new XmlSeeker(functionCall);
            XmlNode node = 
                seeker.SelectSingleNode("//x:FDT/x:FDTFunctionCall/@func:functionId");
            nId = Convert.ToInt32(node.Value);
            try
            {
                HandleIFdtChannelActiveXInformation_GetChannelActiveXGuid(functionCall, 
                                                                          nId, 
                                                                          ref strGuid);
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }
            return strGuid;
        }

        /// <summary>
        /// Same flow as GetChannelActiveXGuid, filling a ProgId instead; the default hook leaves it
        /// empty.
        /// </summary>
        public string GetChannelActiveXProgId(string functionCall)
        {
            string strProgId = "";

            int nId;
            XmlSeeker seeker = new XmlSeeker(functionCall);
            XmlNode node
                = seeker.SelectSingleNode("//x:FDT/x:FDTFunctionCall/@func:functionId");
            nId = Convert.ToInt32(node.Value);
            try
            {
                HandleIFdtChannelActiveXInformation_GetChannelActiveXProgId(functionCall, 
                                                                            nId, 
                                                                            ref strProgId);
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }

            return strProgId;
        }

        /// <summary>
        /// Returns what the hook writes for the system tag; the default hook writes nothing, so the
        /// result is an empty string.
        /// </summary>
        public string GetFBInstanceData(string systemTag)
        {
            string fbInstanceData = "";
            try
            {
                HandleIFdtFunctionBlockData_GetFBInstanceData(systemTag, ref fbInstanceData);
            }
            catch(Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }

            return fbInstanceData;
        }

        /// <summary>
        /// Forwards to the hook; an exception gives false, and the default hook returns true.
        /// </summary>
        public bool SelectFBInstance(string systemTag)
        {
            bool bRetVal = false;
            try
            {
                bRetVal = HandleIFdtFunctionBlockData_SelectFBInstance(systemTag);
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }
            return bRetVal;
        }

        /// <summary>
        /// Trace wrapper around the sequence-begin hook; exceptions become false, and so does the
        /// default hook.
        /// </summary>
        public bool SequenceBegin(string fieldbusFrame)
        {
            Tracer.TraceIn();
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.CHANNEL, 
                             TRACE_LEVEL.FREQUENTLY, 
                             "SequnceBegin [XmlDocument:" + fieldbusFrame + "]");
            }
            bool bRetval = false;
            try
            {
                bRetval = HandleIFdtCommunication_SequenceBegin(fieldbusFrame);
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.CHANNEL, 
                             TRACE_LEVEL.AVERAGED, 
                             "SequenceBegin [Return: " + bRetval + "]");
            }
            Tracer.TraceOut();
            return bRetval;
        }

        /// <summary>
        /// Trace wrapper around the sequence-start hook, with the same false-on-exception rule as
        /// SequenceBegin.
        /// </summary>
        public bool SequenceStart(string fieldbusFrame)
        {
            Tracer.TraceIn();
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.CHANNEL, 
                             TRACE_LEVEL.FREQUENTLY, 
                             "SequenceStart [XmlDocument:" + fieldbusFrame + "]");
            }
            bool bRetval = false;
            try
            {
                bRetval = HandleIFdtCommunication_SequenceStart(fieldbusFrame);
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.CHANNEL, 
                             TRACE_LEVEL.AVERAGED, 
                             "SequenceStart [Return: " + bRetval + "]");
            }
            Tracer.TraceOut();
            return bRetval;
        }

        /// <summary>
        /// Trace wrapper around the sequence-end hook, with the same false-on-exception rule as
        /// SequenceBegin.
        /// </summary>
        public bool SequenceEnd(string fieldbusFrame)
        {
            Tracer.TraceIn();
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.CHANNEL, 
                             TRACE_LEVEL.FREQUENTLY, 
                             "SequenceEnd [XmlDocument:" + fieldbusFrame + "]");
            }
            bool bRetval = false;
            try
            {
                bRetval = HandleIFdtCommunication_SequenceEnd(fieldbusFrame);
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.CHANNEL, 
                             TRACE_LEVEL.AVERAGED, 
                             "SequenceEnd [Return: " + bRetval + "]");
            }
            Tracer.TraceOut();
            return bRetval;
        }

        /// <summary>
        /// Entry point for a child connect. A null callback is rejected without calling the hook.
        /// The protocol passes when no converter is set, when it equals the converter's protocol id
        /// ignoring case, or when the converter reports support for its upper-cased form. For
        /// example, a converter id "hart" and a request for "HART" pass the second test. Only then
        /// is the connect hook called; its exceptions give false.
        /// </summary>
        public bool ConnectRequest(IFdtCommunicationEvents callBack,
                                   string invokeId, 
                                   string protocolId, 
                                   string fieldbusFrame)
        {
            Tracer.TraceIn();
            bool bRetval = false;

            if (callBack != null)
            {
                if ((XMLConverter == null) 
                 || (XMLConverter.ProtocolId().ToUpper() == protocolId.ToUpper())
                 || (XMLConverter.SupportsProtocolId(protocolId.ToUpper())))
                {
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.CHANNEL, 
                                     TRACE_LEVEL.ALWAYS, 
                                     "ConnectRequest [Callback:" + callBack + "] "
                                     + "[InvokeId: " + invokeId + "]"
                                     + "[ProtocolId: " + protocolId + "]");
                        Tracer.Trace(TRACE_MODULE.CHANNEL, 
                                     TRACE_LEVEL.FREQUENTLY, 
                                     "ConnectRequest [XmlDocument:" + fieldbusFrame + "]");
                    }
                    try
                    {
                        bRetval = HandleIFdtCommunication_ConnectRequest(callBack, 
                                                                         invokeId, 
                                                                         protocolId, 
                                                                         fieldbusFrame);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.FDT, e);
                    }
                }
                else if (Tracer.IsEnabled)
                {
                    // XMLConverter cannot be null here, because a null converter would have passed
                    // the check above.
                    Tracer.Trace(TRACE_MODULE.CHANNEL, 
                                 TRACE_LEVEL.FREQUENTLY, 
                                 "ConnectRequest: Wrong ProtocolId [Expected:" + XMLConverter.ProtocolId() + "  Found:" + protocolId + "]");
                }
            }
            else if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.CHANNEL, 
                             TRACE_LEVEL.ALWAYS, 
                             "ConnectRequest: Callback reference is NULL");
            }

            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.CHANNEL, 
                             TRACE_LEVEL.AVERAGED, 
                             "ConnectRequest [Return: " + bRetval + "]");
            }
            Tracer.TraceOut();
            return bRetval;
        }

        /// <summary>
        /// Trace wrapper around the disconnect hook; exceptions become false.
        /// </summary>
        public bool DisconnectRequest(string invokeId, string fieldbusFrame)
        {
            Tracer.TraceIn();
            if (Tracer.IsEnabled)
            {
                Tracer.Params(TRACE_MODULE.CHANNEL, 
                              TRACE_LEVEL.ALWAYS, 
                              invokeId, fieldbusFrame);
            }
            bool bRetval = false;
            try
            {
                bRetval = HandleIFdtCommunication_DisconnectRequest(invokeId, fieldbusFrame);
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.CHANNEL, 
                             TRACE_LEVEL.AVERAGED, 
                             "DisconnectRequest [Return: " + bRetval + "]");
            }
            Tracer.TraceOut();
            return bRetval;
        }

        /// <summary>
        /// Forwards the abort to the hook; nothing is returned, so hook failures are only visible
        /// in the trace.
        /// </summary>
        public void Abort(string fieldbusFrame)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }
            try
            {
                HandleIFdtCommunication_Abort(fieldbusFrame);
            }
            catch(Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }
            if (Tracer.IsEnabled)
            {
                Tracer.TraceOut();
            }
        }

        /// <summary>
        /// Returns the protocol document written by the hook; if the hook throws, an empty string
        /// is returned.
        /// </summary>
        public string GetSupportedProtocols()
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }

            string Protocols = "";
            try
            {
                HandleIFdtCommunication_GetSupportedProtocols(ref Protocols);
            }
            catch(Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }

            if (Tracer.IsEnabled)
            {
                Tracer.TraceOut();
            }

            return Protocols;
        }

        /// <summary>
        /// In sync mode the transaction hook's result is returned directly. In async mode
        /// HandleNewIFdtCommunication_TransactionRequest first decides acceptance on the calling
        /// thread. Only if it accepts is the real transaction hook queued on the Asynchronizer, and
        /// the caller gets the acceptance result, not the transaction outcome.
        /// </summary>
        public bool TransactionRequest(string invokeId, string fieldbusFrame)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }

            bool bRetval = false;

            try
            {
                if (m_bAsyncMode)
                {
                    // The assignment inside the condition records acceptance in bRetval and gates
                    // BeginInvoke on it in one step.
                    if (bRetval = 
                        HandleNewIFdtCommunication_TransactionRequest(invokeId, fieldbusFrame))
                    {
                        // Argument order must match PerformTransactionRequest's parameters: invoke
                        // id first, frame second.
                        Object[] args = new Object[2];
                        args[0] = invokeId;
                        args[1] = fieldbusFrame;
                        // Only the latest handle is kept; earlier async requests are not tracked
                        // after this assignment.
                        m_AsyncResult = m_Asynchronizer.BeginInvoke(m_AsyncTransactionDelegate,
                                                                    args);
                    }
                }
                else
                {
                    bRetval = HandleIFdtCommunication_TransactionRequest(invokeId, fieldbusFrame);
                }
            }
            catch (Exception e)
            {
                Tracer.Exception(TRACE_MODULE.FDT, e);
            }

            if (Tracer.IsEnabled)
            {
                Tracer.TraceOut();
            }

            return bRetval;
        }

        protected override void HandleIFdtChannel_GetChannelParameters(string strParameterPath,
                                                                       string strProtocolId,
                                                                       ref string strParams)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }

            XmlDeclaration xmldecl = null;
            XmlElement element = null;
            XmlElement root = null;
            XmlElement FDTChannelType = null;
            XmlDocument doc = new XmlDocument();

            xmldecl = doc.CreateXmlDeclaration("1.0", "", "");
            doc.AppendChild(xmldecl);
            root = doc.CreateElement("FDT");
            // The namespace declarations are set as plain attributes so they appear in the
            // returned markup.
            root.SetAttribute("xmlns", "x-schema:FDTBasicChannelParameterSchema.xml");
            root.SetAttribute("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
            root = (XmlElement)doc.AppendChild(root);

            //FDTChannelType/VersionInformation
            element = doc.CreateElement("FDTChannelType");
            FDTChannelType = (XmlElement)root.AppendChild(element);
            // Qualified with the fdt prefix and the data-types namespace, matching the xmlns:fdt
            // declaration on the root.
            element = doc.CreateElement("fdt", 
                                        "VersionInformation", 
                                        "x-schema:FDTDataTypesSchema.xml");
            element.SetAttribute("name", ChannelName);
            element.SetAttribute("vendor", DTMModule.Parameter.Vendor);
            element.SetAttribute("version", DTMModule.AssemblyVersion.ToString(3));
            element.SetAttribute("date", DTMModule.Parameter.Date.ToString("yyyy-MM-dd"));
            FDTChannelType.AppendChild(element);

            //FDTBasicChannel
            element = doc.CreateElement("FDTBasicChannel");
            // tag and id are namespace-qualified in the data-types namespace, matching the
            // @fdt:tag and @fdt:id attributes that HandleIFdtChannel_SetChannelParameters reads
            // back.
            element.SetAttribute("tag", 
                                 "x-schema:FDTDataTypesSchema.xml", 
                                 ChannelTag);
            element.SetAttribute("id", 
                                 "x-schema:FDTDataTypesSchema.xml", 
                                 ChannelName);
            root.AppendChild(element);

            // InnerXml includes the XML declaration appended first.
            strParams = doc.InnerXml;

            if (Tracer.IsEnabled)
            {
                Tracer.TraceOut();
            }
        }

        /// <summary>
        /// Accepts a parameter document only for a supported protocol. It must contain an
        /// FDTBasicChannel whose fdt:id equals ChannelName exactly, including case, and that
        /// carries an fdt:tag. The tag then replaces ChannelTag and the DTM parameters are marked
        /// as modified. For example, an id of "channel1" against a ChannelName of "Channel1"
        /// returns false and leaves the tag unchanged. Any exception while querying also gives
        /// false.
        /// </summary>
        protected override bool HandleIFdtChannel_SetChannelParameters(string strParameterPath,
                                                                       string strProtocolId,
                                                                       string xmlDocument)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }

            bool bRetval = false;
            if (this.SupportsProtocol(strProtocolId))
            {
                XmlSeeker seeker = new XmlSeeker(xmlDocument);
                XmlNode node;

                try
                {
                    node = seeker.SelectSingleNode("//x:FDT/x:FDTBasicChannel");
                    if (node != null)
                    {
                        node = seeker.SelectSingleNode("//x:FDT/x:FDTBasicChannel/@fdt:id");
                        if (node != null)
                        {
                            if (node.InnerText == ChannelName)
                            {
                                node = 
                                    seeker.SelectSingleNode("//x:FDT/x:FDTBasicChannel/@fdt:tag");
                                if (node != null)
                                {
                                    ChannelTag = node.InnerText;
                                    // Reached only after the tag has been applied, so a rejected
                                    // document leaves the parameter state untouched.
                                    DTMModule.Parameter.SetTransientValidModified();
                                    bRetval = true;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    bRetval = false;
                }
            }

            if (Tracer.IsEnabled)
            {
                Tracer.TraceOut();
            }

            return bRetval;
        }

        /// <summary>
        /// Default refusal for the one-argument scan, so ScanRequest clears m_strScanActive and
        /// returns false unless overridden.
        /// </summary>
        protected virtual bool HandleIFdtChannelSubTopology_ScanRequest(string invokeId)
        {
            return false;
        }
        /// <summary>
        /// Default sub-topology hooks accept, so the generic state, existence and protocol checks
        /// alone decide the outcome.
        /// </summary>
        protected virtual bool HandleIFdtChannelSubTopology_OnAddChild(string childsystemTag)
        {
            return true;
        }
        protected virtual bool HandleIFdtChannelSubTopology_OnRemoveChild(string childsystemTag)
        {
            return true;
        }
        protected virtual bool HandleIFdtChannelSubTopology_ValidateAddChild(string childsystemTag)
        {
            return true;
        }
        protected virtual bool HandleIFdtChannelSubTopology_ValidateRemoveChild(string childsystemTag)
        {
            return true;
        }

        /// <summary>
        /// Default channel function list: one empty Functions element labelled
        /// DefaultChannelFunctions. Returning true stops GetChannelFunctions from replacing it with
        /// the bare FDT document.
        /// </summary>
        protected virtual bool HandleIFdtChannelActiveXInformation_GetChannelFunctions(
            String operationState,
            ref string Functions)
        {
            Functions = "<?xml version=\"1.0\" ?>" +
                        "<FDT xmlns=\"x-schema:DTMChannelFunctionsSchema.xml\" " +
                             "xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" " +
                             "xmlns:appId=\"x-schema:FDTApplicationIdSchema.xml\" >" +
                        "<Functions label=\"DefaultChannelFunctions\" fdt:name=\"\" help=\"\"/>" +
                        "</FDT>";
            return true;
        }

        /// <summary>
        /// Default leaves the GUID untouched, so GetChannelActiveXGuid returns an empty string.
        /// </summary>
        protected virtual bool HandleIFdtChannelActiveXInformation_GetChannelActiveXGuid(
            string functionCall,
            int functionId,
            ref string Guid)
        {
            return false;
        }

        /// <summary>
        /// Default leaves the ProgId untouched, so GetChannelActiveXProgId returns an empty string.
        /// </summary>
        protected virtual bool HandleIFdtChannelActiveXInformation_GetChannelActiveXProgId(
            string functionCall,
            int functionId,
            ref string ProgId)
        {
            return false;
        }

        /// <summary>
        /// Default writes no instance data but reports success.
        /// </summary>
        protected virtual bool HandleIFdtFunctionBlockData_GetFBInstanceData(string systemTag,
                                                                             ref string InstanceData)
        {
            return true;
        }

        /// <summary>
        /// Default accepts any function block instance.
        /// </summary>
        protected virtual bool HandleIFdtFunctionBlockData_SelectFBInstance(string systemTag) 
        {
            return true;
        }

        /// <summary>
        /// Default rejects sequence start; the trace calls are placeholders for overrides.
        /// </summary>
        protected virtual bool HandleIFdtCommunication_SequenceStart(string fieldbusFrame)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }

            if (Tracer.IsEnabled)
            {
                Tracer.TraceOut();
            }

            return false;
        }

        /// <summary>
        /// Default rejects sequence end.
        /// </summary>
        protected virtual bool HandleIFdtCommunication_SequenceEnd(string fieldbusFrame)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }

            if (Tracer.IsEnabled)
            {
                Tracer.TraceOut();
            }

            return false;
        }

        /// <summary>
        /// The converter turns the frame into a BaseConnectInfo; a null result gives false. When
        /// ONLINE the connect is answered at once, and retVal is true only if that answer did not
        /// throw. In COMMUNICATIONSET the request is parked and the comm module is asked to
        /// connect; if it refuses, the request is unparked and false returned. In any other state
        /// the request is parked and accepted, and answered later when ConnectionResult runs. A
        /// duplicate invoke id throws from Hashtable.Add, which ConnectRequest catches as false.
        /// </summary>
        protected virtual bool HandleIFdtCommunication_ConnectRequest(
            IFdtCommunicationEvents callBack,
            string invokeId,
            string protocolId,
            string fieldbusFrame)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }

            bool retVal = false;
            BaseConnectInfo CInfo = 
                XMLConverter.ConvertConnectRequest(callBack, invokeId, protocolId, fieldbusFrame);
            if (CInfo != null)
            {
                if (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE)
                {
                    try
                    {
                        // Registers the link and calls the child's OnConnectResponse
                        // synchronously.
                        Handle_OnConnectResponse(true, CInfo);
                        retVal = true;
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.COMMUNICATION, e);
                    }
                    if (retVal)
                    {
                        if (Tracer.IsEnabled)
                        {
                            Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, 
                                        "HandleIFdtCommunication_ConnectRequest: Handled and Accepted.");
                        }
                    }
                    else if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, 
                                       "HandleIFdtCommunication_ConnectRequest: Rejecting");
                    }
                }
                else if (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET)
                {
                    // Parked before the comm module is asked to connect, so the request is already
                    // queued if ConnectionResult runs during or after that call.
                    PendingConnectRequests.Add(invokeId, CInfo);
                    retVal = CommModule.ConnectRequest();
                    if (!retVal)
                    {
                        PendingConnectRequests.Remove(invokeId);
                        if (Tracer.IsEnabled)
                        {
                            Tracer.Trace(TRACE_MODULE.COMMUNICATION, 
                                         TRACE_LEVEL.ALWAYS, 
                                         "HandleIFdtCommunication_ConnectRequest: Rejecting " +
                                         "(ConnectRequest in CommModule failed)");
                        }
                    }
                    else if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, 
                                     "HandleIFdtCommunication_ConnectRequest: " +
                                     "Stored and Accepted. Triggering GoingOnline.");
                    }
                }
                else
                {
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, 
                                     "HandleIFdtCommunication_ConnectRequest " +
                                     "Stored and Accepted. Waiting for online state.");
                    }
                    // Stored without triggering a connection; it waits for a later
                    // ConnectionResult call.
                    PendingConnectRequests.Add(invokeId, CInfo);
                    retVal = true;
                }
            }

            if (Tracer.IsEnabled)
            {
                Tracer.TraceOut();
            }

            return retVal;
        }

        /// <summary>
        /// Default rejects sequence begin.
        /// </summary>
        protected virtual bool HandleIFdtCommunication_SequenceBegin(string fieldbusFrame)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }

            if (Tracer.IsEnabled)
            {
                Tracer.TraceOut();
            }

            return false;
        }

        /// <summary>
        /// Handles a disconnect only when ONLINE. The converter extracts the communication
        /// reference from the frame and the matching link is looked up. An unknown reference, a
        /// non-online state or a throwing response handler all give false.
        /// </summary>
        protected virtual bool HandleIFdtCommunication_DisconnectRequest(string invokeId, string fieldbusFrame)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }

            bool retVal = false;
            if (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE)
            {
                string strCommRef = XMLConverter.GetCommRefInDisconnect(fieldbusFrame);
                BaseConnectInfo CInfo = GetCommInfo(strCommRef);
                if (CInfo != null)
                {
                    // The link's stored info still carries the connect's invoke id; overwriting it
                    // routes the disconnect response to this request's invoke id.
                    CInfo.OriginInvokeId = invokeId;
                    try
                    {
                        // Removes the link and calls the child's OnDisconnectResponse with the
                        // converter's response frame.
                        retVal = Handle_OnDisconnectResponse(true, CInfo);
                    }
                    catch (Exception e)
                    {
                        Tracer.Exception(TRACE_MODULE.CHANNEL, e);
                    }
                }
                else if (Tracer.IsEnabled)
                {
                    Tracer.Error(TRACE_MODULE.COMMUNICATION, 
                                 TRACE_LEVEL.ALWAYS, 
                                 "HandleIFdtCommunication_DisconnectRequest: " +
                                 "CommRef " + strCommRef + " not found");
                }
            }
            else if (Tracer.IsEnabled)
            {
                Tracer.Error(TRACE_MODULE.COMMUNICATION, 
                             TRACE_LEVEL.ALWAYS, 
                             "HandleIFdtCommunication_DisconnectRequest " +
                             "can't be handled because the DTM is not online");
            }
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.CHANNEL, 
                             TRACE_LEVEL.ALWAYS, 
                             "HandleIFdtCommunication_DisconnectRequest " +
                             "returns " + retVal.ToString());
                Tracer.TraceOut();
            }

            return retVal;
        }

        /// <summary>
        /// When ONLINE, removes the link named by the abort frame's communication reference. No
        /// response is sent to the child, and unknown references or other states are only traced.
        /// </summary>
        protected virtual void HandleIFdtCommunication_Abort(string fieldbusFrame)
        {
            if (Tracer.IsEnabled)
            {
                Tracer.TraceIn();
            }

            if (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE)
            {
                string strCommRef = XMLConverter.GetCommRefInAbort(fieldbusFrame);
                BaseConnectInfo CInfo = GetCommInfo(strCommRef);
                if (CInfo != null)
                {
                    // Removal is keyed on the stored CommRef, and Hashtable.Remove ignores a
                    // reference that is already gone.
                    RemoveCommLink(CInfo.CommRef);
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.COMMUNICATION, 
                                     TRACE_LEVEL.ALWAYS, 
                                     "HandleIFdtCommunication_Abort: " +
                                     "CommRef " + strCommRef + " removed");
                    }
                }
                else if (Tracer.IsEnabled)
                {
                    Tracer.Trace(TRACE_MODULE.COMMUNICATION, 
                                 TRACE_LEVEL.ALWAYS, 
                                 "HandleIFdtCommunication_Abort: " +
                                 "CommRef " + strCommRef + " not found");
                }
            }
            else if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, 
                             TRACE_LEVEL.ALWAYS, 
                             "HandleIFdtCommunication_Abort can't be handled, " +
                             "because the DTM is not online");
            }
            if (Tracer.IsEnabled)
            {
                Tracer.TraceOut();
            }
        }

        /// <summary>
        /// Builds one BusCategory per supported protocol, each marked as a supported communication
        /// type. With protocols {"HART"} the body is BusCategories containing a single BusCategory
        /// busCategory="HART" with one CommunicationTypeEntry communicationType="supported". An
        /// empty list yields an empty BusCategories element.
        /// </summary>
        protected virtual bool HandleIFdtCommunication_GetSupportedProtocols(ref string Protocols)
        {
            string strRetVal = "<?xml version=\"1.0\"?>";
            strRetVal += _strXMLDTMProtocolsSchema;
            strRetVal += "<fdt:BusCategories>";
            foreach (string protocol in _SupportedProtocols)
            {
                strRetVal += "<fdt:BusCategory busCategory=\"" + protocol + "\">";
                strRetVal += "<fdt:CommunicationTypeEntry communicationType=\"supported\" />";
                strRetVal += "</fdt:BusCategory>";
            }
            strRetVal += "</fdt:BusCategories>";
            strRetVal += "</FDT>";
            Protocols = strRetVal;

            return true;
        }

        /// <summary>
        /// Transaction hook used inline in sync mode and through PerformTransactionRequest in async
        /// mode; the default accepts without doing anything.
        /// </summary>
        protected virtual bool HandleIFdtCommunication_TransactionRequest(
            string invokeId, 
            string fieldbusFrame)
        {
            return true;
        }

        /// <summary>
        /// Acceptance check used only in async mode before the transaction is queued; the default
        /// accepts every request.
        /// </summary>
        protected virtual bool HandleNewIFdtCommunication_TransactionRequest(
            string invokeId, 
            string fieldbusFrame)
        {
            return true;
        }

        // CWChannel
        internal void ConnectionResult(bool bResult)
        {
            // Called with the outcome of the connection attempt.
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, 
                             "Channel: Got connection result (" + bResult.ToString() + ")");
            }
            // Answers every parked connect with the same outcome; on success each one becomes a
            // registered link. The table is cleared after the loop because changing a Hashtable
            // while enumerating it throws. The null check covers results that arrive after Dispose
            // has dropped the table.
            if (PendingConnectRequests != null)
            {
                foreach (DictionaryEntry entry in PendingConnectRequests)
                {
                    BaseConnectInfo CInfo = (BaseConnectInfo)entry.Value;
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, 
                                     "Channel: Handle " + CInfo.OriginInvokeId);
                    }
                    Handle_OnConnectResponse(bResult, CInfo);
                }
                PendingConnectRequests.Clear();
            }
        }

        // CWChannel
        protected virtual bool Handle_OnConnectResponse(bool bResult, BaseConnectInfo CInfo)
        {
            // On success the link is registered before the child is notified, so a disconnect or
            // abort issued from the callback can find it. AddCommLink uses Hashtable.Add, so a
            // CommRef that is already registered throws here.
            if (bResult)
            {
                if (Tracer.IsEnabled)
                {
                    Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, 
                                 "Channel: Added CommLink " + CInfo.CommRef);
                }
                AddCommLink(CInfo.CommRef, CInfo);
            }
            // The response frame is built for both outcomes, so rejected connects are also
            // answered.
            string freamResponse = XMLConverter.ConvertConnectResponse(bResult, CInfo);
            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, 
                            "Channel: OnConnectResponse " + CInfo.OriginInvokeId);
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.AVERAGED, 
                             freamResponse);
            }
            // The child is answered under the invoke id stored with its request; the method
            // returns true unless something above throws.
            CInfo.Callback.OnConnectResponse(CInfo.OriginInvokeId, freamResponse);
            return true;
        }

        // CWChannel
        protected virtual bool Handle_OnDisconnectResponse(bool bResult, BaseConnectInfo CInfo)
        {
            // On success the link is dropped before the child is notified; on failure it stays
            // registered.
            if (bResult)
            {
                if (Tracer.IsEnabled)
                {
                    Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, 
                                 "Channel: Removed CommLink " + CInfo.CommRef);
                }
                RemoveCommLink(CInfo.CommRef);
            }

            if (Tracer.IsEnabled)
            {
                Tracer.Trace(TRACE_MODULE.COMMUNICATION, TRACE_LEVEL.ALWAYS, 
                             "Channel: OnDisconnectResponse " + CInfo.OriginInvokeId);
            }
            // The converter builds the response from the outcome and the link info, and the child
            // receives it under OriginInvokeId.
            CInfo.Callback.OnDisconnectResponse(CInfo.OriginInvokeId, 
                                                XMLConverter.ConvertDisconnectResponse(bResult, CInfo));
            return true;
        }

        /// <summary>
        /// Reports only the one-argument scan; FDT 1.2 scans are tracked separately and are not
        /// reflected here.
        /// </summary>
        public bool IsScanning()
        {
            return m_strScanActive != null && m_strScanActive != String.Empty;
        }

        /// <summary>
        /// Target of m_AsyncTransactionDelegate; BeginInvoke calls it with the invoke id and frame
        /// from TransactionRequest.
        /// </summary>
        private bool PerformTransactionRequest(string invokeId, string fieldbusFrame)
        {
            return HandleIFdtCommunication_TransactionRequest(invokeId, fieldbusFrame);
        }

        private bool PerformAsyncConnectRequest(string invokeId, string fieldbusFrame)
        {
            return HandleIFdtCommunication_TransactionRequest(invokeId, fieldbusFrame);
        }

        /// <summary>
        /// Raises the scan response for the currently recorded id, then clears it so a new scan can
        /// start. ScanRequest also calls it to answer a superseded scan.
        /// </summary>
        public virtual void OnScanResponse(string strDocument)
        {
            DTMModule.Events.OnScanResponse(m_strScanActive, strDocument);
            m_strScanActive = "";
        }

        // FDT 1.2 IFdtChannelScan
        public virtual bool IFdtChannelScanOnScanResponse(string strDocument)
        {
            // Takes and clears the pending FDT 1.2 id in one locked step, so each scan is answered
            // at most once. With no scan pending it returns false and raises nothing.
            bool bRetval = false;
            String strInvokeId = "";

            lock (m_IFdtChannelScanInvokeIdLock)
            {
                strInvokeId = m_IFdtChannelScanInvokeId;
                m_IFdtChannelScanInvokeId = "";
            }
            if (strInvokeId != "")
            {
                // Raised outside the lock, so event handlers never run while the lock is held.
                IFdtChannelScanOnScanResponse(strInvokeId, strDocument);
                bRetval = true;
            }
            return bRetval;
        }

        // FDT 1.2 IFdtChannelScan
        private void IFdtChannelScanOnScanResponse(string invokeid, string strDocument)
        {
            // Both the normal response and the superseded-scan answer in ScanRequest arrive here.
            DTMModule.ScanEvents.OnScanResponse(invokeid, strDocument);
        }

        /// <summary>
        /// Exposes the parked connect table; it is null after Dispose.
        /// </summary>
        public Hashtable PendingConnectRequests
        {
            get
            {
                return _PendingConnectRequests;
            }
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException if CommRef is already registered.
        /// </summary>
        protected void AddCommLink(string CommRef, BaseConnectInfo CInfo)
        {
            _ChildDTMs.Add(CommRef, CInfo);
        }

        /// <summary>
        /// Hashtable.Remove does nothing for an unknown CommRef.
        /// </summary>
        protected void RemoveCommLink(string CommRef)
        {
            _ChildDTMs.Remove(CommRef);
        }

        /// <summary>
        /// Counts registered links, returning 0 if the table is absent.
        /// </summary>
        public int NumCommLinks()
        {
            int nRetval = 0;
            if (_ChildDTMs != null)
            {
                nRetval = _ChildDTMs.Count;
            }
            return nRetval;
        }

        /// <summary>
        /// Returns the child callback for a link, or null for an unknown reference.
        /// </summary>
        protected IFdtCommunicationEvents GetCommCallback(string CommRef)
        {
            if (_ChildDTMs.Contains(CommRef))
            {
                return ((BaseConnectInfo)_ChildDTMs[CommRef]).Callback;
            }
            return null;
        }

        /// <summary>
        /// Returns the stored link info, or null for an unknown reference; the disconnect and abort
        /// hooks use the null case to reject the frame.
        /// </summary>
        protected BaseConnectInfo GetCommInfo(string CommRef)
        {
            if (_ChildDTMs.Contains(CommRef))
            {
                return (BaseConnectInfo)_ChildDTMs[CommRef];
            }
            return null;
        }

        /// <summary>
        /// Iterates a clone so Handle_AbortCommLink may change _ChildDTMs during the loop. Each
        /// link's hook exception is traced and the loop continues, and the child is sent OnAbort
        /// with its CommRef even when the hook threw. All links are dropped afterwards.
        /// </summary>
        public void AbortAllCommLinks()
        {
            Hashtable table = (Hashtable)_ChildDTMs.Clone();
            BaseConnectInfo cInfo;
            foreach (DictionaryEntry entry in table)
            {
                cInfo = (BaseConnectInfo)entry.Value;
                try
                {
                    this.Handle_AbortCommLink((String)entry.Key, cInfo);
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.CHANNEL, e);
                }
                cInfo.Callback.OnAbort((String)entry.Key);
            }
            table.Clear();
            _ChildDTMs.Clear();
        }

        /// <summary>
        /// Per-link abort hook called by AbortAllCommLinks before the child is notified; the
        /// default does nothing.
        /// </summary>
        public virtual void Handle_AbortCommLink(String strCommRef, BaseConnectInfo CInfo)
        {
        }

        /// <summary>
        /// Read access to the converter; assignment goes through SetXMLConverter so component setup
        /// and release stay paired.
        /// </summary>
        public CWBaseXMLConverter XMLConverter
        {
            get
            {
                return _XMLConverter;
            }
        }

        /// <summary>
        /// Write-only. It releases the current converter's components before replacing it and
        /// initializes the new one with this channel. Assigning null only releases the old one.
        /// </summary>
        protected CWBaseXMLConverter SetXMLConverter
        {
            set
            {
                if (_XMLConverter != null)
                {
                    _XMLConverter.ReleaseComponents();
                }
                _XMLConverter = value;
                if (_XMLConverter != null)
                {
                    _XMLConverter.InitializeComponents(null, this);
                }
            }
        }

        /// <summary>
        /// Transaction callback defaults: connect, disconnect and abort report false, and the
        /// response and state-change notifications do nothing unless overridden.
        /// </summary>
        public virtual bool OnConnectResponse(BaseTransactionInfo TInfo)
        {
            return false;
        }

        public virtual void OnTransactionResponse(BaseTransactionInfo TInfo)
        {
        }

        public virtual void OnTransactionBlockStateChange(TransactionBlock TBlock, 
                                                          CWBaseDefinitions.TBLOCK_STATE blockState)
        {
        }

        public virtual bool OnDisconnectResponse(BaseTransactionInfo TInfo)
        {
            return false;
        }

        public virtual bool OnAbort(BaseTransactionInfo TInfo)
        {
            return false;
        }

        /// <summary>
        /// Case-insensitive membership test against the constructor's protocol list: "hart" matches
        /// "HART". An empty list always gives false.
        /// </summary>
        public bool SupportsProtocol(string strProtocolId)
        {
            bool bRetVal = false;
            strProtocolId = strProtocolId.ToUpper();
            foreach (string protocol in _SupportedProtocols)
            {
                if (strProtocolId == protocol.ToUpper())
                {
                    bRetVal = true;
                    break;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Builds a protocol document with a single bus category. Unlike GetSupportedProtocols, the
        /// category carries no CommunicationTypeEntry.
        /// </summary>
        public static void BuildDTMSupportedProtocolFrame(string strBusCategory,
                                                          ref string strSupportedProtocol)
        {
            strSupportedProtocol = "<?xml version=\"1.0\"?>" +
                "<FDT xmlns=\"x-schema:DTMProtocolsSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" +
                "<fdt:BusCategories>" +
                "<fdt:BusCategory busCategory=\"" +
                strBusCategory +
                "\"/>" +
                "</fdt:BusCategories>" +
                "</FDT>";
        }
        // FDT 1.2 IFdtChannelScan
        public bool ScanRequest(string invokeId, string request)
        {
            // FDT 1.2 scan: accepted only in communication-set, going-online, online-validating or
            // online states, with no CONFIGURED exception. The new id replaces the old one in a
            // single locked step. A superseded id is answered with an empty FDT document, then the
            // hook runs. If the hook refuses or throws, the id is cleared. For example, a call
            // while CONFIGURED is traced and returns false without touching the stored id.
            bool bRetval = false;

            if ((DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.COMMUNICATIONSET) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.GOINGONLINE) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE_VALIDATING) ||
                (DTMModule.CurrentState == CWBaseDefinitions.FDT_STATE.ONLINE))
            {
                String strOldInvokeId = "";

                lock (m_IFdtChannelScanInvokeIdLock)
                {
                    strOldInvokeId = m_IFdtChannelScanInvokeId;
                    m_IFdtChannelScanInvokeId = invokeId;
                }
            
                // The superseded scan is answered outside the lock, using the id captured during
                // the swap.
                if (strOldInvokeId != "")
                {
                    if (Tracer.IsEnabled)
                    {
                        Tracer.Error(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "IFdtChannelScan->ScanRequest by Frame, while old request was not responded!");
                        Tracer.Trace(TRACE_MODULE.FDT, TRACE_LEVEL.ALWAYS, "Old ScanRequest discarded!");
                    }
                    //Send an empty document to answer the discarded request
                    this.IFdtChannelScanOnScanResponse(strOldInvokeId,
                                                       "<?xml version=\"1.0\" ?>" +
                                                       "<FDT></FDT>");
                }
                try
                {
                    bRetval = HandleIFdtChannelScan_ScanRequest(invokeId, request);
                }
                catch (Exception e)
                {
                    Tracer.Exception(TRACE_MODULE.FDT, e);
                }
                if (!bRetval)
                {
                    // Cleared under the lock so the response path never sees a half-updated id.
                    lock (m_IFdtChannelScanInvokeIdLock)
                    {
                        m_IFdtChannelScanInvokeId = "";
                    }
                }
            }
            else
            {
                if (Tracer.IsEnabled)
                {
                    Tracer.Error(TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "ScanRequest rejected due to wrong FDT state");
                }
            }
            return bRetval;
        }
        // FDT 1.2 IFdtChannelScan
        public bool CancelAction(string invokeId)
        {
            // Passes the cancel to the hook only when invokeId is non-empty and matches the
            // current FDT 1.2 scan; any other id gives false. The recorded id is not cleared here,
            // so a later scan response still reports it.
            bool bRetval = false;

            if (invokeId != "" && invokeId == m_IFdtChannelScanInvokeId)
            {
                bRetval = HandleIFdtChannelScan_CancelAction(invokeId);
            }
            return bRetval;
        }

#endregion
    }
}
