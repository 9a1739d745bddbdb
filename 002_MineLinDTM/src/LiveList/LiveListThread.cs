/*
 * Two cooperating threads keep a live list of the devices on one link and publish it as an XML
 * string. CFFDeviceListThread calls CFFNIFB.nifGetDeviceList repeatedly, hands each successful
 * result to CFFLiveListThread.SetNewDeviceList, and stops after a terminate request or ten
 * failures in a row. CFFLiveListThread's worker waits on three auto-reset events and merges each
 * new list into two tables keyed by node address plus device ID, one for devices read in full and
 * one for devices still pending a read. It then reads pending devices one at a time through the
 * controller and reports devices that disappeared. After each change it rebuilds a LiveList, adds
 * names from an embedded XML catalogue, and stores the serialized string through the controller's
 * communication module.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ZenbeFen.JobManager;
using CWBaseDefinitions;
using CyleNor;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Reflection;

namespace MineLinDTM.LiveList
{
	#region class CFFDeviceListThread

    /// <summary>
    /// Polling thread that feeds device lists from the interface into one CFFLiveListThread.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)] 
	public class CFFDeviceListThread
	{
		#region Delegates

		#endregion

		#region Private Consts

		#endregion

		#region Private Variablen

        /// <summary>
        /// Every instance takes the next number from this shared counter; the number is used only
        /// to name the thread.
        /// </summary>
        private static int m_Instances = 0;
        private readonly int m_InstanceNo = m_Instances++;

		/// <summary>
		/// variable for thread handle.
		/// </summary>
        private Thread _devicelistThread;

		/// <summary>
		/// flag for terminating thread
		/// </summary>
        private bool _bTerminate = false;

		private CFFLiveListThread _livelistthread;
        private int _iLinkDescriptor;
        /// <summary>
        /// Passed by reference to every nifGetDeviceList call, so each call can update the value
        /// that the next call sends.
        /// </summary>
        private short _sRevision;
		#endregion

		#region public Methodes

		#endregion

		#region internal Methodes
		internal void StartDeviceListThread(CFFLiveListThread livelistthread, int iLinkDescriptor)
		{
			_livelistthread = livelistthread;
			_iLinkDescriptor = iLinkDescriptor;
			// Each start begins again from revision 0.
			_sRevision = 0;
			_devicelistThread = new Thread(new ThreadStart(this.ComputeThread));
            _devicelistThread.Name = "MineLinDTM[" + m_InstanceNo + "].DeviceList";
			_devicelistThread.Start();
		}

		#endregion

		#region private Methodes

		/// <summary>
		/// Polls with no delay between calls. A nonzero result adds one to the failure counter and
		/// a success resets it to 0. For example, failures on calls 1 to 6, a success on call 7 and
		/// then ten more failures end the loop only after call 17. Either way out, stop request or
		/// counter at 10, ends in StopComputeThreadResponse.
		/// </summary>
		private void ComputeThread()
		{
			int iError = 0;
			byte diTimeUsedInArrayCounter = 0;
			while (!_bTerminate && (diTimeUsedInArrayCounter < 10))
			{
				CFFNIFB.nifDeviceInfo_t[] deviceList;
				iError = CFFNIFB.nifGetDeviceList(_iLinkDescriptor, out deviceList, ref _sRevision);
				if (iError != 0)
				{
					++diTimeUsedInArrayCounter;
				}
				else
				{
					diTimeUsedInArrayCounter = 0;
					// The receiver keeps only the latest list, so a list replaced before its
					// worker runs is dropped.
					_livelistthread.SetNewDeviceList(deviceList);
				}
			}
			_livelistthread.StopComputeThreadResponse();
		}

		/// <summary>
		/// Sets a value into the thread. 
		/// </summary>
		internal void StopComputeThreadRequest()
		{
			// Takes effect only once the current nifGetDeviceList call has returned and the loop
			// condition is checked again.
			_bTerminate = true;
		}


		#endregion
	}

	#endregion

	#region class CFFLiveListThread

	/// <summary>
	/// The device tables are read and changed only on the worker thread; SetNewDeviceList,
	/// SetSyncLiveList and RemoveSyncLiveList come from other threads and share only the pending
	/// list, the sync flag and the callback, all under lock(this). StartLiveListThread creates all
	/// of this state, so it has to run before the other members.
	/// </summary>
	internal class CFFLiveListThread
	{
		#region Delegates

		#endregion

		#region Private Consts
		/// <summary>
		/// Name of the embedded catalogue that supplies manufacturer names, device names and
		/// categories.
		/// </summary>
		private const string _cstrFFDeviceListResourcePath = "MineLinDTM.Resources.FFDeviceList.xml";
		#endregion

		#region Private Variablen

        private static int m_Instances = 0;
        private readonly int m_InstanceNo = m_Instances++;

		private CFFController _ffController;
		private int _iLinkDescriptor;

		/// <summary>
		/// variable for thread handle.
		/// </summary>
		private Thread _livelistThread;
		/// <summary>
		/// flag for terminating thread
		/// </summary>
		private AutoResetEvent _livelistThreadEvent;
		/// <summary>
		/// Signalled by SetNewDeviceList after it stores a list.
		/// </summary>
		private AutoResetEvent _NewDeviceListJobEvent;
		private AutoResetEvent _SyncLiveListJobEvent;
		/// <summary>
		/// Slots follow eventArrayIdx. When several events are set at once, WaitAny returns the
		/// lowest index, so evDefault is served before SyncLiveList and SyncLiveList before
		/// NewDeviceList.
		/// </summary>
		private WaitHandle[] _eventArray;
		private enum eventArrayIdx
		{
			evDefault,
			SyncLiveList,
			NewDeviceList,
			numEvents
		}
		private enum eMaintainThread
		{
			noMaintain,
			StopThread,
			SuspendThread
		}
		/// <summary>
		/// Volatile because StopComputeThreadRequest writes it on the caller's thread while the
		/// worker reads it.
		/// </summary>
		private volatile eMaintainThread _MaintainlivelistThread;

		/// <summary>
		/// Multicast callback; it stays registered after it runs, so every later sync calls it
		/// again until RemoveSyncLiveList takes it off.
		/// </summary>
		private DelegateLiveList _SyncLiveListDelegate;

		private CFFDeviceListThread _DeviceListComputation;
		/// <summary>
		/// Latest list from the poller; the worker swaps it for null under the lock, so each list
		/// is processed once.
		/// </summary>
		private CFFNIFB.nifDeviceInfo_t[] _NewDeviceList = null;
		/// <summary>
		/// the structure reads information for unkown devices via interface
		/// asynchronously.
		/// </summary>
		private Hashtable _UnkonwDeviceList;
		/// <summary>
		/// the structure reads information for scan device via interface
		/// asynchronously.
		/// </summary>
		private Hashtable _ScanDeviceInfos;
		private ArrayList _LostDevices;
		private LiveListXmlSerializer _LiveListSerializer;
		/// <summary>
		/// Set by SetSyncLiveList and consumed by HandleSyncLiveList, both under the lock; several
		/// requests before the worker runs collapse into one sync.
		/// </summary>
		private bool _bSyncLiveListSignal;

		private CyleNor.XmlSeeker _XmlSeeker;
		#endregion

		#region public Methodes

		#endregion

		#region internal Methodes

		/// <summary>
		/// The order matters: the catalogue load can throw before any thread exists, the events are
		/// built before either thread starts, and the poller starts last so that its first
		/// SetNewDeviceList finds the events in place.
		/// </summary>
		internal void StartLiveListThread(CFFController ffController, int iLinkDescriptor)
		{
			_ffController = ffController;
			_iLinkDescriptor = iLinkDescriptor;
			_UnkonwDeviceList = new Hashtable();
			_ScanDeviceInfos = new Hashtable();
			_LostDevices = new ArrayList();
			_LiveListSerializer = new LiveListXmlSerializer();
			_bSyncLiveListSignal = false;
			string strdatasource = GetFromResources(_cstrFFDeviceListResourcePath);
			_XmlSeeker = new XmlSeeker(strdatasource);

			_MaintainlivelistThread = eMaintainThread.noMaintain;
			_livelistThreadEvent = new AutoResetEvent(false);
			_NewDeviceListJobEvent = new AutoResetEvent(false);
			_SyncLiveListJobEvent = new AutoResetEvent(false);
			_eventArray = new WaitHandle[(int)eventArrayIdx.numEvents];
			_eventArray[(int)eventArrayIdx.evDefault] = _livelistThreadEvent;
			_eventArray[(int)eventArrayIdx.NewDeviceList] = _NewDeviceListJobEvent;
			_eventArray[(int)eventArrayIdx.SyncLiveList] = _SyncLiveListJobEvent;
			_livelistThread = new Thread(new ThreadStart(this.ComputeThread));
            _livelistThread.Name = "MineLinDTM[" + m_InstanceNo + "].LiveList";
			_livelistThread.Start();

			// Gets the same link descriptor as this object.
			_DeviceListComputation = new CFFDeviceListThread();
			_DeviceListComputation.StartDeviceListThread(this, iLinkDescriptor);
		}

		/// <summary>
		/// Runs until the stop mode is seen on an evDefault wake; every other wake handles the
		/// pending work and waits again.
		/// </summary>
		private void ComputeThread()
		{
			while (true)
			{
				int iEventIndex = WaitHandle.WaitAny(_eventArray);
				switch (iEventIndex)
				{
					case (int)eventArrayIdx.numEvents:
						break;
					// evDefault is set by StopComputeThreadRequest and, after each change, by
					// ReadOneUnkownDevice and HandleNewDeviceList, so the worker keeps waking
					// while there is work.
					case (int)eventArrayIdx.evDefault:
						switch (_MaintainlivelistThread)
						{
							// Returns at once, so a new list or sync request still pending is not
							// processed.
							case eMaintainThread.StopThread:
								_ffController.StopComputeThreadResponse();
								return;
							case eMaintainThread.SuspendThread:
								HandleSyncLiveList();	//	process command
								HandleNewDeviceList();
								continue;
							case eMaintainThread.noMaintain:
								if (_UnkonwDeviceList.Count > 0)
								{
									// Reads at most one pending device per wake and leaves the
									// loop right after Remove, because changing a Hashtable during
									// foreach would make the next step of the enumerator throw. A
									// failed device is added back under the same key and tried
									// again on a later wake.
									foreach (object obj in _UnkonwDeviceList.Keys)
									{
										CFFNIFB.nifDeviceInfo_t deviceInfo = (CFFNIFB.nifDeviceInfo_t)_UnkonwDeviceList[obj];
										if (deviceInfo.flags == 0)
										{
											_UnkonwDeviceList.Remove(obj);
											// ReadOneUnkownDevice sets evDefault whether or not it
											// succeeds, so the next pending device is tried on the
											// following wake, with sync and new-list work handled
											// in between.
											if (!ReadOneUnkownDevice(deviceInfo))
											{
												_UnkonwDeviceList.Add(GetKey(deviceInfo), deviceInfo);
											}
											break;
										}
									}
								}
								HandleSyncLiveList();	//	process command
								HandleNewDeviceList();
								break;
							default:
								HandleSyncLiveList();
								HandleNewDeviceList();
								break;
						}
						break;
					case (int)eventArrayIdx.NewDeviceList:
						HandleNewDeviceList();	//	process command
						break;
					// A sync is always followed by a new-list check, so a list that arrived at the
					// same time is not left waiting.
					case (int)eventArrayIdx.SyncLiveList:
						HandleSyncLiveList();	//	process command
						HandleNewDeviceList();
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Any exception from the controller becomes -46, which matches neither accepted code. Both
		/// 0 and -28 count as read: the device goes into _ScanDeviceInfos and the live list is
		/// written again as an update. Any other code returns false so that the caller puts the
		/// device back as pending.
		/// </summary>
		private bool ReadOneUnkownDevice(CFFNIFB.nifDeviceInfo_t deviceInfo)
		{
			bool bDeviceInfoON = false;
			ScanDeviceInfo scanDeviceInfo = new ScanDeviceInfo();
			int iError;
			try // a device that leaves the link while it is read leaves empty buffers behind
			{
				iError = _ffController.ReadOneUnkownDevice(deviceInfo, out scanDeviceInfo);
			}
			catch
			{
				iError = -46;
			}
			if ((iError == 0) || (iError == -28))
			{
				_ScanDeviceInfos.Add(this.GetKey(deviceInfo), scanDeviceInfo);
				SetLiveList2XML(true);
				bDeviceInfoON = true;
			}
			// Set on every path to keep the worker cycling through pending devices.
			this._livelistThreadEvent.Set();
			return bDeviceInfoON;
		}

		/// <summary>
		/// Builds both tables again from the new list. A device already read keeps its
		/// ScanDeviceInfo, a device already pending keeps the entry stored earlier rather than the
		/// one from the new list, and a device seen for the first time becomes pending. Devices
		/// missing from the new list are reported lost, the tables are swapped in, and the list is
		/// written as new.
		/// </summary>
		private void HandleNewDeviceList()
		{
			CFFNIFB.nifDeviceInfo_t[] deviceList;
			int i = 0;
			lock (this)
			{
				deviceList = _NewDeviceList;
				_NewDeviceList = null;
			}
			if (deviceList != null)
			{
				//	refresh _ScanDeviceInfos, _UnkonwDeviceList
				Hashtable ScanDeviceInfos_New = new Hashtable();
				Hashtable UnkonwDeviceList_New = new Hashtable();
				//1. search for new 
				ArrayList deviceList_Added = new ArrayList();
				foreach (CFFNIFB.nifDeviceInfo_t device in deviceList)
				{
					// Entries with nonzero flags go into neither table. Two entries with the same
					// node address and device ID in one list would make Add throw.
					if (device.flags == 0)
					{
						if (this._ScanDeviceInfos.Contains(this.GetKey(device)))
						{
							ScanDeviceInfos_New.Add(this.GetKey(device), _ScanDeviceInfos[this.GetKey(device)]);
						}
						else if (this._UnkonwDeviceList.Contains(this.GetKey(device)))
						{
							UnkonwDeviceList_New.Add(this.GetKey(device), _UnkonwDeviceList[this.GetKey(device)]);
						}
						else
						{
							UnkonwDeviceList_New.Add(this.GetKey(device), device);
						}
					}
				}
				//2. search for lost device
				bool bLost = false;
				// bLost becomes true when a match is found and stops the scan. A device counts as
				// present when any entry in the new list has its node address, whatever that
				// entry's flags or device ID; only devices with no such address are passed to
				// LostOneDevice by tag.
				foreach (ScanDeviceInfo device in _ScanDeviceInfos.Values)
				{
					bLost = false;
					for (i = 0; (i < deviceList.GetLength(0)) && !bLost; i++)
					{
						bLost = ((deviceList[i]).nodeAddress == device.nodeId);
					}
					if (!bLost)
					{
						_ffController.LostOneDevice(device.tag);
					}
				}
				foreach (CFFNIFB.nifDeviceInfo_t device in _UnkonwDeviceList.Values)
				{
					bLost = false;
					for (i = 0; (i < deviceList.GetLength(0)) && !bLost; i++)
					{
						bLost = (deviceList[i].nodeAddress == device.nodeAddress);
					}
					if (!bLost)
					{
						_ffController.LostOneDevice(device.pdTag);
					}
				}
				// The old tables are cleared before being replaced; anything else still holding
				// them would then see them empty.
				_ScanDeviceInfos.Clear();
				_ScanDeviceInfos = ScanDeviceInfos_New;
				_UnkonwDeviceList.Clear();
				_UnkonwDeviceList = UnkonwDeviceList_New;
				// false marks the written list as new rather than as an update.
				SetLiveList2XML(false);
				this._livelistThreadEvent.Set();
			}
		}

		private void HandleSyncLiveList()
		{
			// The flag is taken and cleared under the lock, so a request arriving during the reads
			// below starts another sync on the next wake.
			bool bSyncLiveList = false;
			lock (this)
			{
				if (_bSyncLiveListSignal)
				{
					_bSyncLiveListSignal = false;
					bSyncLiveList = true;
				}
			}
			if (bSyncLiveList)
			{
				// Iterates over a copy because entries are removed from the live table inside the
				// loop. Unlike the evDefault path, only error 0 counts as success here; a failed
				// device stays pending.
				Hashtable bufferofKeys = (Hashtable)_UnkonwDeviceList.Clone();
				foreach (object obj in bufferofKeys.Keys)
				{
					CFFNIFB.nifDeviceInfo_t deviceInfo = (CFFNIFB.nifDeviceInfo_t)bufferofKeys[obj];
					if (deviceInfo.flags == 0)
					{
						ScanDeviceInfo scanDeviceInfo;
						if (_ffController.ReadOneUnkownDevice(deviceInfo, out scanDeviceInfo) == 0)
						{
							_UnkonwDeviceList.Remove(obj);
							_ScanDeviceInfos.Add(GetKey(deviceInfo), scanDeviceInfo);
							SetLiveList2XML(true);
						}
					}
				}
				lock (this)
				{
					// Runs inside lock(this). Monitor is re-entrant, so the callback may call
					// SetSyncLiveList or RemoveSyncLiveList on this thread, while other threads
					// calling them wait until it returns. It receives a snapshot of the read
					// devices even when some reads failed.
					if (_SyncLiveListDelegate != null)
					{
						_SyncLiveListDelegate(new ArrayList(_ScanDeviceInfos.Values));
					}
				}
			}
		}

		/// <summary>
		/// Builds the complete list again from both tables on every call. update true marks the
		/// list as an update of the one written before, and false as a new list.
		/// </summary>
		private void SetLiveList2XML(bool update)
		{
			LiveList liveList = new LiveList();
			foreach (ScanDeviceInfo scanDevice in _ScanDeviceInfos.Values)
			{
				device ffdevice = new device();
				// Read devices are written with UnComplete false and whatever identification and
				// catalogue data is found.
				ffdevice.NodeAddress = (byte)scanDevice.nodeId;
				ffdevice.Tag = scanDevice.tag;
				ffdevice.DeviceID = scanDevice.devID;
				// Only the first identification is used. With none, the four identification fields
				// stay unassigned and are not written, yet the catalogue lookups below still run
				// with ManufacturerID 0 and DeviceType 0.
				foreach (vfdIdentification vfdIdentification in scanDevice.vfdIdentifications)
				{
					ffdevice.ManufacturerID = vfdIdentification.manufacturerId;
					ffdevice.DeviceType = vfdIdentification.devType;
					ffdevice.DeviceRevision = vfdIdentification.deviceRevision;
					ffdevice.DDRevision = vfdIdentification.ddRevision;
					break;
				}
				ffdevice.UnComplete = false;
				// X6 formats the ID as six uppercase hex digits, for example 0x1A2B as 001A2B, so
				// the catalogue attributes have to use that form; DeviceType uses X4, so 0x0C
				// becomes 000C.
				string xpath_manufacturer = "//x:FFDeviceList/x:Device[@ManufacturerID='"+ffdevice.ManufacturerID.ToString("X6")+"']";
				XmlNode result = _XmlSeeker.SelectSingleNode(xpath_manufacturer);
				if (result != null)
				{
					string xpath_manufacturer_Name=xpath_manufacturer+"/x:ManufacturerName";
					result = _XmlSeeker.SelectSingleNode(xpath_manufacturer_Name);
					if (result != null)
					{
						ffdevice.ManufacturerName = result.InnerText;
					}
				}
				// A device entry matches only when both its manufacturer and its device type
				// attributes match.
				string xpath_device = "//x:FFDeviceList/x:Device[@ManufacturerID='"+ffdevice.ManufacturerID.ToString("X6")+"' and @DeviceType='"+ffdevice.DeviceType.ToString("X4")+"']";
				result = _XmlSeeker.SelectSingleNode(xpath_device);
				if (result != null)
				{
					string xpath_devicename = xpath_device + "/x:DeviceName";
					result = _XmlSeeker.SelectSingleNode(xpath_devicename);
					if (result != null)
					{
						ffdevice.DeviceName = result.InnerText;
					}
					string xpath_deviceClass = xpath_device + "/x:Category";
					result = _XmlSeeker.SelectSingleNode(xpath_deviceClass);
					if (result != null)
					{
						// Category names are parsed case-insensitively; a name that is not a
						// DeviceClass member throws, and the catch leaves DeviceClass unassigned,
						// so it is not written.
						try
						{
							DeviceClass enDeviceClass = (DeviceClass)Enum.Parse(typeof(DeviceClass), result.InnerText, true);
							ffdevice.DeviceClass = enDeviceClass;
						}
						catch
						{
							;
						}
					}
				}
				liveList.DeviceList.Add(ffdevice);
			}
			// Pending devices carry only address, tag and device ID, marked UnComplete.
			foreach (CFFNIFB.nifDeviceInfo_t unkowndevice in _UnkonwDeviceList.Values)
			{
				device ffdevice = new device();
				ffdevice.NodeAddress = unkowndevice.nodeAddress;
				ffdevice.Tag = unkowndevice.pdTag;
				ffdevice.DeviceID = unkowndevice.deviceID;
				ffdevice.UnComplete = true;
				liveList.DeviceList.Add(ffdevice);
			}
			liveList.StatusInformation.Status = update ? Status.update : Status.@new;
			// Counts only pending devices; read devices add nothing to it.
			liveList.StatusInformation.UnCompleteDevices = (uint)_UnkonwDeviceList.Count;
			using (StringWriter textWriter = new StringWriter())
			{
				using (XmlWriter xmlWriter = new XmlTextWriter(textWriter))
				{
					_LiveListSerializer.Serialize(xmlWriter, liveList);
					// The text is taken after Serialize has finished. Because the writer wraps a
					// StringWriter, the XML declaration names utf-16 as the encoding.
					string LiveListString = textWriter.ToString();
					((CWBaseComm)_ffController.CommModule).DTMModule.BOModule.GetObject(DATASET.OFFLINE, 22).Value = LiveListString;
				}
			}
		}

		/// <summary>
		/// Adding the same callback twice makes it run twice per sync. The signal is set inside the
		/// lock, after the flag.
		/// </summary>
		internal void SetSyncLiveList(DelegateLiveList callback)
		{
			lock (this)
			{
				_SyncLiveListDelegate += callback;
				_bSyncLiveListSignal = true;
				_SyncLiveListJobEvent.Set();
			}
		}

		internal void RemoveSyncLiveList(DelegateLiveList callback)
		{
			lock (this)
			{
				// Removing a callback that is not registered leaves the delegate unchanged.
				_SyncLiveListDelegate -= callback;
			}
		}

		/// <summary>
		/// Set a new device list into thread. Thread refresh LiveList.
		/// </summary>
		internal void SetNewDeviceList(CFFNIFB.nifDeviceInfo_t[] newDeviceList)
		{
			// Overwrites any list the worker has not taken yet; only the newest is kept.
			lock (this)
			{
				_NewDeviceList = newDeviceList;
			}
			// Set outside the lock; the worker takes the list under the lock anyway.
			_NewDeviceListJobEvent.Set();
		}

		#endregion

		#region private Methodes

		/// <summary>
		/// Sets a value into the thread. 
		/// </summary>
		internal void StopComputeThreadRequest()
		{
			// The poller is told first; the mode is stored before the event is set, so the woken
			// worker sees StopThread. A list the poller delivers afterwards is only stored.
			_DeviceListComputation.StopComputeThreadRequest();
			_MaintainlivelistThread = eMaintainThread.StopThread;
			_livelistThreadEvent.Set();
		}

		/// <summary>
		/// Called by CFFDeviceListThread when its loop ends; its body is empty.
		/// </summary>
		internal void StopComputeThreadResponse()
		{
		}

		private string GetKey(CFFNIFB.nifDeviceInfo_t device)
		{
			// Decimal node address followed directly by the device ID, for example 17 and "ABC"
			// give "17ABC".
			return device.nodeAddress.ToString() + device.deviceID;
		}

		private string GetFromResources(string resourceName)
		{
			// GetManifestResourceStream returns null for an unknown name; the StreamReader
			// constructor then throws, and the catch rethrows with the resource name added.
			Assembly thisAssembly = this.GetType().Assembly;
			using (Stream stream = thisAssembly.GetManifestResourceStream(resourceName))
			{
				try
				{
					using (StreamReader streamReader = new StreamReader(stream))
					{
						return streamReader.ReadToEnd();
					}
				}
				catch (Exception e)
				{
					throw new Exception("Error retrieving from Resources. Tried '" + resourceName + "'\r\n" + e.ToString());
				}
			}
		}

		#endregion



	}

	#endregion
}
