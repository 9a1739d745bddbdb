/*
 * Shows a device live list that arrives as XML through an SDK variable: a device list on the left
 * and details of the selected device on the right. OnInitialized registers an observer, and
 * OnUpdate reads the Status element of each XML value. It then queues a job that later calls
 * HandleNewLiveList or HandleUpdateLiveList. These handlers keep three tables in step: active
 * devices by node address, unavailable devices by device ID, and incomplete devices by node
 * address. They then call FillGUI, which lists active rows first and unavailable rows after them,
 * while two index maps and the dead-row offset turn a row number back into its table key.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;

using SDKTYPELIBLib;

using ZenbeFen.LiveList;
using ZenbeFen.JobManager;

namespace ZenbeFen.SDKLiveListModule
{
	/// <summary>
	/// LiveList
	/// </summary>
	[System.Runtime.InteropServices.ProgId("MineLinDTM.LiveList")]
	public class CWLiveList : CWGenericSDKModule.CWBaseSDKControl , CWGenericSDKModule.IXPObserverCallback , CWGenericSDKModule.IXPComponent
	{
	#region const definitions
		/// <summary>
		/// The enum values serve both as column indexes and, with underscores turned into spaces,
		/// as column header texts; FillGUI asks for two columns, so only Node Address and Tag are
		/// shown.
		/// </summary>
		protected enum enHeader
		{
			Node_Address		=	0,
			Tag					= 	1,
			NumElements			=	2
			};

		private const enumSDKAccessType _enMainAccess			= enumSDKAccessType.SDKAccessOffline;
		private const string _cstrLiveListLabel					= "DynamicLivelist(TM)";
		private const string _cstrLiveListComplete				= "The DynamicLivelist(TM) is up-to-date";
		private const int _ciTimerInterval						= 100;
		/// <summary>
		/// Complete active devices whose node address is at or above this value (248) get the
		/// temporary icon and the "not in usable address range" status; lower addresses count as
		/// normal active devices.
		/// </summary>
		private const uint _ciTemporaryDeviceBorder				= 0xF8;

		// Constants for the status images
		private const int _iActivNewIcon			=	0;
		/// <summary>
		/// Indexes into both image lists; DeviceListSelect uses the literal 3 for unavailable
		/// devices, which equals _iInactiveIcon.
		/// </summary>
		private const int _iInactiveIcon			=	3;
		private const int _iActiveTempIcon			=	2;
		private const int _iActiveIcon				=	1;
	#endregion

	#region GUI control variables
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ListView DeviceList;
		private System.Windows.Forms.Panel DeviceInformationDisplay;
		private LLCStatusBAR llcStatusBAR1;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ImageList StatusSmallImageList;
		private System.Windows.Forms.ImageList StatusLargeImageList;
	#endregion

	#region member variables
		/// <summary>
		/// Name of the SDK variable the observer watches; each change of its value arrives in
		/// OnUpdate.
		/// </summary>
		private string _sLiveListVariable			= "__ddc__livelist";
		/// <summary>
		/// Used both as the job manager's module id and as the key under which this control
		/// registers with the component manager.
		/// </summary>
		private string _csModuleId					= "LiveListCtrl";

		CWGenericSDKModule.CWSingleObserver ObserverLiveList = null;
		/// <summary>
		/// Handle passed to the observer for the one watched variable; OnUpdate does not check it.
		/// </summary>
		readonly int _ciHdlLiveLists = 1;
		private clsJobManager _liveListJobManager = null;

		/// <summary>
		/// Devices whose last report was incomplete, keyed by node address; its count is what the
		/// status bar reports after each list.
		/// </summary>
		private Hashtable _htDeviceUncompleteList	= null;

		private LiveListXmlSerializer _LiveListXmlSerializer = null;

		/// <summary>
		/// Active devices keyed by node address; keys are read back as byte, so every lookup casts
		/// the address to byte to match.
		/// </summary>
		private Hashtable _htDeviceLiveList = null;
		/// <summary>
		/// Unavailable devices keyed by device ID; a complete device enters here when a new list no
		/// longer contains it and leaves when it comes back complete.
		/// </summary>
		private Hashtable _htDeviceDeadList = null;

		/// <summary>
		/// Drives the status-bar animation: each tick advances the picture by one frame.
		/// </summary>
		private Timer _updateTimer = null;

		/// <summary>
		/// Set by the first SetErrorText call; while it stays set, later error texts are not shown.
		/// </summary>
		bool _bErrorState				= false;
		/// <summary>
		/// True until the first live list is queued, so that an 'update' arriving first is handled
		/// as a new list.
		/// </summary>
		bool startModule				= true;

		/// <summary>
		/// Row index of the highlighted device in DeviceList, or -1 when none is selected.
		/// </summary>
		private int _ciNoItemFocused	= -1;

		/// <summary>
		/// Maps row index to node address for the active rows, which take rows 0 to length-1.
		/// </summary>
		private int[] _MapIndex2NodeID		= null;
		/// <summary>
		/// Maps dead-row index minus _iOffsetDeadDevices to device ID; e.g. with 3 active rows, row
		/// 4 maps to element 1.
		/// </summary>
		private string[] _MapIndex2DeviceID	= null;
		/// <summary>
		/// Row index of the first unavailable device, equal to the number of active rows after a
		/// fill; -1 before the first fill.
		/// </summary>
		private int _iOffsetDeadDevices		= -1;
		/// <summary>
		/// Last clicked column; it starts at 0, so each rebuild is re-sorted by node address until
		/// another column is clicked.
		/// </summary>
		private short _isColumnSorted		= 0;

		/// <summary>
		/// True while the detail panel holds a device display that DeviceListSelect can reuse;
		/// false while it holds the placeholder label.
		/// </summary>
		private bool _bSelectedDevice		= false;
	#endregion

		public CWLiveList() : base (false)
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			// Create Job manager
			_liveListJobManager							= new ZenbeFen.JobManager.clsJobManager(false, -1, this.GetType(), _csModuleId);

			// create new LiveList Hashtable
			_htDeviceLiveList							= new System.Collections.Hashtable();
			_htDeviceDeadList							= new System.Collections.Hashtable();

			// create xml serializer
			_htDeviceUncompleteList						= new System.Collections.Hashtable();
			_LiveListXmlSerializer						= new ZenbeFen.LiveList.LiveListXmlSerializer();

			// Created on the components container, so Dispose releases it with the other designer
			// components.
			_updateTimer								= new System.Windows.Forms.Timer(this.components);
			_updateTimer.Interval						= _ciTimerInterval;
			_updateTimer.Tick							+= new System.EventHandler(this.TriggerStatusPicture);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CWLiveList));
			this.DeviceList = new System.Windows.Forms.ListView();
			this.StatusSmallImageList = new System.Windows.Forms.ImageList(this.components);
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.DeviceInformationDisplay = new System.Windows.Forms.Panel();
			this.llcStatusBAR1 = new LLCStatusBAR();
			this.StatusLargeImageList = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// DeviceList
			// 
			this.DeviceList.Dock = System.Windows.Forms.DockStyle.Left;
			this.DeviceList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.DeviceList.FullRowSelect = true;
			this.DeviceList.Location = new System.Drawing.Point(0, 0);
			this.DeviceList.MultiSelect = false;
			this.DeviceList.Name = "DeviceList";
			this.DeviceList.Size = new System.Drawing.Size(216, 444);
			this.DeviceList.SmallImageList = this.StatusSmallImageList;
			this.DeviceList.TabIndex = 1;
			this.DeviceList.View = System.Windows.Forms.View.Details;
			this.DeviceList.Click += new System.EventHandler(this.DeviceList_Click);
			this.DeviceList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.DeviceList_ColumnClick);
			this.DeviceList.SelectedIndexChanged += new System.EventHandler(this.DeviceList_Click);
			// 
			// StatusSmallImageList
			// 
			this.StatusSmallImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.StatusSmallImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.StatusSmallImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("StatusSmallImageList.ImageStream")));
			this.StatusSmallImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// splitter1
			// 
			this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitter1.Location = new System.Drawing.Point(216, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(3, 444);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// DeviceInformationDisplay
			// 
			this.DeviceInformationDisplay.AutoScroll = true;
			this.DeviceInformationDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.DeviceInformationDisplay.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.DeviceInformationDisplay.Location = new System.Drawing.Point(219, 0);
			this.DeviceInformationDisplay.Name = "DeviceInformationDisplay";
			this.DeviceInformationDisplay.Size = new System.Drawing.Size(798, 444);
			this.DeviceInformationDisplay.TabIndex = 3;
			// 
			// llcStatusBAR1
			// 
			this.llcStatusBAR1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.llcStatusBAR1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.llcStatusBAR1.Location = new System.Drawing.Point(0, 444);
			this.llcStatusBAR1.Name = "llcStatusBAR1";
			this.llcStatusBAR1.Size = new System.Drawing.Size(1017, 20);
			this.llcStatusBAR1.TabIndex = 4;
			// 
			// StatusLargeImageList
			// 
			this.StatusLargeImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.StatusLargeImageList.ImageSize = new System.Drawing.Size(32, 32);
			this.StatusLargeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("StatusLargeImageList.ImageStream")));
			this.StatusLargeImageList.TransparentColor = System.Drawing.Color.White;
			// 
			// CWLiveList
			// 
			this.Controls.Add(this.DeviceInformationDisplay);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.DeviceList);
			this.Controls.Add(this.llcStatusBAR1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "CWLiveList";
			this.Size = new System.Drawing.Size(1017, 464);
			this.ResumeLayout(false);

		}

		#region SDKViewBase Overrides

		/// <summary>
		/// OnInitialized
		/// </summary>
		protected override void OnInitialized()
		{
			// Watches only the value attribute of the live-list variable and reports its changes
			// to this control through OnUpdate.
			this.ObserverLiveList = new CWGenericSDKModule.CWSingleObserver(_enMainAccess, _sLiveListVariable , this , _ciHdlLiveLists, new 
				enumSDKStdAttributeObserver[1]{enumSDKStdAttributeObserver.SDKStdAttributeObserverValue} );
			
			ObserverLiveList.Initialize(this.ComponentManager, this.SDKManager, this.SDKLabelModule, this.CurrentLanguageID);
			this.ComponentManager.AddComponent(_csModuleId, this);

			// update the status picture and elapsed time
			TriggerStatusPicture(null, null);
			// TriggerStatusPicture restarts the timer after drawing one frame, so it is stopped
			// again here; HandleNewLiveList starts it once a list arrives.
			_updateTimer.Stop();
			SetStatusText("DynamicLivelist(TM) is starting ...");
		}
		
		/// <summary>
		/// OnRelease
		/// </summary>
		protected override void OnRelease()
		{
			// release CVariableObserver object 
			if (ObserverLiveList != null)
			{
				ObserverLiveList.Release();
				ObserverLiveList = null;
			}

			if (_liveListJobManager != null)
				_liveListJobManager = null;

			// stop the status animation; the next new live list starts it again
			_updateTimer.Stop();

			// clean GenericList of device
			_htDeviceDeadList.Clear();
			_htDeviceLiveList.Clear();
			_htDeviceUncompleteList.Clear();
		}
		#endregion
		#region IXPObserverCallback Members
		/// <summary>
		/// OnUpdate
		/// </summary>
		public void OnUpdate(int iVariable, enumSDKStdAttributeObserver enObserver, object newValue)
		{
			// Values of any other type are ignored.
			if (newValue is string)
			{
				if((string) newValue != string.Empty)
				{
					ZenbeFen.LiveList.Status status = ZenbeFen.LiveList.Status.unkown;
					// analyze liveList Status
					CyleNor.XmlSeeker xmlSeeker = new CyleNor.XmlSeeker((string)newValue);
					// When no Status node is found, the status stays unkown and the switch below
					// queues nothing.
					XmlNode xmlStatusNode = xmlSeeker.SelectSingleNode("//x:LiveList/x:StatusInformation/x:Status");
					if(xmlStatusNode != null)
					{
						// Matching ignores case; text that names no Status member makes Enum.Parse
						// throw.
						status = (ZenbeFen.LiveList.Status) Enum.Parse(typeof(ZenbeFen.LiveList.Status), xmlStatusNode.InnerText, true);
					}
					// analyze if there is a new or an update LiveList 
					switch(status)
					{
						case ZenbeFen.LiveList.Status.@new:
							startModule = false;
							// get the LiveList from the SDK variable
							_liveListJobManager.QueueJob(new clsNewLiveListJob((string)newValue, 
							new ZenbeFen.JobManager.delAsyncJobExecute(HandleNewLiveList)));
							break;
						case ZenbeFen.LiveList.Status.update:
							// handle the time when the Observer was registered later and
							// the Livelist the status 'Update' but should be 'New'
							if(startModule)
							{
								startModule = false;
								_liveListJobManager.QueueJob(new clsNewLiveListJob((string)newValue, 
								new ZenbeFen.JobManager.delAsyncJobExecute(HandleNewLiveList)));
								break;
							}
							// get the update from the SDK variable
							_liveListJobManager.QueueJob(new clsUpdateLiveListJob((string)newValue, 
							new ZenbeFen.JobManager.delAsyncJobExecute(HandleUpdateLiveList)));
							break;
					}   
				}
				else
				{ 
					// An empty value counts as a new, empty live list: an empty LiveList is
					// serialized and queued like any other, so HandleNewLiveList moves each
					// complete active device to the unavailable list and empties the active one.
					// This branch leaves startModule unchanged.
					SetStatusText(_cstrLiveListComplete);
					ZenbeFen.LiveList.LiveList thisLiveList = new ZenbeFen.LiveList.LiveList();
					System.IO.StringWriter theWriter = new System.IO.StringWriter();
					System.Xml.XmlWriter xmlWriter = new System.Xml.XmlTextWriter(theWriter);
					_LiveListXmlSerializer.Serialize(xmlWriter, thisLiveList);
					string tmp = theWriter.ToString();

					_liveListJobManager.QueueJob( new clsNewLiveListJob(tmp, 
						new ZenbeFen.JobManager.delAsyncJobExecute(HandleNewLiveList)));
				}
			}
		}

		#endregion		
		#region IXPComponent Members
		public void Release() {}
        /// <summary>
        /// Reports success without doing anything; setup happens in OnInitialized.
        /// </summary>
        public bool Initialize(CWGenericSDKModule.IXPComponentManager pComponentManager, SDKTYPELIBLib.ISDKManager pManager, SDKTYPELIBLib.ISDKLabelModule pLabelModule, string strCurrentLanguage)
		{
			return true;
		}
		#endregion
	
		#region un/marshaled methods with UI
		/// <summary>
		/// FillGUI
		/// </summary>
		private void FillGUI()
		{
			// Layout is suspended on both panes so the header rebuild, clear and refill cause a
			// single relayout.
			DeviceList.SuspendLayout();
			DeviceInformationDisplay.SuspendLayout();

			// Two columns, 80 and 136 pixels wide, for Node Address and Tag.
			LiveListUpdateHeader(2, 80, 136);
			LiveListClearData();
			LiveListAddData();
			
			DeviceList.ResumeLayout(true);
			DeviceInformationDisplay.ResumeLayout(true);
		}

		/// <summary>
		/// Updates the Header Information of the LiveListDisplay.
		/// </summary>
		private void LiveListUpdateHeader(int iColumns, int iColumnWidth1, int iColumnWidth2)
		{
			if (DeviceList != null)
			{
				if (DeviceList.Columns.Count != 0)
					DeviceList.Columns.Clear();
                
				Array aHeader = Enum.GetValues(typeof(enHeader));
				// Stops at the smaller of the requested count and the enum size; columns past the
				// second keep the default width.
				for (int i=0; (i<iColumns) && (i<aHeader.GetLength(0)); i++)
				{
					ColumnHeader thisColumnHeader = new ColumnHeader(); 
					thisColumnHeader.Text = aHeader.GetValue(i).ToString().Replace("_"," ");
					if(i==0)
						thisColumnHeader.Width = iColumnWidth1;
					if(i==1)
						thisColumnHeader.Width = iColumnWidth2;

					DeviceList.Columns.Add(thisColumnHeader);
				}
			}         
		}

		/// <summary>
		/// Clears the Data of the LiveListDisplay.
		/// </summary>
		private void LiveListClearData()
		{
			if (DeviceList != null)
				DeviceList.Items.Clear();
		}

		private void LiveListAddData()
		{
			if (DeviceList != null)
			{
				int iIndex = 0;
				bool bReSelectD = false;

				// The focused device is remembered by key, not by row, because the rebuild below
				// can move it to another row; node addresses are never negative, so -1 matches no
				// device.
				int iDeviceFocus = -1;
				if( _ciNoItemFocused != -1 && _iOffsetDeadDevices > _ciNoItemFocused  )
				// device in active devices selected
				{
					iDeviceFocus = _MapIndex2NodeID[_ciNoItemFocused];
				}

				string strDeviceFocused = string.Empty;
				// Rows at or past the dead offset belong to unavailable devices and are found by
				// device ID.
				if( _ciNoItemFocused != -1 && _iOffsetDeadDevices <= _ciNoItemFocused  )
				// device in dead devices selected
				{
					strDeviceFocused = _MapIndex2DeviceID[_ciNoItemFocused - _iOffsetDeadDevices];
				}

				// The active helper returns the next row index, which becomes the dead offset; the
				// dead helper returns the number of unavailable rows. Both set _ciNoItemFocused to
				// the device's new row when they meet the remembered key.
				iIndex = LiveListAddDataActiveDevices(iIndex, iDeviceFocus, ref bReSelectD);
				iIndex = LiveListAddDataInActiveDevices(iIndex, strDeviceFocused, ref bReSelectD);

				if (bReSelectD)
				{
					// _ciNoItemFocused is cleared before reselecting, so UpdateDeviceListCtrlMarks
					// does not try to restore the colour of a stale row in the rebuilt list.
					int iOldId = _ciNoItemFocused;
					_ciNoItemFocused = -1;
					DeviceListSelect(iOldId);
				}
				else
				{
					// Reset LLCDeviceInfoDislpay since the device has been removed.
					DeviceInformationReset();
					_ciNoItemFocused = -1;
				}

				// Re-sorting by the last clicked column reorders rows and maps and reselects the
				// focused device at its sorted position.
				if (_isColumnSorted>-1)
					this.DeviceList_ColumnClick(this, new ColumnClickEventArgs(_isColumnSorted));
			}
		}

		private int LiveListAddDataActiveDevices(int startIndex, int NodeID, ref bool reSelect)
		{
			int iCols = DeviceList.Columns.Count;
			// A map index equals a row index only because startIndex is 0 here; rows follow the
			// table's enumeration order, which is unspecified until a sort runs.
			_MapIndex2NodeID = new int[_htDeviceLiveList.Count];

			int i = startIndex;

			foreach (byte key in _htDeviceLiveList.Keys) 
			{
				device dev = _htDeviceLiveList[key] as device;
				LiveListAddItem2DeviceList(dev, iCols, true);
				if ( NodeID == dev.NodeAddress )
				{
					_ciNoItemFocused = i;
					reSelect = true;
				}
				_MapIndex2NodeID[i++] = dev.NodeAddress;
			}
			return i;
		}

		private int LiveListAddDataInActiveDevices(int startIndex, string DeviceID, ref bool reSelect)
		{
			int iCols = DeviceList.Columns.Count;
			// Unavailable rows start right after the active rows; e.g. with 3 active devices they
			// take rows 3, 4 and on, stored at map indexes 0, 1 and on.
			_iOffsetDeadDevices = startIndex;

			int i=0;
			_MapIndex2DeviceID = new string[_htDeviceDeadList.Count];

			foreach (string key in _htDeviceDeadList.Keys) 
			{
				device dev = _htDeviceDeadList[key] as device;
				LiveListAddItem2DeviceList(dev, iCols, false);
				if ( DeviceID == dev.DeviceID )
				{
					// Turns the map index back into a row number.
					_ciNoItemFocused = i + _iOffsetDeadDevices;
					reSelect = true;
				}
				_MapIndex2DeviceID[i++] = dev.DeviceID;
			}
			return i;
		}

		private void LiveListAddItem2DeviceList(device device, int iCols, bool isActive)
		{
			ListViewItem listItem = new ListViewItem();
			// Lets each sub-item keep its own back colour, which UpdateDeviceListCtrlMarks sets
			// one by one.
			listItem.UseItemStyleForSubItems = false;

			Array aHeader = Enum.GetValues(typeof(enHeader));

			if (aHeader.GetLength(0) > 0)
				listItem.Text = GetText4DeviceList((int)aHeader.GetValue(0), device);
			for (int j=1; (j<aHeader.GetLength(0)) && j<iCols; j++)
			{
				listItem.SubItems.Add(GetText4DeviceList((int)aHeader.GetValue(j), device));
				// Set the small icon for the LiveList
				int iImage = isActive ? _iActivNewIcon : _iInactiveIcon;
				// Incomplete devices get the new icon when active; unavailable devices keep the
				// inactive icon. A complete active device at address 18 gets the active icon, one
				// at 250 the temporary icon.
				if (!device.UnComplete)
				{
					if (isActive)
					{
						if (device.NodeAddress < _ciTemporaryDeviceBorder)
						{
							// Active Device
							iImage = _iActiveIcon;
						}
						else
						{
							// Active Device not in use
							iImage = _iActiveTempIcon;
						}
					}
				}
				listItem.ImageIndex = iImage;

				DeviceList.Items.Add(listItem);
			}
		}

		/// <summary>
		/// Replaces the detail pane with the placeholder prompt.
		/// </summary>
		private void DeviceInformationReset()
		{
			// The controls taken off the panel are disposed, so their handles do not pile up.
			for (int i = DeviceInformationDisplay.Controls.Count - 1; i >= 0; i--)
				DeviceInformationDisplay.Controls[i].Dispose();
			DeviceInformationDisplay.Controls.Clear();
			Label tmpLabel											= new Label();
        
			tmpLabel.Font											= new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			tmpLabel.Location										= new System.Drawing.Point(64, 160);
			tmpLabel.Name											= "DefaultDeviceInformationLabel";
			tmpLabel.Size											= new System.Drawing.Size(296, 48);
			tmpLabel.TabIndex										= 0;
			tmpLabel.Text											= "Please choose one device from the list to see detailed device information.";
        
			DeviceInformationDisplay.Controls.Add(tmpLabel);
			// Tells DeviceListSelect that the pane no longer holds a device display, so the next
			// selection builds a new one.
			this._bSelectedDevice = false;
		}

		/// <summary>
		/// Maps an enHeader value to the cell text for a device; a value without a case, such as
		/// NumElements, gives "Unkown".
		/// </summary>
		protected virtual string GetText4DeviceList(int index, device device)
		{
			string result = "Unkown";

			switch(index)
			{
				case (int)enHeader.Tag:
					result = device.Tag;
					break;
				case (int)enHeader.Node_Address:
					result = device.NodeAddress.ToString();
					break;
			}
			return result;
		}
		#endregion
		#region marshaled methods
		/// <summary>
		/// Replaces the active list with the received one and files devices that left as
		/// unavailable. Example: active {1: A complete, 2: B complete}, new list with B at 2
		/// complete and C at 5 incomplete. newHash becomes {2, 5} and the incomplete table {5}. A
		/// stays in the old table and is filed as unavailable under its ID, and B's ID leaves the
		/// unavailable list. The status then shows 1 incomplete device and the animation keeps
		/// running.
		/// </summary>
		private bool HandleNewLiveList(clsAsyncJob job, bool state)
		{
			bool retValue = false;
			if (job is clsNewLiveListJob)
			{
				SetStatusText("New DynamicLivelist(TM) ...");
				// The animation runs until a list arrives with no incomplete devices.
				_updateTimer.Start();
				clsNewLiveListJob nlJob = (clsNewLiveListJob) job;
				
				ZenbeFen.LiveList.LiveList newLiveList = GetLiveList(nlJob.LiveList);
				// The incomplete set is rebuilt from this list alone.
				_htDeviceUncompleteList.Clear();
				Hashtable newHash = new Hashtable();
				foreach (device devLL in newLiveList.DeviceList)
				{
					// Removing each received address leaves in the old table only the devices the
					// new list no longer contains.
					_htDeviceLiveList.Remove(devLL.NodeAddress);
					// Hashtable.Add throws on a node address that appears twice in one list; the
					// incomplete table has the same rule.
					newHash.Add(devLL.NodeAddress, devLL);
					if (devLL.UnComplete)
					{
						_htDeviceUncompleteList.Add(devLL.NodeAddress, devLL);
					}
				}

				foreach (device dev in _htDeviceLiveList.Values) 
				{
					// Incomplete devices are dropped rather than filed as unavailable, and a
					// device ID already listed is not added twice.
					if(!dev.UnComplete && !_htDeviceDeadList.Contains(dev.DeviceID))
					{
						_htDeviceDeadList.Add(dev.DeviceID, dev);
					}
				}

				// A device that is back with its full data is no longer listed as unavailable.
				foreach (device devLL in newLiveList.DeviceList)
				{
					if (!devLL.UnComplete)
						_htDeviceDeadList.Remove(devLL.DeviceID);
				}

				_htDeviceLiveList.Clear();
				_htDeviceLiveList = newHash;

				// Update Status
				if (_htDeviceUncompleteList.Count == 0)
				{
					SetStatusText(_cstrLiveListComplete);
					_updateTimer.Stop();
				}
				else
				{
					SetStatusText("Update DynamicLivelist(TM) ( " + _htDeviceUncompleteList.Count + " incomplete devices)");
				}

				// Update GUI
				FillGUI();

				retValue = true;
			}
			return retValue;
		}

		/// <summary>
		/// Applies a partial list: only devices now marked incomplete are considered, and only once
		/// they arrive complete; they then replace their active entry and leave the incomplete and
		/// unavailable lists, while other devices in the update are ignored. Example: incomplete
		/// {5, 7}; an update with 5 complete and 7 still incomplete leaves {7}, and the status
		/// shows 1 incomplete device.
		/// </summary>
		private bool HandleUpdateLiveList(clsAsyncJob job, bool state)
		{
			bool retValue = false;

			if (job is clsUpdateLiveListJob)
			{
				clsUpdateLiveListJob ulJob = (clsUpdateLiveListJob) job;
				
				ZenbeFen.LiveList.LiveList updateLiveList = GetLiveList(ulJob.LiveList);
				// Membership is checked against a snapshot taken before the loop removes any
				// entry.
				Hashtable tmpHash = _htDeviceUncompleteList.Clone() as Hashtable;
				foreach (device devLL in updateLiveList.DeviceList)
				{
					if (tmpHash.Contains(devLL.NodeAddress))
					{
						device devUpdateLL = (device)tmpHash[devLL.NodeAddress];
						if (!devLL.UnComplete)
						{
							_htDeviceUncompleteList.Remove(devLL.NodeAddress);

							_htDeviceLiveList.Remove(devLL.NodeAddress);
							_htDeviceLiveList.Add(devLL.NodeAddress, devLL);

							_htDeviceDeadList.Remove(devLL.DeviceID);
						}
					}
				}

				// Update Status
				if (_htDeviceUncompleteList.Count == 0)
				{
					_updateTimer.Stop();
					SetStatusText(_cstrLiveListComplete);
				}
				else
				{
					SetStatusText("Update DynamicLivelist(TM) ( " + _htDeviceUncompleteList.Count + " incomplete devices)");
				}

				// Update GUI
				FillGUI();

				retValue = true;
			}

			return retValue;
		}
		#endregion
		#region statusbar methods
        /// <summary>
        /// Serves both as the timer's tick handler and as a direct call: it stops the timer,
        /// advances one frame and restarts it, so the next frame comes one full interval later.
        /// </summary>
        private void TriggerStatusPicture(Object myObject, EventArgs myEventArgs)
		{
			_updateTimer.Stop();
			llcStatusBAR1.TriggerContinuePicture();
			_updateTimer.Start();
		}

		/// <summary>
		/// Sets the Error Message to the statusBar_LiveListControl.
		/// </summary>
		private void SetErrorText(string errorText)
		{
			// Only the first error is shown; later calls change nothing while _bErrorState is set.
			if (_bErrorState == false)
			{
				_bErrorState						= true;

				SetStatusText(errorText);

				llcStatusBAR1.SetErrorPicture();
			}
		}
		/// <summary>
		/// Sets the statusText to the statusBar_LiveListControl.
		/// </summary>
		private void SetStatusText(string statusText)
		{
			llcStatusBAR1.SetStatusText(statusText);
		}
		#endregion		
		#region xml deserializer
		/// <summary>
		/// Deserializes a live-list XML string; on any failure it puts an error on the status bar
		/// and rethrows, so the exception leaves the calling handler.
		/// </summary>
		private ZenbeFen.LiveList.LiveList GetLiveList(string xmldoc)
		{
			ZenbeFen.LiveList.LiveList newLiveList = null;

			try
			{
				System.IO.StringReader theReader = new System.IO.StringReader(xmldoc);
				// With XmlResolver set to null, the reader does not fetch external resources the
				// document refers to.
				System.Xml.XmlReader xmlReader = new System.Xml.XmlTextReader(theReader);
				((System.Xml.XmlTextReader)xmlReader).XmlResolver = null;

				// The 'as' cast gives null when the root is not a LiveList.
				newLiveList = _LiveListXmlSerializer.Deserialize(xmlReader) as ZenbeFen.LiveList.LiveList;
			}
			catch (Exception e) 
			{
				// Display error message
				SetErrorText("The Livelist could not be read");
				throw e;
			}
			return newLiveList;
		}
		#endregion
		#region deviceList UI 
		/// <summary>
		/// respond to the control and selecting of devices in the  
		/// list and selecting of devices by keyboard -> cursor keys
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DeviceList_Click(object sender, EventArgs e)
		{
			// Wired to both Click and SelectedIndexChanged, so mouse clicks and arrow-key moves
			// take the same path.
			DeviceList_Select(sender);
		}

		private void DeviceList_Select(object sender)
		{
			// Falls back to the stored row when the sender is not a list view or nothing is
			// focused or selected.
			int iFocus = _ciNoItemFocused;
			ListView lvwSender = sender as ListView;

			// Determine witch ListView Control is send this 
			// event and update the layout acordingly
			if ((lvwSender != null) && (lvwSender.Items != null))
			{
				if (lvwSender.FocusedItem != null)
				{
					// The focused item takes precedence over the first selected one.
					iFocus = lvwSender.FocusedItem.Index;
				}
				else
				{
					for (int i=0; i < lvwSender.Items.Count; i++)
					{
						if (lvwSender.Items[i].Selected)
						{
							iFocus = i;
							break;
						}
					}
				}
			}
			// While the rows are rebuilt the stored row may no longer exist.
			if (iFocus != -1 && iFocus < DeviceList.Items.Count)
				DeviceListSelect(iFocus);	
		}

		/// <summary>
		/// Grays the new row and restores the window colour on the previous row, which it reads
		/// from _ciNoItemFocused, so it must run before that field changes; passing -1 only clears
		/// the old mark.
		/// </summary>
		private void UpdateDeviceListCtrlMarks(int iFocus)
		{
			// which list we show?
			ListView lvwDevices = DeviceList;
            
			// Update ui
			this.SuspendLayout();

			if (iFocus != -1)
			{
				lvwDevices.Items[iFocus].BackColor = Color.LightGray;
				for (int i=0; i<lvwDevices.Items[iFocus].SubItems.Count; i++)
					lvwDevices.Items[iFocus].SubItems[i].BackColor = Color.LightGray;
			}

			if (_ciNoItemFocused != -1 && _ciNoItemFocused != iFocus)
			{
				lvwDevices.Items[_ciNoItemFocused].BackColor = SystemColors.Window;
				for (int i=0; i<lvwDevices.Items[_ciNoItemFocused].SubItems.Count; i++)
					lvwDevices.Items[_ciNoItemFocused].SubItems[i].BackColor = SystemColors.Window;
			}
			this.ResumeLayout(true);
		}
		#endregion
		#region deviceList UI control methods
		private void DeviceListSelect(int iFocus)
		{
			// Must come before the assignment below, since it needs the old row.
			UpdateDeviceListCtrlMarks(iFocus);
			_ciNoItemFocused = iFocus;

			DeviceInformationDisplay.SuspendLayout();

			// Clear DeviceInformationDisplay if there is no LLCDeviceInfoDislpay otherwise
			// Overwrite the Controls properties
			LLCDeviceInfoDislpay deviceInfo;
			// The device display is created once and reused while the pane holds it, so repeated
			// selections do not rebuild the pane.
			if(!this._bSelectedDevice)
			{
				for (int i = DeviceInformationDisplay.Controls.Count - 1; i >= 0; i--)
					DeviceInformationDisplay.Controls[i].Dispose();
				DeviceInformationDisplay.Controls.Clear();
				deviceInfo											= new LLCDeviceInfoDislpay();
				deviceInfo.SuspendLayout();
				DeviceInformationDisplay.Controls.Add(deviceInfo);
				deviceInfo.Dock										= System.Windows.Forms.DockStyle.Fill;
				deviceInfo.Location									= new System.Drawing.Point(0, 0);
				deviceInfo.Name										= "llcDeviceInfoDislpay1";
				deviceInfo.Size										= new System.Drawing.Size(788, 448);
				deviceInfo.TabIndex									= 0;
                
				this._bSelectedDevice								= true;
			}
			else
			{
				// Relies on the device display being the pane's only child, as built in the branch
				// above.
				deviceInfo = DeviceInformationDisplay.Controls[0] as LLCDeviceInfoDislpay;
				deviceInfo.SuspendLayout();
			}
				
			// Reset the Layout (clear string, adjust arrows)
			deviceInfo.ResetLayout();

			device dev;
			// Rows from the dead offset on are unavailable devices; e.g. offset 3 and row 4 read
			// _MapIndex2DeviceID[1].
			if( iFocus >= _iOffsetDeadDevices )
			{
				// device
				string DeviceID = _MapIndex2DeviceID[iFocus - _iOffsetDeadDevices];

				dev					= (device)_htDeviceDeadList[DeviceID];

				// Update Device Status Information
				deviceInfo.SetStatusString("Unavailable Device");
				// Index 3 is the inactive icon.
				deviceInfo.SetStatusPicture(StatusLargeImageList.Images[3]);
			}
			else
			{
				// device
				byte iAdr = (byte) _MapIndex2NodeID[iFocus];

				dev					= (device)_htDeviceLiveList[iAdr];

				// Update Device Status Information
				if (dev.NodeAddress < _ciTemporaryDeviceBorder)
				{
					deviceInfo.SetStatusString("Active Device");
					deviceInfo.SetStatusPicture(StatusLargeImageList.Images[_iActiveIcon]);
				}
				else
				{
					deviceInfo.SetStatusString("Device not in usable address range");
					deviceInfo.SetStatusPicture(StatusLargeImageList.Images[_iActiveTempIcon]);
				}
			}
			// Example: address 18 shows as "18 ( 0x12 )".
			deviceInfo.SetDeviceAddress(dev.NodeAddress.ToString() + " ( 0x" + dev.NodeAddress.ToString("X2") + " )");
			deviceInfo.SetDeviceTag(dev.Tag);

			string tmpString = "Unkown";
            
			// Incomplete devices show only address and tag, and the status set above is replaced
			// by "New Device".
			if (dev.UnComplete)
			{
				deviceInfo.SetDeviceID(tmpString);
				deviceInfo.SetDDRev(tmpString);
				deviceInfo.SetDeviceTypeHeader(tmpString);
				deviceInfo.SetDeviceRev(tmpString);
				deviceInfo.SetDeviceType(tmpString);
				deviceInfo.SetManufacturerID(tmpString);
				deviceInfo.SetManufacturerName(tmpString);

				deviceInfo.SetStatusString("New Device");
				deviceInfo.SetStatusPicture(StatusLargeImageList.Images[_iActivNewIcon]);
			}
			else
			{
				deviceInfo.SetDeviceID(dev.DeviceID);
				deviceInfo.SetDDRev(dev.DDRevision.ToString());
				deviceInfo.SetDeviceTypeHeader((dev.DeviceName != null ? dev.DeviceName : tmpString));
				deviceInfo.SetDeviceRev(dev.DeviceRevision.ToString());
				// Hex widths are 4 digits for the device type and 6 for the manufacturer ID; e.g.
				// manufacturer 26 shows as "26 ( 0x00001A )".
				deviceInfo.SetDeviceType(dev.DeviceType.ToString() + " ( 0x" + dev.DeviceType.ToString("X4") + " )");
				deviceInfo.SetManufacturerID(dev.ManufacturerID.ToString() + " ( 0x" + dev.ManufacturerID.ToString("X6") + " )");
				deviceInfo.SetManufacturerName((dev.ManufacturerName != null ? dev.ManufacturerName : tmpString));
			}

			deviceInfo.ReSizeLayout();
			
			// Update ui
			deviceInfo.ResumeLayout(true);
			DeviceInformationDisplay.ResumeLayout(true);
		}

		/// <summary>
		/// Sorts both maps in place by the clicked column and rebuilds the rows from them, so row
		/// order and maps stay in step; active rows still come before unavailable ones, and the
		/// focused device is found again by key.
		/// </summary>
		private void DeviceList_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			_isColumnSorted = (short)e.Column;

			int iPreFocus = -1;
			int i = 0;
			
			// this can't be done if no deadDevices or activeDevices are there
			if (   _ciNoItemFocused != -1 && _iOffsetDeadDevices > _ciNoItemFocused 
				&& 0 != _MapIndex2NodeID.Length )
				// device in active devices selected
			{
				iPreFocus = _MapIndex2NodeID[_ciNoItemFocused];
			}
			string strPreFocus = string.Empty;
			if (   _ciNoItemFocused != -1 && _iOffsetDeadDevices <= _ciNoItemFocused 
				&& 0 != _MapIndex2DeviceID.Length )
				// device in dead devices selected
			{
				strPreFocus = _MapIndex2DeviceID[_ciNoItemFocused - _iOffsetDeadDevices];
			}

			DeviceList.SuspendLayout();
			// If clearing fires SelectedIndexChanged, DeviceList_Select finds the stored row past
			// the empty list and does nothing.
			DeviceList.Items.Clear();

			// sort activeDevices (= _htDeviceLiveList)
			LiveListCompare compare = new LiveListCompare(e.Column, true, this);
			Array.Sort(_MapIndex2NodeID, compare);

			foreach (int iNodeId in _MapIndex2NodeID)
			{
				LiveListAddItem2DeviceList((device)_htDeviceLiveList[(byte)iNodeId], DeviceList.Columns.Count, true);
				if (iPreFocus == iNodeId)
				{
					// The old row index refers to the cleared list, so it is dropped before
					// reselecting; row i was just added, so the selection has an item to mark.
					_ciNoItemFocused = -1;
					DeviceListSelect(i);
				}
				i++;
			}

			// i carries on from the active rows, so unavailable rows again start at the dead
			// offset.
			compare = new LiveListCompare(e.Column, false, this);
			Array.Sort(_MapIndex2DeviceID, compare);

			foreach (string srtID in _MapIndex2DeviceID)
			{
				LiveListAddItem2DeviceList((device)_htDeviceDeadList[srtID], DeviceList.Columns.Count, false);
				if (strPreFocus == srtID)
				{
					_ciNoItemFocused = -1;
					DeviceListSelect(i);
				}
				i++;
			}

			DeviceList.ResumeLayout(true);
		}
		#endregion

		#region Implements IComparer
		// Implements the manual sorting of items by columns.
		private class LiveListCompare : System.Collections.IComparer
		{
			/// <summary>
			/// Picks which table and key type the sorted elements refer to: node addresses in the
			/// active table or device IDs in the unavailable table.
			/// </summary>
			private bool _activeDevice;
			private int _column					= -1;
			CWLiveList _parent;

			public LiveListCompare(int column, bool activeDevice, CWLiveList parent)
			{
				this._column = column;
				this._activeDevice = activeDevice;
				this._parent = parent;
			}

			/// <summary>
			/// Sorts ascending; a column without a case treats all elements as equal.
			/// </summary>
			public int Compare(object x, object y)
			{
				int returnVal = 0;
            
				switch(this._column) 
				{ 
					case (int)enHeader.Node_Address: 
						// Elements from _MapIndex2NodeID are boxed ints; they are unboxed and
						// narrowed to byte because a boxed int would not match the table's byte
						// keys.
						if (_activeDevice)
							returnVal = NodeAddressCompare(
								_parent._htDeviceLiveList[(byte)(int)x], 
								_parent._htDeviceLiveList[(byte)(int)y]);
						else
							returnVal = NodeAddressCompare(
								_parent._htDeviceDeadList[(string)x], 
								_parent._htDeviceDeadList[(string)y]);
						break; 
				case (int)enHeader.Tag: 
						if (_activeDevice)
							returnVal = TagCompare(
								_parent._htDeviceLiveList[(byte)(int)x], 
								_parent._htDeviceLiveList[(byte)(int)y]);
						else
							returnVal = TagCompare(
								_parent._htDeviceDeadList[(string)x], 
								_parent._htDeviceDeadList[(string)y]);
						break; 
				} 

				return returnVal;
			}

			/// <summary>
			/// Node addresses are not strings, so they compare numerically.
			/// </summary>
			private int NodeAddressCompare(object x, object y)
			{
				CaseInsensitiveComparer c = new CaseInsensitiveComparer();
				return c.Compare(((device)x).NodeAddress, ((device)y).NodeAddress);
			}

			/// <summary>
			/// Letter case is ignored, so the tags "pump" and "PUMP" compare as equal.
			/// </summary>
			private int TagCompare(object x, object y)
			{
				CaseInsensitiveComparer c = new CaseInsensitiveComparer();
				return c.Compare(((device)x).Tag, ((device)y).Tag);
			}
		}
		#endregion
	}
}
