/*
 * Drives fieldbus devices through static CFFNIFB calls for jobs handed to StartJob.
 * ConnectInterface runs first: it opens a session and a link, whose descriptor the scan, identify
 * and device-open calls use, and starts a live-list thread on that link. StartJob dispatches on
 * the exact job type and, for transaction jobs, on the transaction type. An initiate adds an entry
 * to _htCommunicationData and opens the physical device and VFD; reads, writes and
 * object-description requests find that entry by communication reference, and abort or disconnect
 * close and drop it. PrepareToDisconnectInterface asks the live-list thread to stop, and
 * StopComputeThreadResponse then closes link and session.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using CyleNor;
using DorbeDor;
using MineLinDTM.LiveList;
using Common;
using System.Reflection.Emit;

namespace MineLinDTM
{
	/// <summary>
	/// An instance owns at most one session and one link descriptor at a time, because
	/// OpenInterfaceSession closes the previous ones before opening new descriptors.
	/// </summary>
	[ComVisible(false)]
	public class CFFController : IController
	{
        #region constants and readonly

        private const int _ciMaxNiInterfaces = 5;
        private const int _ciNiBufferLength = 255;
        private const string _cstrDeviceTypeH1 = "h1Device";
        private const int _ciTagSize = 32;
        //Percentages for progress bar
        private const int _ciZeroPercent = 0;
        /// <summary>
        /// ScanInterface reports 0 when it starts and 10 once the device list is read. It spreads
        /// the remaining 90 points evenly over the listed devices and ends with 100.
        /// </summary>
        private const int _ciTenPercent = 10;
        private const int _ciNinetyPercent = 90;
        //label scan
        private const string _strDianavLocScope = "CODE_RESOURCE";
        private const string _strLabelScanError = "ScanError";
        private const string _strLabelInterfaceError = "InterfaceError";
        //Block type used within the Scan
        private const int _ciFuntionBlock = 0x01;
        private const int _ciTransducerBlock = 0x02;
        private const int _ciResourceBlock = 0x04;
        private const int _ciUnknownBlock = 0x00;
        //DD Variable-Names to identify device
        private const string _cstrDevTypeDDName = "DEV_TYPE";
        private const string _cstrDevRefDDName = "DEV_REV";
        private const string _cstrDDRefDDName = "DD_REV";
        private const string _cstrManufacIdDDName = "MANUFAC_ID";

	    #endregion

        #region private variables

        /// <summary>
        /// Set by the constructor and cleared by ReleaseComponents. It gives access to BOModule and
        /// DTMModule and to the disconnect and abort queues.
        /// </summary>
        private CFFDriverComm _CommModule;
		/// <summary>
		/// Job most recently passed to StartJob; it also serves as the lock object while that job
		/// runs.
		/// </summary>
		private ICommonJob _CurrentJob = null;

		/// <summary>
		/// Open-device table keyed by communication reference string. Each CFFCommunicationData
		/// value holds the device and VFD tags and the connect communication reference it belongs
		/// to. It also holds the NIDeviceID and NIVfdID handles, which are 0 while not open.
		/// </summary>
		private CCaseInsensitiveStringHashtable _htCommunicationData;
        /// <summary>
        /// Last interface name passed to OpenInterfaceSession, kept even when opening fails.
        /// </summary>
        private string _strNiInterface = "";
		/// <summary>
		/// Created on each successful ConnectInterface; PrepareToDisconnectInterface only acts when
		/// it is non-null.
		/// </summary>
		private CFFLiveListThread _LiveListCtrl = null;
        /// <summary>
        /// Descriptors returned by nifOpenSession and nifOpenLink; 0 means not open, which
        /// OpenInterfaceSession and DisconnectInterface test before closing.
        /// </summary>
        private int _iSessionDescriptor;
        private int _iLinkDescriptor;

        #endregion

		#region Constructors

		/// <summary>
		/// The argument must be a CFFDriverComm, otherwise the cast throws InvalidCastException.
		/// The open-device table starts empty.
		/// </summary>
		internal CFFController(CWBaseCommunicationComm CommModule)
		{
            _CommModule = (CFFDriverComm)CommModule;
            _htCommunicationData = new CCaseInsensitiveStringHashtable();
		}

		#endregion

		#region properties

		/// <summary>
		/// StartJob overwrites this with every non-null job; ReleaseComponents releases and clears
		/// it.
		/// </summary>
		internal ICommonJob CurrentJob
		{
			get { return _CurrentJob; }
			set { _CurrentJob = value; }
		}

		internal CFFDriverComm CommModule
		{
			get { return _CommModule; }
		}

		#endregion

		#region IController Members

		/// <summary>
		/// Releases the current job first and then drops the comm module. Methods that reach
		/// through _CommModule, such as ConnectInterface or ScanInterface, throw
		/// NullReferenceException afterwards.
		/// </summary>
		public void ReleaseComponents()
		{
            if (_CurrentJob != null)
            {
                _CurrentJob.ReleaseComponents();
                _CurrentJob = null;
            }
            _CommModule = null;
		}

		/// <summary>
		/// Runs the job synchronously on the caller's thread and returns false only when it cannot
		/// handle it. That covers a null job, a job type other than the four standard driver types,
		/// a transaction job without a protocol generator, or a transaction type with no case
		/// below. Types are compared with GetType(), so a class derived from one of these types is
		/// not handled. A handled job ends as FinishedSuccess or FinishedError, while ErrorCode
		/// carries the status of the device call. An unsupported non-null job keeps the Running
		/// state.
		/// </summary>
		public bool StartJob(ICommonJob Job)
		{
			// ... and handle the work ...
			bool bJobSupported = true;

			if(Job != null)
			{
				_CurrentJob = Job;

				// handle the common Jobs like Connect/Disconnect, Scan
				lock (_CurrentJob)
				{
					// Holding the job's own monitor means another thread locking the same job
					// waits until the job has reached its final state.
					_CurrentJob.JobState = enumJobState.Running;

					//##################################
					//#	check if this is a stddriver job
					//#	(these jobs shall be handled by any derived class, that's why the
					//#	common jobs will be handled only for std jobs)
					//##################################
					if(_CurrentJob.GetType() == typeof(CStdDriverTransactionJob))
					{
						//Get the ProtocolGenerator
						if(((CStdDriverTransactionJob)_CurrentJob).ProtocolGenerator!=null)
						{
                            // The generator must be a CFFProtocolGenerator, otherwise the cast
                            // throws. Its fields carry the inputs of each transaction, and some
                            // cases write results back into it.
                            CFFProtocolGenerator cffProtocolGenerator = (CFFProtocolGenerator)((CStdDriverTransactionJob)_CurrentJob).ProtocolGenerator;
							//now check the types and call the respective function
							switch(cffProtocolGenerator.FFTransactionType)
							{
								//##################################
								//#	Identify
								//##################################
                                case CFFProtocolGenerator.FF_TRANSACTION_TYPE.SM_IDENTIFY:
								{
                                    string pdTag;
                                    string deviceID;
								    // The found tag and device ID are copied into the generator
								    // even on failure, when both are empty strings. JobState
								    // becomes FinishedSuccess whatever tmpErrorCode is, so the
								    // caller must look at ErrorCode.
								    int tmpErrorCode = IdentifyDevice(cffProtocolGenerator.NodeID,out pdTag, out deviceID);
                                    cffProtocolGenerator.DeviceTag = pdTag;
								    cffProtocolGenerator.DeviceID = deviceID;

								    //set the errorCode of the job
									_CurrentJob.ErrorCode = tmpErrorCode;

									//after successfull evaluation of the response, send JobResult
									_CurrentJob.JobState = enumJobState.FinishedSuccess;
									break;
								}
                                //##################################
                                //#	getOD
                                //##################################
                                case CFFProtocolGenerator.FF_TRANSACTION_TYPE.FMS_GETOD:
                                    {
                                        // A communication reference that was never initiated, or
                                        // that has a null entry, ends the job as FinishedError
                                        // without a device call and without touching ErrorCode.
                                        if (_htCommunicationData.Contains(cffProtocolGenerator.CommunicationReference))
                                        {
                                            if (_htCommunicationData[cffProtocolGenerator.CommunicationReference] != null)
                                            {
                                                CFFCommunicationData commData = (CFFCommunicationData)_htCommunicationData[cffProtocolGenerator.CommunicationReference];
                                                // Copies the connect reference stored at initiate
                                                // time back into the generator, as the abort, read
                                                // and write cases also do.
                                                cffProtocolGenerator.ConnectCommunicationReference = commData.ConnectCommRef;
                                                //this job will be handled by the controller
                                                byte[] resultBuffer;
                                                // GetOD uses the VFD handle that OpenDevice stored
                                                // for this reference. DataResponse is set even when
                                                // the call fails; on GetOD's own -46 paths it is an
                                                // empty array.
                                                int tmpErrorCode = GetOD(cffProtocolGenerator.CommunicationReference, cffProtocolGenerator.Index, cffProtocolGenerator.AllAttributes, cffProtocolGenerator.StartFlag, out resultBuffer);

                                                //now after this works, the resultBuffer must be set in the job
                                                ((CStdDriverTransactionJob)_CurrentJob).DataResponse = resultBuffer;

                                                //set the errorCode of the job
                                                _CurrentJob.ErrorCode = tmpErrorCode;

                                                //after successfull evaluation of the response, send JobResult
                                                _CurrentJob.JobState = enumJobState.FinishedSuccess;
                                            }
                                            else
                                            {
                                                //job is not supported
                                                _CurrentJob.JobState = enumJobState.FinishedError;
                                            }
                                        }
                                        else
                                        {
                                            //job is not supported
                                            _CurrentJob.JobState = enumJobState.FinishedError;
                                        }
                                        break;
                                    }
								//##################################
								//#	Initiate
								//##################################
                                case CFFProtocolGenerator.FF_TRANSACTION_TYPE.FF_INITIATE:
                                    //##################################
                                    //#	Initiate
                                    //##################################
                                    if (!_htCommunicationData.ContainsKey(cffProtocolGenerator.CommunicationReference))
                                    {
                                        // An existing entry for this reference is kept unchanged,
                                        // tags and connect reference included. A repeated initiate
                                        // therefore reopens the device with the tags given the
                                        // first time.
                                        CFFCommunicationData commData = new CFFCommunicationData(cffProtocolGenerator.CommunicationReference,
                                            cffProtocolGenerator.DeviceTag, cffProtocolGenerator.VfdTag, CFFController._ciZeroPercent);
                                        commData.ConnectCommRef = cffProtocolGenerator.ConnectCommunicationReference;
                                        //the respective device is not yet open, so add it.
                                        _htCommunicationData.Add(cffProtocolGenerator.CommunicationReference, commData);
                                    }

                                    {
                                        //now open the device
                                        int tmpErrorCode = OpenDevice(cffProtocolGenerator.CommunicationReference);

                                        //set the errorCode of the job
                                        _CurrentJob.ErrorCode = tmpErrorCode;

                                        //after successfull evaluation of the response, send JobResult
                                        _CurrentJob.JobState = enumJobState.FinishedSuccess;
                                    }
                                    break;
								//##################################
								//#	close
								//##################################
                                case CFFProtocolGenerator.FF_TRANSACTION_TYPE.FMS_ABORT:
                                    if (_htCommunicationData.Contains(cffProtocolGenerator.CommunicationReference))
                                    {
                                        if (_htCommunicationData[cffProtocolGenerator.CommunicationReference] != null)
                                        {
                                            CFFCommunicationData commData = (CFFCommunicationData)_htCommunicationData[cffProtocolGenerator.CommunicationReference];
                                            cffProtocolGenerator.ConnectCommunicationReference = commData.ConnectCommRef;
                                            //now close the device
                                            int tmpErrorCode = CloseDevice(cffProtocolGenerator.CommunicationReference);

                                            // The entry is removed whatever status CloseDevice
                                            // returned. A later read or write on the same
                                            // reference then finishes with FinishedError until the
                                            // reference is initiated again.
                                            _htCommunicationData.Remove(cffProtocolGenerator.CommunicationReference);
                                            //set the errorCode of the job
                                            _CurrentJob.ErrorCode = tmpErrorCode;

                                            //after successfull evaluation of the response, send JobResult
                                            _CurrentJob.JobState = enumJobState.FinishedSuccess;
                                        }
                                        else
                                        {
                                            //job is not supported
                                            _CurrentJob.JobState = enumJobState.FinishedError;
                                        }
                                    }
                                    else
                                    {
                                        //job is not supported
                                        _CurrentJob.JobState = enumJobState.FinishedError;
                                    }
                                    break;
								//##################################
								//#	Read VFD and Communication Test
								//##################################
                                case CFFProtocolGenerator.FF_TRANSACTION_TYPE.FMS_READ:
                                    if (_htCommunicationData.Contains(cffProtocolGenerator.CommunicationReference))
                                    {
                                        if (_htCommunicationData[cffProtocolGenerator.CommunicationReference] != null)
                                        {
                                            CFFCommunicationData commData = (CFFCommunicationData)_htCommunicationData[cffProtocolGenerator.CommunicationReference];
                                            cffProtocolGenerator.ConnectCommunicationReference = commData.ConnectCommRef;
                                            //this job will be handled by the controller
                                            byte[] resultArray;
                                            int tmpErrorCode;

                                            // UseSubIndex chooses between a whole-object read and
                                            // a sub-element read. Either way the result array
                                            // becomes DataResponse and the state is
                                            // FinishedSuccess even if the read failed.
                                            if (cffProtocolGenerator.UseSubIndex)
                                            {
                                                tmpErrorCode = ReadSubIndex(cffProtocolGenerator.CommunicationReference, cffProtocolGenerator.Index,
                                                    cffProtocolGenerator.SubIndex, out resultArray);
                                            }
                                            else
                                            {
                                                tmpErrorCode = ReadIndex(cffProtocolGenerator.CommunicationReference,
                                                    cffProtocolGenerator.Index, out resultArray);
                                            }

                                            //now after this works, the resultBuffer must be set in the job
                                            ((CStdDriverTransactionJob)_CurrentJob).DataResponse = resultArray;

                                            //set the errorCode of the job
                                            _CurrentJob.ErrorCode = tmpErrorCode;

                                            //after successfull evaluation of the response, send JobResult
                                            _CurrentJob.JobState = enumJobState.FinishedSuccess;
                                        }
                                        else
                                        {
                                            //job is not supported
                                            _CurrentJob.JobState = enumJobState.FinishedError;
                                        }
                                    }
                                    else
                                    {
                                        //job is not supported
                                        _CurrentJob.JobState = enumJobState.FinishedError;
                                    }
                                    break;
								//##################################
								//#	Write VFD and Communication Test
								//##################################
                                case CFFProtocolGenerator.FF_TRANSACTION_TYPE.FMS_WRITE:
                                    if (_htCommunicationData.Contains(cffProtocolGenerator.CommunicationReference))
                                    {
                                        if (_htCommunicationData[cffProtocolGenerator.CommunicationReference] != null)
                                        {
                                            CFFCommunicationData commData = (CFFCommunicationData)_htCommunicationData[cffProtocolGenerator.CommunicationReference];
                                            cffProtocolGenerator.ConnectCommunicationReference = commData.ConnectCommRef;
                                            //this job will be handled by the controller
                                            byte[] dataRequest = ((CStdDriverTransactionJob)_CurrentJob).DataRequest;
                                            int tmpErrorCode;

                                            if (cffProtocolGenerator.UseSubIndex)
                                            {
                                                // DataRequest must be non-null here, because its
                                                // Length is read before the write is made.
                                                tmpErrorCode = WriteSubIndex(cffProtocolGenerator.CommunicationReference, cffProtocolGenerator.Index, cffProtocolGenerator.SubIndex, dataRequest, (byte)dataRequest.Length);
                                            }
                                            else
                                            {
                                                tmpErrorCode = WriteIndex(cffProtocolGenerator.CommunicationReference, cffProtocolGenerator.Index, dataRequest, (byte)dataRequest.Length);
                                            }

                                            //set the errorCode of the job
                                            _CurrentJob.ErrorCode = tmpErrorCode;

                                            //after successfull evaluation of the response, send JobResult
                                            _CurrentJob.JobState = enumJobState.FinishedSuccess;
                                        }
                                        else
                                        {
                                            //job is not supported
                                            _CurrentJob.JobState = enumJobState.FinishedError;
                                        }
                                    }
                                    else
                                    {
                                        //job is not supported
                                        _CurrentJob.JobState = enumJobState.FinishedError;
                                    }
                                    break;

                                //##################################
								//#	notSupported
								//##################################
								default:
									bJobSupported = false;
									break;
							}
						}
						else
						{
							bJobSupported = false;
						}
					}
					//##################################
					//#	connect-job
					//##################################
					else if(_CurrentJob.GetType() == typeof(CStdDriverConnectJob))
					{
						//now do the work ....
						_CurrentJob.JobState = enumJobState.FinishedSuccess;
					}
						//##################################
						//#	disconnect-job
						//##################################
					else if(_CurrentJob.GetType() == typeof(CStdDriverDisconnectJob))
					{
                        // Closes every open device whose ConnectCommRef equals the job's CommRef,
                        // then removes those entries. Removal is left to
                        // RemoveAllFFinitiateCommRef because CloseDevice only zeroes handle
                        // fields, which this enumeration tolerates. Removing keys during the
                        // enumeration would throw.
                        string commRef="";

                        //first loop over all physical devices with CommRef
                        foreach (DictionaryEntry devicecomm in _htCommunicationData)
                        {
                            if (devicecomm.Value is CFFCommunicationData)
                            {
                                if (((CFFCommunicationData)devicecomm.Value).ConnectCommRef ==
                                    ((CStdDriverDisconnectJob) _CurrentJob).CommRef)
                                {
                                    commRef = (string) devicecomm.Key;
                                    CloseDevice(commRef);
                                }
                            }
                        }

						//####
						//remove all stored ffInitiateCommref
                        RemoveAllFFinitiateCommRef(((CStdDriverDisconnectJob)_CurrentJob).CommRef);
                        //now do the work ....
						_CurrentJob.JobState = enumJobState.FinishedSuccess;

					}
						//##################################
						//#	scan-job
						//##################################
					else if(_CurrentJob.GetType() == typeof(CStdDriverScanJob))
					{
						ArrayList resultArray;

						// The scan status is not copied to ErrorCode. A failed scan shows a
						// message box inside ScanInterface, and the job still finishes as
						// FinishedSuccess with an empty or partial list.
						int tmpErrorCode = ScanInterface(out resultArray);

						((CStdDriverScanJob)_CurrentJob).ResponseData = resultArray;
                        

                        //jobstate,because everything works
                        _CurrentJob.JobState = enumJobState.FinishedSuccess;
					}
					else
					{
						bJobSupported = false;
					}
				}
			}
				//##################################
				//#	job not supported
				//##################################
			else
			{
				bJobSupported = false;
			}

			// ... and finally return the value
			return bJobSupported;
		}

		/// <summary>
		/// Always refuses, so a running job cannot be cancelled through this controller.
		/// </summary>
		public bool CancelJob(ICommonJob Job)
		{
			//##########
			//#	currently the job cancelling is not supported
			//##########
            return false;
    
		}

        /// <summary>
        /// Always reports success without any action on the interface or the current job.
        /// </summary>
        public bool OnAbort()
		{
			return true;
		}

		#endregion

		#region connect and disconnect

		/// <summary>
		/// Opens session and link on the chosen interface. Only when the final link open returns 0
		/// does it start a new live-list thread on the new link descriptor and return true.
		/// </summary>
		internal bool ConnectInterface()
		{
			bool ret = false;
            // A byte from the offline dataset indexes interfaceNames and must lie inside that
            // array's bounds. A null array leaves the interface name empty.
            int iNiInterfaceUsed = _CommModule.BOModule.GetObject(CWBaseDefinitions.DATASET.OFFLINE, 13).Byte;
			string niInterface = "";
            if (((CFFDriverBO)_CommModule.BOModule).interfaceNames != null)
            {
                niInterface = ((CFFDriverBO) _CommModule.BOModule).interfaceNames[iNiInterfaceUsed];
            }
            if (OpenInterfaceSession(niInterface) == 0)
			{
                ret = true;
				_LiveListCtrl = new CFFLiveListThread();
				_LiveListCtrl.StartLiveListThread(this, _iLinkDescriptor);
			}

			return ret;
		}

		/// <summary>
		/// Only asks the live-list thread to stop, and returns true if one exists. Session and link
		/// stay open until StopComputeThreadResponse runs.
		/// </summary>
		internal bool PrepareToDisconnectInterface()
		{
			bool ret = false;
			if (_LiveListCtrl != null)
			{
				_LiveListCtrl.StopComputeThreadRequest();
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// Both descriptors end as 0 whether the close succeeds or throws. A second call, or a
		/// later OpenInterfaceSession, then finds nothing left to close.
		/// </summary>
		private void DisconnectInterface()
		{
            try // for safety, even if we get no error it could occur
            {
                // The link is closed before the session that owns it; the descriptor is cleared
                // after the close and on an exception.
                if (_iLinkDescriptor != 0)
                {
                    CFFNIFB.nifClose(_iLinkDescriptor);
                    _iLinkDescriptor = 0;
                }
            }
            catch
            {
                _iLinkDescriptor = 0;
            }

            try // for safety, even if we get no error it could occur
            {
                if (_iSessionDescriptor != 0)
                {
                    CFFNIFB.nifClose(_iSessionDescriptor);
                    _iSessionDescriptor = 0;
                }
            }
            catch
            {
                _iSessionDescriptor = 0;
            }

		}

		/// <summary>
		/// The descriptors are closed before the disconnect response is enqueued, so whoever
		/// handles that response finds the interface already closed.
		/// </summary>
		internal void StopComputeThreadResponse()
		{
			DisconnectInterface();
			_CommModule.EnqueueDisconnectResponse();
            
		}

		#endregion

		#region interface methods

        /// <summary>
        /// Lists the devices on the open link and reads identification data from each entry whose
        /// flags are 0, returning them as ScanDeviceInfo objects. Entries for which
        /// ReadOneUnkownDevice fails are left out. The status is the nifGetDeviceList result, or
        /// -46 on an exception, and both of those failures show the scan-error message box.
        /// </summary>
        private int ScanInterface(out ArrayList DevicesFoundByScan)
        {
            int errorCode = 0;
            bool ret = false;
            DevicesFoundByScan = new ArrayList();

            try // for safety, even if we get no error it could occur
            {
                _CommModule.DTMModule.Events.OnProgress("Scanning ...", 0, true);
                int deviceIterate = _ciNinetyPercent;
                CFFNIFB.nifDeviceInfo_t[] deviceList;
                short len = 0;
                errorCode = CFFNIFB.nifGetDeviceList(_iLinkDescriptor, out deviceList, ref len);
                // A failed list call skips the loop but still ends with the message box and the
                // final progress report.
                if (errorCode != 0)
                {
                    ret = true;
                }
                else
                {
                    if (deviceList.Length != 0)
                    {
                        // Worked example: with 3 devices each step is 90 / 3 = 30, giving 40, 70
                        // and 100. With 7 devices integer division gives 12, so progress runs from
                        // 22 to 94 before the final 100. An empty list skips the division and the
                        // loop.
                        deviceIterate = _ciNinetyPercent / deviceList.Length;
                    }
                    _CommModule.DTMModule.Events.OnProgress("Scanning ...", _ciTenPercent, true);
                    int deviceCont = 1;
                    foreach (CFFNIFB.nifDeviceInfo_t deviceInfo in deviceList)
                    {
                        // deviceCont counts every entry, including those skipped by the flags
                        // test, so progress still advances for them.
                        _CommModule.DTMModule.Events.OnProgress("Scanning ...", (short)(_ciTenPercent + deviceIterate * deviceCont++), true);
                        //check only helper losses not the h1
                        if ((deviceInfo.flags == 0) )
                        {
                            LiveList.ScanDeviceInfo scanInfo;
                            //read
                            if (ReadOneUnkownDevice(deviceInfo, out scanInfo) == 0)
                            {
                                DevicesFoundByScan.Add(scanInfo);
                            }
                        }
                    }
                }
            }
            catch
            {
                // An exception part way through keeps the devices already added, so the caller can
                // receive a partial list.
                errorCode = -46;
                ret = true;
            }
            if (ret)
            {
                _CommModule.DTMModule.Dialog.FdtMessageBox(_CommModule.DTMModule.Resource.GetResourceLabel(_strDianavLocScope, _strLabelScanError),
                    CWBaseDefinitions.MSGBOXTYPE.STOP, CWBaseDefinitions.MSGBOXBTNGROUP.OK, CWBaseDefinitions.MSGBOXBTN.OK);
            }
            // Progress is closed with 100 on every path, including the error paths.
            _CommModule.DTMModule.Events.OnProgress("Scanning ...", 100, false);

            return errorCode;
        }

        /// <summary>
        /// Opens the physical device by its tag and fills in tag, node and data-link address, then
        /// walks its VFDs. For each VFD, the first resource block is opened and its type, revisions
        /// and manufacturer ID go into a vfdIdentification. Handles are closed in reverse order of
        /// opening. The result is non-zero only when the physical device cannot be opened or its
        /// VFD list cannot be read.
        /// </summary>
        internal int ReadOneUnkownDevice(CFFNIFB.nifDeviceInfo_t deviceInfoNI, out LiveList.ScanDeviceInfo scanInfo)
        {
            int errorCode = 0;

            LiveList.ScanDeviceInfo scanDeviceInfo = new LiveList.ScanDeviceInfo();
            //open physical device
            int niPhyDevID;
            errorCode = CFFNIFB.nifOpenPhysicalDevice(_iLinkDescriptor, 0, deviceInfoNI.pdTag, out niPhyDevID);
            if (errorCode == 0)
            {
                scanDeviceInfo.deviceType = _cstrDeviceTypeH1;
                scanDeviceInfo.devID = deviceInfoNI.deviceID;
                scanDeviceInfo.nodeId = deviceInfoNI.nodeAddress;
                scanDeviceInfo.tag = deviceInfoNI.pdTag;

                //make datalink address
                scanDeviceInfo.dataLinkAddress = new LiveList.DataLinkAddress();
                // Link id and selector are fixed at 0; only the node address comes from the device
                // list.
                scanDeviceInfo.dataLinkAddress.linkId = 0;
                scanDeviceInfo.dataLinkAddress.nodeId = deviceInfoNI.nodeAddress;
                scanDeviceInfo.dataLinkAddress.selector = 0;

                scanDeviceInfo.vfdIdentifications = new ArrayList();

                //get all VFDs
                CFFNIFB.nifVFDInfo_t[] vfdList;
                // If the VFD list cannot be read, the device is closed and that status is
                // returned, so ScanInterface leaves the device out of its results.
                errorCode = CFFNIFB.nifGetVFDList(niPhyDevID, out vfdList);
                if (errorCode != 0)
                {
                    CFFNIFB.nifClose(niPhyDevID);
                }
                else
                {
                    int niVfdDevId;
                    CFFNIFB.nifBlockInfo_t[] blockInfoNI;
                    int niBlockId;
                    byte[] tmpBytes;
                    // A failure to open a VFD or its resource block, or to read its block list or
                    // identification, stops the loop, but errorCode is reset to 0 afterwards, so
                    // the device is still reported with the VFDs gathered so far.
                    foreach (CFFNIFB.nifVFDInfo_t vfdInfo in vfdList)
                    {
                        //get the block info of the vfd
                        errorCode = CFFNIFB.nifOpenVfd(niPhyDevID, vfdInfo.vfdTag, out niVfdDevId);
                        if (errorCode != 0)
                        {
                            break;
                        }
                        errorCode = CFFNIFB.nifGetBlockList(niVfdDevId, _ciResourceBlock, out blockInfoNI);
                        if (errorCode != 0)
                        {
                            CFFNIFB.nifClose(niVfdDevId);
                            break;
                        }
                        // A VFD without a resource block adds nothing to vfdIdentifications; when
                        // there are several, only the first entry is read.
                        if (blockInfoNI.Length != 0)
                        {
                            LiveList.vfdIdentification vfdIdentif = new LiveList.vfdIdentification();
                            //identify the Device
                            errorCode = CFFNIFB.nifOpenBlock(niVfdDevId, blockInfoNI[0].fbTag, out niBlockId);
                            if (errorCode != 0)
                            {
                                CFFNIFB.nifClose(niVfdDevId);
                                break;
                            }
                            // Any failed read leaves errorCode non-zero; a value shorter than its
                            // type throws.
                            try
                            {
                                //get the devtype
                                errorCode = CFFNIFB.nifReadObject(niBlockId, _cstrDevTypeDDName, out tmpBytes);
                                // Worked example: on a little-endian host the bytes 0x01 0x02 are
                                // reversed to 0x02 0x01, which ToUInt16 reads as 0x0102, or 258.
                                SetByteOrder(ref tmpBytes);
                                vfdIdentif.devType = BitConverter.ToUInt16(tmpBytes, 0);
                                //get the device rev
                                errorCode |= CFFNIFB.nifReadObject(niBlockId, _cstrDevRefDDName, out tmpBytes);
                                // Revisions take only the first byte of the returned value, with
                                // no byte reversal.
                                vfdIdentif.deviceRevision = tmpBytes[0];
                                //get the ddRev
                                errorCode |= CFFNIFB.nifReadObject(niBlockId, _cstrDDRefDDName, out tmpBytes);
                                vfdIdentif.ddRevision = tmpBytes[0];
                                //get the ManufId
                                errorCode |= CFFNIFB.nifReadObject(niBlockId, _cstrManufacIdDDName, out tmpBytes);
                                SetByteOrder(ref tmpBytes);
                                vfdIdentif.manufacturerId = BitConverter.ToUInt32(tmpBytes, 0);
                            }
                            catch
                            {
                                errorCode = -47;
                            }
                            vfdIdentif.nodeId = deviceInfoNI.nodeAddress;
                            vfdIdentif.vfdTag = vfdInfo.vfdTag;
                            // The block handle is closed before the error check, so it is released
                            // after both a good read and a failed one.
                            CFFNIFB.nifClose(niBlockId);
                            if (errorCode != 0)
                            {
                                CFFNIFB.nifClose(niVfdDevId);
                                break;
                            }
                            // A VFD is added only when all four reads returned 0 and no exception
                            // occurred.
                            scanDeviceInfo.vfdIdentifications.Add(vfdIdentif);
                        }
                        CFFNIFB.nifClose(niVfdDevId);
                    }
                    //close device
                    CFFNIFB.nifClose(niPhyDevID);
                    errorCode = 0;
                }
            }

            // scanInfo is assigned on every path; when the physical device cannot be opened, it is
            // a freshly constructed ScanDeviceInfo.
            scanInfo = scanDeviceInfo;
            return errorCode;
        }

        /// <summary>
        /// Passes the tag unchanged to the comm module's abort queue.
        /// </summary>
        internal void LostOneDevice(string DeviceTag)
        {
            _CommModule.EnqueueOnAbort(DeviceTag);
        }

        /// <summary>
        /// Searches the link's device list for an entry with the given node address and returns its
        /// tag and device ID. Returns 0 when it is found and -2 otherwise. The -2 also replaces a
        /// failed list call or the -46 of an exception. For example, a list call returning 5 skips
        /// the loop and yields -2.
        /// </summary>
        private int IdentifyDevice(int nodeID,out string pdTag, out string deviceID)
        {
            int ret = 0; //assume successful
            pdTag = "";
            deviceID = "";
            bool bNotFound = false;
            try // for safety, even if we get no error it could occur
            {
                CFFNIFB.nifDeviceInfo_t[] deviceList;
                short len = 0;
                ret = CFFNIFB.nifGetDeviceList(_iLinkDescriptor, out deviceList, ref len);

                if (ret == 0)
                {
                    foreach (CFFNIFB.nifDeviceInfo_t deviceInfo in deviceList)
                    {
                        // There is no break, so if several entries share the node address the last
                        // one wins.
                        if (deviceInfo.nodeAddress == nodeID)
                        {
                            //found it !
                            pdTag = deviceInfo.pdTag;
                            deviceID = deviceInfo.deviceID;
                            bNotFound = true;
                        }
                    }
                }
            }
            catch
            {
                ret = -46;
            }
            if (!bNotFound)
            {
                ret = -2; // devcice not found, so no success
            }

            return ret;
        }

        /// <summary>
        /// Requests the object description of one index on the VFD handle that OpenDevice stored
        /// for commRef. It returns -46 when the reference is absent, when its entry is not
        /// CFFCommunicationData, or when the call throws.
        /// </summary>
        private int GetOD(string commRef, int Index, string AllAttributes, string StartFlag, out byte[] resultBuffer)
        {
            int ret = 0; //assume successful
            resultBuffer = new byte[0];
            resultBuffer.Initialize();

            if (_htCommunicationData.Contains(commRef))
            {
                if (_htCommunicationData[commRef] is CFFCommunicationData)
                {
                    CFFCommunicationData communicationData = (CFFCommunicationData)_htCommunicationData[commRef];
                    try // for safety, even if we get no error it could occur
                    {
                        ret = CFFNIFB.nifGetObjectDescription(communicationData.NIVfdID, CFFNIFB.makeIndex(Index), out resultBuffer);
                    }
                    catch
                    {
                        ret = -46;
                    }
                }
                else
                {
                    ret = -46;
                }
            }
            else
            {
                ret = -46;
            }
            return ret;
        }

		/// <summary>
		/// Closes any previous session and opens a new one. Only if that returns 0 does it close
		/// any previous link and open link id 0 on the named interface. The return value is the
		/// status of the last call made, or -46 on an exception; close results are overwritten.
		/// </summary>
		private int OpenInterfaceSession(string niInterface)
		{
			_strNiInterface = niInterface;
			int ret = -46; //assume error (syntax?)
            try // for safety, even if we get no error it could occur
            {
                //close everything from normal to worst case. we can not have 2 sessions open
                if (_iSessionDescriptor != 0)
                {
                    ret = CFFNIFB.nifClose(_iSessionDescriptor);
                }
                // session layer
                ret = CFFNIFB.nifOpenSession(null, out _iSessionDescriptor);

                // A -13 from nifOpenSession shows the interface-error message box. The status is
                // still returned, so ConnectInterface reports failure.
                if (ret == -13)
                {
                    _CommModule.DTMModule.Dialog.FdtMessageBox(_CommModule.DTMModule.Resource.GetResourceLabel(_strDianavLocScope, _strLabelInterfaceError),
                        CWBaseDefinitions.MSGBOXTYPE.STOP, CWBaseDefinitions.MSGBOXBTNGROUP.OK, CWBaseDefinitions.MSGBOXBTN.OK);
                }

                if (ret == 0)
                {
                    if (_iLinkDescriptor != 0)
                    {
                        ret = CFFNIFB.nifClose(_iLinkDescriptor);
                    }
                    // link layer
                    short linkId;
                    linkId = 0;
                    // nifOpenLink writes the new descriptor straight into _iLinkDescriptor, which
                    // the scan, identify and device-open calls then use.
                    ret = CFFNIFB.nifOpenLink(_iSessionDescriptor, 0, niInterface, linkId, out _iLinkDescriptor);
                }
            }
            catch
            {
                ret = -46;
            }
			return ret;
		}

		/// <summary>
		/// Opens the physical device by the entry's DeviceTag, then the VFD by its VfdTag on the
		/// current link, storing each handle in the entry as soon as it exists. If the VFD open
		/// returns non-zero, NIDeviceID stays set, so CloseDevice can still release the physical
		/// device. A missing entry, a null entry or an exception, including a failed cast, gives
		/// -46.
		/// </summary>
		private int OpenDevice(string commRef)
		{
			int vfdId = 0;
			int physView_ID = 0;
			int ret = 0;
			//##############
			//#	open physical device
			//#	[device]
			//##############
            try // for safety, even if we get no error it could occur
            {
                if (_htCommunicationData.Contains(commRef))
                {
                    CFFCommunicationData communicationData = (CFFCommunicationData)_htCommunicationData[commRef];
                    if (communicationData != null)
                    {
                        ret = CFFNIFB.nifOpenPhysicalDevice(_iLinkDescriptor, 0, communicationData.DeviceTag, out physView_ID);
                        if (ret == 0)
                        {
                            communicationData.NIDeviceID = physView_ID;
                            //now that device is open open VFD
                            ret = CFFNIFB.nifOpenVfd(physView_ID, communicationData.VfdTag, out vfdId);
                            if (ret == 0)
                            {
                                communicationData.NIVfdID = vfdId;
                            }
                        }
                    }
                    else
                    {
                        ret = -46; // is the device not open
                    }
                }
                else
                {
                    ret = -46; // is the device not open
                }
            }
            catch
            {
                // On an exception, any handle opened so far is closed, VFD before physical device.
                if (vfdId != 0)
                {
                    CFFNIFB.nifClose(vfdId);
                    vfdId = 0;
                }
                if (physView_ID != 0)
                {
                    CFFNIFB.nifClose(physView_ID);
                    physView_ID = 0;
                }
                ret = -46;
            }

			return ret;
		}

        /// <summary>
        /// Closes the VFD before its physical device and zeroes each handle, so a second call for
        /// the same reference closes nothing and returns 0. When both handles are open, the
        /// returned status is that of the physical-device close. The entry itself stays in the
        /// table, and callers remove it.
        /// </summary>
        private int CloseDevice(string commRef)
        {
            int ret = 0;
			//##############
			//#	close physical device
			//#	[device]
			//##############
            try // for safety, even if we get no error it could occur
            {
                if (_htCommunicationData.Contains(commRef))
                {
                    if (_htCommunicationData[commRef] is CFFCommunicationData)
                    {
                        CFFCommunicationData communicationData = (CFFCommunicationData)_htCommunicationData[commRef];
                        if (communicationData.NIVfdID != 0)
                        {
                            ret = CFFNIFB.nifClose(communicationData.NIVfdID);
                            communicationData.NIVfdID = 0;
                        }
                        if (communicationData.NIDeviceID != 0)
                        {
                            ret = CFFNIFB.nifClose(communicationData.NIDeviceID);
                            communicationData.NIDeviceID = 0;
                        }
                    }
                    else
                    {
                        ret = -46;
                    }
                }
                else
                {
                    ret = -46;
                }
            }
            catch
            {
                ret = -46;
            }

            return ret;
        }

		/// <summary>
		/// Reads a whole object by index through the VFD handle of the entry for commRef. It
		/// returns -46 for a missing or mistyped entry or an exception, and the caller then gets
		/// the empty array set above.
		/// </summary>
		private int ReadIndex(string commRef, int parameterIndex, out byte[] resultArray)
		{
            int ret = 0;
            resultArray = new byte[0];
            resultArray.Initialize();
			if(_htCommunicationData.Contains(commRef))
			{
				if(_htCommunicationData[commRef] is CFFCommunicationData)
				{
					CFFCommunicationData communicationData = (CFFCommunicationData)_htCommunicationData[commRef];
					try // for safety, even if we get no error it could occur
					{
						ret = CFFNIFB.nifReadObject(communicationData.NIVfdID, CFFNIFB.makeIndex(parameterIndex), out resultArray);
					}
					catch
					{
						ret = -46;
					}
				}
				else
				{
					ret = -46;
				}
			}
			else
			{
				ret = -46;
			}
            return ret;
		}

        /// <summary>
        /// Uses the same lookup and error codes as ReadIndex, but addresses one sub-element built
        /// by makeIndexSubindex.
        /// </summary>
        private int ReadSubIndex(string commRef, int parameterIndex, int parameterSubIndex, out byte[] resultArray)
        {
            int ret = 0;
            resultArray = new byte[0];
            resultArray.Initialize();
            if (_htCommunicationData.Contains(commRef))
            {
                if (_htCommunicationData[commRef] is CFFCommunicationData)
                {
                    CFFCommunicationData communicationData = (CFFCommunicationData)_htCommunicationData[commRef];
                    try // for safety, even if we get no error it could occur
                    {
                        ret = CFFNIFB.nifReadObject(communicationData.NIVfdID, CFFNIFB.makeIndexSubindex(parameterIndex, parameterSubIndex), out resultArray);
 
                    }
                    catch
                    {
                        ret = -46;
                    }
                }
                else
                {
                    ret = -46;
                }
            }
            else
            {
                ret = -46;
            }
            return ret;
        }


        /// <summary>
        /// Writes writeArray to one index over the entry's VFD handle. The length argument is not
        /// handed to nifWriteObject, so the array is passed as it is.
        /// </summary>
        private int WriteIndex(string commRef, int parameterIndex, byte[] writeArray, byte length)
        {
            int ret = 0;
            if (_htCommunicationData.Contains(commRef))
            {
                if (_htCommunicationData[commRef] is CFFCommunicationData)
                {
                    CFFCommunicationData communicationData = (CFFCommunicationData)_htCommunicationData[commRef];
                    try // for safety, even if we get no error it could occur
                    {
                        ret = CFFNIFB.nifWriteObject(communicationData.NIVfdID, CFFNIFB.makeIndex(parameterIndex), writeArray);
                    }
                    catch
                    {
                        ret = -46;
                    }
                }
                else
                {
                    ret = -46;
                }
            }
            else
            {
                ret = -46;
            }
            return ret;
        }

        /// <summary>
        /// Sub-index counterpart of WriteIndex, with the same lookups and status codes and the
        /// array passed as it is.
        /// </summary>
        private int WriteSubIndex(string commRef, int parameterIndex, int parameterSubIndex, byte[] writeArray, byte length)
        {
            int ret = 0;
            if (_htCommunicationData.Contains(commRef))
            {
                if (_htCommunicationData[commRef] is CFFCommunicationData)
                {
                    CFFCommunicationData communicationData = (CFFCommunicationData)_htCommunicationData[commRef];
                    try // for safety, even if we get no error it could occur
                    {
                        ret = CFFNIFB.nifWriteObject(communicationData.NIVfdID, CFFNIFB.makeIndexSubindex(parameterIndex, parameterSubIndex), writeArray);
                    }
                    catch
                    {
                        ret = -46;
                    }
                }
                else
                {
                    ret = -46;
                }
            }
            else
            {
                ret = -46;
            }
            return ret;
        }

		/// <summary>
		/// Reverses the whole array in place, only on little-endian hosts, and leaves null
		/// unchanged. BitConverter then reads the device bytes most significant first.
		/// </summary>
		private void SetByteOrder(ref byte[] b)
		{
			if (BitConverter.IsLittleEndian && b != null)
			{
				Array.Reverse(b);
			}
		}

		/// <summary>
		/// Drops the entry for one initiate reference without closing its handles, and reports
		/// whether it existed.
		/// </summary>
		internal bool RemoveFFInitiateCommRef(string ffInitiateCommRef)
		{
			bool ret = false;
			if (_htCommunicationData.Contains(ffInitiateCommRef))
			{
				_htCommunicationData.Remove(ffInitiateCommRef);
				ret = true;
			}
			return ret;
		}

	    /// <summary>
	    /// Removes every entry that belongs to the given connect reference, without closing
	    /// handles; the disconnect job closes them first.
	    /// </summary>
	    internal void RemoveAllFFinitiateCommRef(string ConnectCommRef)
	    {
	        // Entries are removed from _htCommunicationData while the loop walks the Clone result,
	        // because a Hashtable enumerator throws when its own table changes.
	        Hashtable cloneHashTable = _htCommunicationData.Clone();
	        foreach (object htObject in cloneHashTable)
	        {
	            if (((DictionaryEntry)htObject).Value is CFFCommunicationData)
	            {
	                if (((CFFCommunicationData)((DictionaryEntry)htObject).Value).ConnectCommRef == ConnectCommRef)
	                {
	                    _htCommunicationData.Remove((string)((DictionaryEntry)htObject).Key);
	                }
	            }
	        }
        }


        /// <summary>
        /// Returns the connect reference stored for an initiate reference. It returns null when the
        /// reference is unknown or its value is not CFFCommunicationData.
        /// </summary>
        internal string GetConnectCommReference(string strCommReference)
        {
            string res = null;
            if (_htCommunicationData.Contains(strCommReference))
            {
                if (_htCommunicationData[strCommReference] is CFFCommunicationData)
                {
                    res = ((CFFCommunicationData)_htCommunicationData[strCommReference]).ConnectCommRef;
                }
            }
		    return res;
        }


        /// <summary>
        /// Collects the connect reference of every entry whose DeviceTag equals the given tag
        /// (ordinal, case-sensitive comparison), then removes those entries without closing their
        /// handles. The returned list can hold the same connect reference more than once.
        /// </summary>
        internal ArrayList GetConnectCommRefForTag(string DeviceTag)
        {
            ArrayList connectCommRefObjects = new ArrayList();
            ArrayList tempKeys = new ArrayList();
            foreach (object communDataObject in _htCommunicationData)
            {
                DictionaryEntry dictEntry = (DictionaryEntry)communDataObject;
                if (dictEntry.Value is CFFCommunicationData)
                {
                    if (((CFFCommunicationData)dictEntry.Value).DeviceTag == DeviceTag)
                    {
                        connectCommRefObjects.Add(((CFFCommunicationData)dictEntry.Value).ConnectCommRef);
                        tempKeys.Add(dictEntry.Key);
                    }
                }
            }
            // Keys are gathered in the first loop and removed here, because removing them during
            // that enumeration would throw.
            foreach (object key in tempKeys)
            {
                _htCommunicationData.Remove((string)key);
            }
            return connectCommRefObjects;
         }
        #endregion
    }
}
