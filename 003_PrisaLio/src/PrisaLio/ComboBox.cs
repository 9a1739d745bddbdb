/*
 * A COM-visible Windows Forms control that shows a label and a drop-down list. The list's entries
 * come from an XML text held in one SDK variable, and the selected entry mirrors the integer value
 * of a second variable. OnInitialized reads the init parameters and registers observers through
 * the ComponentManager. OnUpdate then routes each update: XML text rebuilds the list, the index
 * value selects the matching entry, and the handling, status, user-level and data-set-lock values
 * switch visibility, icon and enabling. A user's choice is written back by WriteComboBoxIndex,
 * which walks the menu path named in IndexVar; this happens immediately, or on Enter when
 * confirmation is enabled. m_arComboItems runs parallel to Combo.Items so that a list position can
 * be turned into a value.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using SDKTYPELIBLib;
using CWGenericSDKModule;

namespace PrisaLio
{
    /// <summary>
    /// Exposed to COM under this fixed class id and ProgId; ComRegister and ComUnregister use the
    /// same id to build the HKEY_CLASSES_ROOT\CLSID key they edit.
    /// </summary>
    [Guid("C44555F9-A382-4980-BE39-02C3DB983756")]
    [ProgId("FFCOMMSDKModule.ComboBox")]
    [ComVisible(true)]
    public class ComboBox : CWGenericSDKModule.CWStdGUISDKControl, CWGenericSDKModule.IXPObserverCallback
	{

        #region constants

        // attribute observer indexes, the order number defines the enum value, so don't change it
        private enum enumAttrObserverIndex
        {
            AttrObserverIndexInvalid = -1,

            AttrObserverIndexParam1Value      , // = 0
            AttrObserverIndexParam2Value      , // = 1
            AttrObserverIndexParam2Handling   , // = 2
            AttrObserverIndexParam2Status     , // = 3

            AttrObserverIndexMax              , // = 4
        }

        // attribute observer indexes, the order number defines the enum value, so don't change it
        private enum enumObserver
        {
            /// <summary>
            /// These values are passed as the variable id to each CWSingleObserver and come back as
            /// iVariable in OnUpdate, where they are cast back to pick the branch, so they must
            /// stay unique.
            /// </summary>
            ObserverParam1Value    , // = 0
            ObserverParam2Value    , // = 1
            ObserverParam2Handling , // = 2
            ObserverParam2Status   , // = 3
            ObserverUserLevel      , // = 4
            ObserverDataSetLock    , // = 5

            ObserverMax            , // = 6
        }

        // status icons, the order number defines the enum value, so don't change it
        private enum enumStatusIcon
        {
            /// <summary>
            /// Each value is used directly as an index into imageList1, so the order must match the
            /// images in the stored image stream; SetIcon rejects values outside 0 to Images.Count
            /// - 1.
            /// </summary>
            StatusIconInvalid = -1,
            StatusIconBlank        , // 0
            StatusIconComError     , // 1
            StatusIconComWarning   , // 2
            StatusIconDefault      , // 3
            StatusIconError        , // 4
            StatusIconGreen        , // 5
            StatusIconGrey         , // 6
            StatusIconRed          , // 7
            StatusIconToBeWritten  , // 8
            StatusIconUndef        , // 9
            StatusIconValid1       , // 10
            StatusIconValid2       , // 11
            StatusIconValidDynStart, // 12
            StatusIconValidOffline , // 13
            StatusIconYellow       , // 14
            StatusIconEdit         , // 15
            StatusIconConfirmed    , // 16
            StatusIconMax            // 17
        }

        /// <summary>
        /// Matches what ComboBox.SelectedIndex reports when nothing is selected, and what
        /// GetIndexAccordingToValue returns when no entry carries the searched value.
        /// </summary>
        internal const int c_iInvalidIndex = -1;
        private const string m_strConfirmTTT = "Press ENTER to confirm";
        /// <summary>
        /// Names of the variables watched for the user level and the data-set lock; they also serve
        /// as the component keys when those observers are added.
        /// </summary>
        private const string _strUserLevel            = "__DDC__FDTUserLevel";
        private const string _strDataSetLock          = "__DDC__DATASETLOCKSTATE";
		/// <summary>
		/// A label text starting with this prefix is shown without it and with no link area; see
		/// SetDefaultLabel.
		/// </summary>
		private const string _strNoHyperLinkLabelPrefix = "@";             // fix to enable hyperlink for label: special prefix

        #endregion

        #region variables

		/// <summary>
		/// Full XMLStringVar init parameter; the WithoutPath field holds only the text after its
		/// last '/', which is the name the observer watches.
		/// </summary>
		string m_strParam1 	= "";
        string m_strParam1WithoutPath = "";
        /// <summary>
        /// Full IndexVar init parameter, including the menu path; CreateObjectsForMenuPath splits
        /// it, while the WithoutPath field names the observed variable and the XML section to read.
        /// </summary>
        string m_strParam2  = "";
        string m_strParam2WithoutPath = "";
        /// <summary>
        /// Set near the end of OnInitialized's setup and cleared by OnRelease;
        /// ActualizeComboBoxContent only parses and fills the list while it is true.
        /// </summary>
        bool   m_bInitialized = false;
		/// <summary>
		/// Chooses online or offline access for the parameter observers and for the object-id
		/// lookups used when writing.
		/// </summary>
		bool   m_bOnline = false;
		/// <summary>
		/// Element i holds the text and value of Combo.Items[i]; it stays null until the first list
		/// is built and is cleared on release.
		/// </summary>
		ComboItem [] m_arComboItems = null;
        /// <summary>
        /// Last value received for the index variable, stored even when no entry matched, so the
        /// selection can be made later once the list content arrives.
        /// </summary>
        int m_iSelectedValue = c_iInvalidIndex;
		CXMLParser m_XMLParser = null;
        /// <summary>
        /// When true, a selection change only shows the Edit icon, and the value is written when
        /// Enter is pressed.
        /// </summary>
        bool m_bDisplayConfirmation = false;
        /// <summary>
        /// Starts at operator level, so the combo stays disabled until an observer reports a higher
        /// level.
        /// </summary>
        CWBaseSDKControl.enUserLevel _UserLevel = CWBaseSDKControl.enUserLevel.enUserLevelOperator;
        /// <summary>
        /// Nonzero means the data set is locked, which keeps the combo disabled regardless of user
        /// level.
        /// </summary>
        int _DataSetLock = 0;

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.Windows.Forms.ComboBox Combo;
        /// <summary>
        /// The label's text is set through SetDefaultLabel, which can switch off its link area.
        /// </summary>
        private System.Windows.Forms.LinkLabel ComboLabel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.PictureBox StatusPictureBox;
        /// <summary>
        /// Sits at the same position as Combo and is shown in its place when the handling value
        /// does not allow writing.
        /// </summary>
        private System.Windows.Forms.TextBox ReadOnlyTextBox;

        /// <summary>
        /// Constructor. Needed to create and initialize the module.
        /// </summary>
		public ComboBox() : base(true)
		{
			//
			// Required to designer support
			//
			InitializeComponent();
		}

		/// <summary> 
		/// Cleanup resources
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only managed cleanup runs when disposing is true; the base class is disposed in both
			// cases.
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method to support designer.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ComboBox));
            this.Combo = new System.Windows.Forms.ComboBox();
            this.ComboLabel = new System.Windows.Forms.LinkLabel();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.StatusPictureBox = new System.Windows.Forms.PictureBox();
            this.ReadOnlyTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // Combo
            // 
            this.Combo.AllowDrop = true;
            this.Combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Combo.DropDownWidth = 176;
            this.Combo.Enabled = false;
            this.Combo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Combo.Location = new System.Drawing.Point(170, 2);
            this.Combo.Name = "Combo";
            this.Combo.Size = new System.Drawing.Size(1, 21);
            this.Combo.TabIndex = 1;
            this.Combo.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Combo_KeyDown);
            this.Combo.Resize += new System.EventHandler(this.Combo_Resize);
            this.Combo.SelectedIndexChanged += new System.EventHandler(this.Combo_SelectedIndexChanged);
            this.Combo.LostFocus += new System.EventHandler(this.Combo_LostFocus);
            // 
            // ComboLabel
            // 
            this.ComboLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ComboLabel.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.ComboLabel.Location = new System.Drawing.Point(-2, 2);
            this.ComboLabel.Name = "ComboLabel";
            this.ComboLabel.Size = new System.Drawing.Size(1, 21);
            this.ComboLabel.TabIndex = 2;
            this.ComboLabel.Tag = "";
            this.ComboLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Cyan;
            // 
            // StatusPictureBox
            // 
            this.StatusPictureBox.Location = new System.Drawing.Point(356, 3);
            this.StatusPictureBox.Name = "StatusPictureBox";
            this.StatusPictureBox.Size = new System.Drawing.Size(16, 16);
            this.StatusPictureBox.TabIndex = 3;
            this.StatusPictureBox.TabStop = false;
            // 
            // ReadOnlyTextBox
            // 
            this.ReadOnlyTextBox.AutoSize = false;
            this.ReadOnlyTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ReadOnlyTextBox.Location = new System.Drawing.Point(170, 2);
            this.ReadOnlyTextBox.Name = "ReadOnlyTextBox";
            this.ReadOnlyTextBox.ReadOnly = true;
            this.ReadOnlyTextBox.Size = new System.Drawing.Size(182, 21);
            this.ReadOnlyTextBox.TabIndex = 4;
            this.ReadOnlyTextBox.Text = "";
            // 
            // ComboBox
            // 
            this.AllowDrop = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.ReadOnlyTextBox);
            this.Controls.Add(this.StatusPictureBox);
            this.Controls.Add(this.ComboLabel);
            this.Controls.Add(this.Combo);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ComboBox";
            this.Size = new System.Drawing.Size(384, 26);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_Paint);
            this.ResumeLayout(false);
        }
        
        #endregion

        #region CWGenericSDKModule.CWBaseSDKControl overrides

        /// <summary>
        /// Clearing the flag makes ActualizeComboBoxContent skip parsing after release, and the
        /// parser and item array are dropped with it.
        /// </summary>
        protected override void OnRelease()
        {
            m_bInitialized = false;
            m_XMLParser = null;
            m_arComboItems = null;

            base.OnRelease();
        }
        // Derived Class should re-implement this function when it's needed
        protected override void OnInitialized()
        {
            // The base class is initialised first, so InitString, GetInitParameter and
            // ComponentManager are available to the steps below.
            base.OnInitialized();

            // Any exception during setup is only logged; observers that would have been registered
            // after the failing step are then never added.
            try
            {
                // Load the images for the icons which are displayed in the SDKs area
			    // Images are stored in the assembly itself

                SetIcon(enumStatusIcon.StatusIconUndef);

				// Get and check initialization data
                m_strParam1 = GetInitParameter("XMLStringVar");
                // A missing parameter is only logged and setup continues with the value as
                // received.
                if (m_strParam1 == null || m_strParam1 == "")
                {
                    CWLog.Log(string.Format("Parsing of XMLStringVar failed: '{0}'", InitString));
                }
                // Only a '/' after the first character counts as a separator: "Menu/Sub/Param"
                // gives "Param", while "/Param" stays "/Param".
                int iSeperatorIndex = m_strParam1.LastIndexOf('/');
                if (iSeperatorIndex > 0)
                {
                    m_strParam1WithoutPath = m_strParam1.Substring(iSeperatorIndex + 1);
                }
                else
                {
                    m_strParam1WithoutPath = m_strParam1;
                }

                // Parsed the same way as XMLStringVar; the short name becomes the default label
                // text and the name of the observed variable.
                m_strParam2 = GetInitParameter("IndexVar");
                if (m_strParam2 == null || m_strParam2 == "")
                {
                    CWLog.Log(string.Format("Parsing of IndexVar failed: '{0}'", InitString));
                }
                iSeperatorIndex = m_strParam2.LastIndexOf('/');
                if (iSeperatorIndex > 0)
                {
                    m_strParam2WithoutPath = m_strParam2.Substring(iSeperatorIndex + 1);
                }
                else
                {
                    m_strParam2WithoutPath = m_strParam2;
                }

                m_bOnline = false;
                // Only the exact text "enabled" turns online mode on; any other value or a missing
                // parameter leaves offline access.
                if( GetInitParameter("Mode") == "enabled" )
                {
                    m_bOnline = true; // online mode if Mode:enabled
                }

                // Reset first so debug logging is on only when Debug is exactly "enabled".
                CWLog.LogDebugInfoAllowed = false;
                if (GetInitParameter("Debug") == "enabled")
                {
                    CWLog.LogDebugInfoAllowed = true;
                }

                m_bDisplayConfirmation = false;
                if (GetInitParameter("DisplayConfirmation") == "enabled")
                {
                    m_bDisplayConfirmation = true;
                }

                // Hands the label, combo, read-only text box and status picture to the base class
                // for layout, with the short parameter name as the initial label text.
                SetControls(ComboLabel, m_strParam2WithoutPath, -2, Combo,
                    ReadOnlyTextBox, 0, StatusPictureBox, 0);

                // The parser is created before observers are registered, so the first XML update
                // finds it ready.
                m_XMLParser = new CXMLParser();

                // Set before the observers are added, so an XML update that arrives during
                // registration already rebuilds the list.
                m_bInitialized = true;

                CWLog.LogDebugInfo("Initialize successfully finished");

                //-----------------------------------
                // Register the observer(s) to the param

                this.ComponentManager.AddComponent("CWSingleObserverForFstParamValue",
                    new CWGenericSDKModule.CWSingleObserver(
                    m_bOnline ? enumSDKAccessType.SDKAccessOnline : enumSDKAccessType.SDKAccessOffline,
                    m_strParam1WithoutPath,
                    this,
                    (int)enumObserver.ObserverParam1Value,
                    new enumSDKStdAttributeObserver[] { enumSDKStdAttributeObserver.SDKStdAttributeObserverValue }));
                
                // The second parameter gets three observers, one each for value, handling and
                // status; all report through this object's OnUpdate with their own enumObserver
                // id.
                this.ComponentManager.AddComponent("CWSingleObserverForSndParamValue",
                    new CWGenericSDKModule.CWSingleObserver(
                    m_bOnline ? enumSDKAccessType.SDKAccessOnline : enumSDKAccessType.SDKAccessOffline,
                    m_strParam2WithoutPath,
                    this,
                    (int)enumObserver.ObserverParam2Value,
                    new enumSDKStdAttributeObserver[] { enumSDKStdAttributeObserver.SDKStdAttributeObserverValue }));

                this.ComponentManager.AddComponent("CWSingleObserverForSndParamHandling",
                    new CWGenericSDKModule.CWSingleObserver(
                    m_bOnline ? enumSDKAccessType.SDKAccessOnline : enumSDKAccessType.SDKAccessOffline,
                    m_strParam2WithoutPath,
                    this,
                    (int)enumObserver.ObserverParam2Handling,
                    new enumSDKStdAttributeObserver[] { enumSDKStdAttributeObserver.SDKStdAttributeObserverHandling }));

                this.ComponentManager.AddComponent("CWSingleObserverForSndParamStatus",
                    new CWGenericSDKModule.CWSingleObserver(
                    m_bOnline ? enumSDKAccessType.SDKAccessOnline : enumSDKAccessType.SDKAccessOffline,
                    m_strParam2WithoutPath,
                    this,
                    (int)enumObserver.ObserverParam2Status,
                    new enumSDKStdAttributeObserver[] { enumSDKStdAttributeObserver.SDKStdAttributeObserverStatus }));

                // The user-level and data-set-lock observers always use offline access, whatever
                // the Mode parameter says.
                this.ComponentManager.AddComponent(_strUserLevel,
                    new CWGenericSDKModule.CWSingleObserver(
                    enumSDKAccessType.SDKAccessOffline,
                    _strUserLevel,
                    this,
                    (int)enumObserver.ObserverUserLevel,
                    new enumSDKStdAttributeObserver[] { enumSDKStdAttributeObserver.SDKStdAttributeObserverValue }));

                this.ComponentManager.AddComponent(_strDataSetLock,
                    new CWGenericSDKModule.CWSingleObserver(
                    enumSDKAccessType.SDKAccessOffline,
                    _strDataSetLock,
                    this,
                    (int)enumObserver.ObserverDataSetLock,
                    new enumSDKStdAttributeObserver[] { enumSDKStdAttributeObserver.SDKStdAttributeObserverValue }));
            }
            catch (Exception e)
            {
                // Logged only; the control stays in whatever partly initialised state it reached.
                CWLog.Log(string.Format("exception: {0}", e.ToString()));
            }
        }

        /// <summary>
        /// The label and items are chosen by CurrentLanguageID inside ActualizeComboBoxContent, so
        /// rebuilding is all a language change needs.
        /// </summary>
        protected override void OnLangIDChange(string strNewLangId)
        {
            //-----------------------------------
            // On a change of the language the control must get the new
            // appropriated label string.

            // Actualize the control content
            ActualizeComboBoxContent();
        }


        #endregion

        #region CWGenericSDKModule.IXPObserverCallback implementation

        /// <summary>
        /// Dispatches first on the kind of attribute and then on the variable id given at
        /// registration; every exception, including failed casts of varNewValue, is logged together
        /// with the XML variable path.
        /// </summary>
        public void OnUpdate(int iVariable, enumSDKStdAttributeObserver enObserver, object varNewValue)
		{
	        try
            {
                switch (enObserver)
                {
                    case enumSDKStdAttributeObserver.SDKStdAttributeObserverValue:
                        switch ((enumObserver)iVariable)
                        {
                            case enumObserver.ObserverParam1Value:
                                {
                                    CWLog.LogDebugInfo(string.Format("Value1: {0}", varNewValue));

                                    // A null XML value is ignored and the previous list stays in
                                    // place.
                                    if (varNewValue != null)
                                    {
                                        // The new XML text replaces the parser's configuration
                                        // before the list is rebuilt from it.
                                        m_XMLParser.XMLConfig = varNewValue.ToString();
                                        ActualizeComboBoxContent();
                                    }
                                    break;
                                }
                            case enumObserver.ObserverParam2Value:
                                {
                                    CWLog.LogDebugInfo(string.Format("Value2: {0}", varNewValue));
                                    // A null value is passed on as well; it clears the selection.
                                    ActualizeComboBoxSelectedIndex(varNewValue); 
                                    break;
                                }
                            case enumObserver.ObserverUserLevel:
                                {
                                    // Unboxing to the enum requires varNewValue to be a boxed
                                    // value of the enum's underlying type; otherwise an
                                    // InvalidCastException is thrown and logged by the outer
                                    // catch.
                                    Handle_UserLevelUpdate((CWBaseSDKControl.enUserLevel)varNewValue);
                                    break;
                                }
                            case enumObserver.ObserverDataSetLock:
                                {
                                    // The unboxing cast needs a boxed int; other types throw
                                    // InvalidCastException, which the outer catch logs.
                                    Handle_DataSetLock((int)varNewValue);
                                    break;
                                }
                            default:
                                {
                                    CWLog.LogDebugInfo(string.Format("unexpected attribute type: {0}", iVariable));
                                    break;
                                }
                        }
                        break;

                    case enumSDKStdAttributeObserver.SDKStdAttributeObserverHandling:
                        if( (enumObserver)iVariable == enumObserver.ObserverParam2Handling )
                        {
                            CWLog.LogDebugInfo(string.Format("Handling: {0}", varNewValue));

                            // Writable only when bit 0x02 is set and none of bits 0x04 to 0x80 are
                            // set: 2 and 3 are writable, while 1, 6 and null show the read-only
                            // box.
                            bool bWorking = false;
                            if (varNewValue != null)
                            {
                                int iHandling = Convert.ToInt32(varNewValue);
                                if ((iHandling & 0xFC) == 0 && (iHandling & 0x02) != 0)
                                {
                                    bWorking = true;
                                }
                            }

                            // Both controls are refreshed in either branch so the switch between
                            // combo and text box is drawn at once.
                            if (bWorking)
                            {
                                Combo.Show();
                                ReadOnlyTextBox.Hide();
                                Combo.Refresh();
                                ReadOnlyTextBox.Refresh();
                            }
                            else
                            {
                                // show the selected text read-only
                                string strText = Combo.SelectedItem != null ? Combo.SelectedItem.ToString() : String.Empty;
                                Combo.Hide();
                                ReadOnlyTextBox.Text = strText;
                                ReadOnlyTextBox.Show();
                                Combo.Refresh();
                                ReadOnlyTextBox.Refresh();
                            }
                        }
                        else
                        {
                            CWLog.LogDebugInfo(string.Format("unexpected attribute type: {0}", iVariable));
                        }
                        break;

                    case enumSDKStdAttributeObserver.SDKStdAttributeObserverStatus:
                        if ( (enumObserver)iVariable == enumObserver.ObserverParam2Status )
                        {
                            // Stays Invalid for SDKObserverStatusMax and for unknown values;
                            // SetIcon then logs it and falls back to the Error image.
                            enumStatusIcon enStatus = enumStatusIcon.StatusIconInvalid;
                            CWLog.LogDebugInfo(string.Format("Status: {0}", varNewValue));

                            // The unboxing cast throws for a value that is not a boxed status enum
                            // or its underlying type; the outer catch logs it.
                            switch ((enumSDKObserverStatusType)varNewValue)
                            {
                                case enumSDKObserverStatusType.SDKObserverStatusBlank:
                                    enStatus = enumStatusIcon.StatusIconBlank;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusComError:
                                    enStatus = enumStatusIcon.StatusIconComError;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusComWarning:
                                    enStatus = enumStatusIcon.StatusIconComWarning;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusDefault:
                                    enStatus = enumStatusIcon.StatusIconDefault;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusError:
                                    enStatus = enumStatusIcon.StatusIconError;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusGreen:
                                    enStatus = enumStatusIcon.StatusIconGreen;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusGrey:
                                    enStatus = enumStatusIcon.StatusIconGrey;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusRed:
                                    enStatus = enumStatusIcon.StatusIconRed;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusToBeWritten:
                                    enStatus = enumStatusIcon.StatusIconToBeWritten;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusUndef:
                                    enStatus = enumStatusIcon.StatusIconUndef;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusValid1:
                                    enStatus = enumStatusIcon.StatusIconValid1;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusValid2:
                                    enStatus = enumStatusIcon.StatusIconValid2;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusValidDynStart:
                                    enStatus = enumStatusIcon.StatusIconValidDynStart;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusValidOffline:
                                    enStatus = enumStatusIcon.StatusIconValidOffline;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusYellow:
                                    enStatus = enumStatusIcon.StatusIconYellow;
                                    break;
                                case enumSDKObserverStatusType.SDKObserverStatusMax:
                                    break;
                                default:
                                    CWLog.LogDebugInfo(string.Format("unexpected status attribute: {0}", 
                                        varNewValue != null ? varNewValue.ToString() : "null"));
                                    break;
                            } 
                            // Every status ends here, so the icon is updated even for unexpected
                            // values.
                            SetIcon( enStatus );
                        }
                        else
                        {
                            CWLog.LogDebugInfo(string.Format("unexpected attribute type: {0}", iVariable));
                        }
                        break;
                    default:
                        CWLog.LogDebugInfo(string.Format("unexpected attribute type: {0}", enObserver));
                        break;
                }

		    }
		    catch ( Exception e ) 
            {
                CWLog.Log(string.Format("exception: {0}, DTM id: {1}", e.ToString(), m_strParam1 ));
            }
		}

        /// <summary>
        /// The level is stored for Handle_DataSetLock. Together the two handlers keep the combo
        /// enabled exactly when the level is above operator and the lock is zero.
        /// </summary>
        private void Handle_UserLevelUpdate(CWBaseSDKControl.enUserLevel varNewValue)
        {
            _UserLevel = varNewValue;
            switch (varNewValue)
            {
                case CWGenericSDKModule.CWBaseSDKControl.enUserLevel.enUserLevelOperator:
                    Combo.Enabled = false;
                    break;
                default:
                    // A non-operator level enables the combo only while no data-set lock is set.
                    if (0 == _DataSetLock)
                    {
                        Combo.Enabled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// The lock is stored for Handle_UserLevelUpdate, which checks it before enabling the
        /// combo.
        /// </summary>
        private void Handle_DataSetLock(int iDataSetLock)
        {
            _DataSetLock = iDataSetLock;
            if (iDataSetLock != 0)
            {
                // disable when lock is set
                Combo.Enabled = false;
            }
            else
            {
                // enable only in 'engineer' and 'product' mode
                if (_UserLevel != CWGenericSDKModule.CWBaseSDKControl.enUserLevel.enUserLevelOperator)
                {
                    Combo.Enabled = true;
                }
            }
        }


        /// <summary>
        /// Turns a received integer into a list position. For example, with entries valued 10, 20
        /// and 30, a value of 20 selects index 1, while 40 or null clears the selection.
        /// </summary>
        private void ActualizeComboBoxSelectedIndex( object varNewValue )
        {
    		try
            {
                // Get indexed value ...
                int iCurrentSelectedIndex = c_iInvalidIndex;

                // Conversion failures, such as non-numeric text, throw inside the try and are only
                // logged.
                CWLog.LogDebugInfo(string.Format("iNewValue: {0}", varNewValue != null ? varNewValue : "null"));

                if (varNewValue != null)
                {
                    // Each item control has an associated integer value. 
                    // Find the item which has the associated value received as a parameter.
                    m_iSelectedValue = Convert.ToInt32(varNewValue);
                    // The value is stored before the lookup, so ActualizeComboBoxContent can retry
                    // the match once the list is filled.
                    iCurrentSelectedIndex = GetIndexAccordingToValue(m_iSelectedValue);
                }
                
                // ... and actualize the combobox
                if (iCurrentSelectedIndex != Combo.SelectedIndex)
                {
                    // Remove event handler to prevent recursion
                    Combo.SelectedIndexChanged -= new System.EventHandler(this.Combo_SelectedIndexChanged);

                    // The handler is detached around this assignment so that a value coming from
                    // the SDK is not written straight back by Combo_SelectedIndexChanged.
                    Combo.SelectedIndex = iCurrentSelectedIndex;
                    CWLog.LogDebugInfo(string.Format("SelectedIndex actualized: {0}", iCurrentSelectedIndex));

                    // Add event handler again
                    Combo.SelectedIndexChanged += new System.EventHandler(this.Combo_SelectedIndexChanged);

                    // Refresh display of the combobox
                    ComboLabel.Refresh();
                    // SetIcon() then shows the Error image only if no entry matched; otherwise the
                    // icon stays as it was.
                    Combo.Refresh();

                    // Write icon (depending on the selection)
                    SetIcon();
                }
            }
		    catch ( Exception e ) 
            {
            
                CWLog.Log(string.Format("exception: {0}", e.ToString()));
            }
        }

		
		/// <summary>
		/// Rebuilds the label and list from the parser's current XML. It keeps the old selection
		/// position, or else matches the stored value, and requests more width when the longest
		/// entry needs it.
		/// </summary>
		private void ActualizeComboBoxContent()
		{
		
			try
			{
                CWLog.LogDebugInfo("+ActualizeComboBoxContent");

				// Before initialisation, or after release, only the refreshes at the end run.
				if( m_bInitialized == true )
				{	
					ComboItem [] arParsedComboItems = null;
                    string strLabel;

                    Focus();

                    // Parse config-information ...
                    CWLog.LogDebugInfo(string.Format("\tParsed string: {0}", m_XMLParser.XMLConfig));
                    // The current language is used only when it is set and the XML defines it for
                    // this parameter; otherwise the default language's label and items are read.
                    if (base.CurrentLanguageID != null && base.CurrentLanguageID != string.Empty &&
                        m_XMLParser.IsLanguageDefined(base.CurrentLanguageID, m_strParam2WithoutPath) == true )
                    {
                        m_XMLParser.GetComboboxLabel(base.CurrentLanguageID, m_strParam2WithoutPath, out strLabel);
                        m_XMLParser.GetItemsByLanguage(base.CurrentLanguageID, m_strParam2WithoutPath, ref arParsedComboItems);
                    }
                    else
                    {
                        m_XMLParser.GetComboboxLabelByDefaultLanguage(m_strParam2WithoutPath, out strLabel);
                        m_XMLParser.GetItemsByDefaultLanguage(m_strParam2WithoutPath, ref arParsedComboItems);
                    }

                    // Fix to enable hyperlink for label: special prefix
                    SetDefaultLabel(strLabel);

					CWLog.LogDebugInfo(string.Format("list count: {0}", arParsedComboItems != null ? arParsedComboItems.GetLength(0) : 0));
					// A failed parse is logged, and the old list and item array are left as they
					// were.
					if ( arParsedComboItems == null )
					{
						CWLog.Log(string.Format("item parsing failed {0}", m_strParam1 ));
					}
					else
					{
                        // Check if the old combobox content differs from the new one
						if( CompareComboContent( arParsedComboItems ) == false )
						{
							// If the old and the new one differs..

							Combo.BeginUpdate();
							// EndUpdate in the finally block keeps the combo from staying in
							// update mode if filling throws.
							try
							{
                            
                                // save old selection
                                int iIndex = Combo.SelectedIndex;


                                // First delete all old items and initialize item array
								Combo.Items.Clear();
								// The array is rebuilt at the parsed length, so position i in it
								// always matches Combo.Items[i].
								m_arComboItems = null;
								m_arComboItems = new ComboItem[ arParsedComboItems.GetLength(0) ];
							
                                int iComboIndex = 0;
                                // The longest entry is picked by character count, not by measured
                                // width, before being measured once below.
                                string strLargestString = "";
                                // copy new items in the combobox and in the item array (important for the later index event)
							    foreach(ComboItem item in arParsedComboItems)
							    {
								    Combo.Items.Add(item.Item);
                                    if( strLargestString.Length < item.Item.Length)
                                    {
                                        strLargestString = item.Item;
                                    }
								    m_arComboItems[iComboIndex++]=new ComboItem(item.Item, item.Value);
							    }


							    // Detect necessary width
                                SizeF strSize;
                                using (Graphics graphics = this.CreateGraphics())
                                {
                                    strSize = graphics.MeasureString(strLargestString, Combo.Font);
                                }
                                // Width is the measured text width plus 1, plus the width of a
                                // vertical scroll bar, plus two edges. For example, 120.6 px of
                                // text with a 17 px scroll bar and 2 px edges gives 120 + 1 + 17 +
                                // 4 = 142.
                                RequestedSndCtrlWidth = (int)strSize.Width + 1 + API.GetSystemMetrics((int)API.SystemMetrics.SM_CXVSCROLL)
                                    + (API.GetSystemMetrics((int)API.SystemMetrics.SM_CXEDGE) * 2);

                                CWLog.LogDebugInfo(string.Format("combobox filled, list count: {0}", arParsedComboItems.GetLength(0)));

                                // Restore selection
                                if (iIndex >= 0 && iIndex < Combo.Items.Count)
                                {
                                    // Remove event handler to prevent recursion
                                    Combo.SelectedIndexChanged -= new System.EventHandler(this.Combo_SelectedIndexChanged);

                                    // The selection is restored by position, not by value, and
                                    // only if that position still exists; the handler is detached
                                    // so no write is triggered.
                                    Combo.SelectedIndex = iIndex;
                                    CWLog.LogDebugInfo(string.Format("SelectedIndex actualized: {0}", iIndex));

                                    // Add event handler again
                                    Combo.SelectedIndexChanged += new System.EventHandler(this.Combo_SelectedIndexChanged);
                                }
                            }
							finally
							{
								Combo.EndUpdate();
							}
						}

						// The layout is redone only when a requested width exceeds what the label
						// or combo currently has.
						if( RequestedFstCtrlWidth > ComboLabel.Width ||
							RequestedSndCtrlWidth > Combo.Width )
						{
							RefreshLayout();
						}

                        // Covers an index value that arrived before the list existed: once the
                        // entries are present, the stored value is looked up again and selected
                        // without writing.
                        if (Combo.SelectedIndex == c_iInvalidIndex && m_iSelectedValue != c_iInvalidIndex)
                        {
                            int iCurrentSelectedIndex = GetIndexAccordingToValue(m_iSelectedValue);
                            if (iCurrentSelectedIndex != c_iInvalidIndex)
                            {
                                // Remove event handler to prevent recursion
                                Combo.SelectedIndexChanged -= new System.EventHandler(this.Combo_SelectedIndexChanged);

                                Combo.SelectedIndex = iCurrentSelectedIndex;
                                CWLog.LogDebugInfo(string.Format("SelectedIndex actualized: {0}", iCurrentSelectedIndex));

                                // Add event handler again
                                Combo.SelectedIndexChanged += new System.EventHandler(this.Combo_SelectedIndexChanged);
                            }
                        }
					}
				}

				// These refreshes run on every call, even before initialisation.
				ComboLabel.Refresh();
				Combo.Refresh();
                StatusPictureBox.Refresh();
			}
			catch ( Exception e) 
            {
                 CWLog.Log(string.Format("exception: {0}", e.ToString()));
            }
		}

		/// Fix to enable hyperlink and tooltip from linklabel control:
		/// - SetText for LinkLabel control must always not begin with string @
		/// - It's possible to change the hyperlink and tooltip now with the property page
		/// - Set the property 'LinkClicked" and 'ToolTiop' to 'True'
		private void SetDefaultLabel(string defaultLabel)
		{
			// For example, "@Speed" is shown as "Speed" with a link area starting past the end of
			// any label text, so nothing is a link; without the prefix, the LinkLabel's existing
			// link area is kept.
			if (defaultLabel.StartsWith(_strNoHyperLinkLabelPrefix))
			{
				defaultLabel = defaultLabel.Remove(0, _strNoHyperLinkLabelPrefix.Length);
				ComboLabel.LinkArea = new LinkArea(10000, 0);
			}
			ComboLabel.Text = defaultLabel;
		}

        /// <summary>
        /// Splits IndexVar at its last '/' into parameter and menu path. For example,
        /// "/Root/Setup/Mode" gives the parameter "Mode" and the menus "Root" and "Setup", each
        /// resolved in order to an object id.
        /// </summary>
        private bool CreateObjectsForMenuPath(out ISDKDDObjectID pObjectParamId, out ArrayList alpObjectMenuIds)
        {
            string strParameter = null;
            string strMenuPath = null;
            string strMenu;
            int iPosPath;
            pObjectParamId = null;
            alpObjectMenuIds = null;
            bool bRet = true;

            // Extract menu path and parameter (two params in one, from the ctrl file)
            iPosPath = m_strParam2.LastIndexOf('/');
            // A path with no '/' after the first character, such as "Mode" or "/Mode", is rejected
            // before any lookup.
            if (iPosPath > 0)
            {
                strParameter = m_strParam2.Substring(iPosPath + 1);
                strMenuPath = m_strParam2.Substring(0, iPosPath);
            }
            else
            {
                CWLog.Log(string.Format("Invalid menu path: '{0}'", m_strParam2));
                bRet = false;
                return bRet;
            }

            // Get parameter
            pObjectParamId = SDKManager.GetObjectID((m_bOnline) ? enumSDKAccessType.SDKAccessOnline : enumSDKAccessType.SDKAccessOffline,
                strParameter);

            // Get menu structure from menu path
            if (strMenuPath[0] == '/')
            {
                strMenuPath = strMenuPath.Substring(1, strMenuPath.Length - 1);
            }

            // A path such as "//Mode" leaves an empty menu path after the strip and is rejected.
            if (strMenuPath == String.Empty)
            {
                CWLog.Log(string.Format("Invalid menu path: '{0}'", m_strParam2));
                bRet = false;
            }
            else
            {
                alpObjectMenuIds = new ArrayList();

                bRet = true;
                // Each pass takes the text up to the next '/' as one menu name; the last piece,
                // having no '/', ends the loop.
                do
                {
                    iPosPath = strMenuPath.IndexOf('/');
                    if (iPosPath >= 0)
                    {
                        strMenu = strMenuPath.Substring(0, iPosPath);
                        strMenuPath = strMenuPath.Substring(iPosPath + 1);
                    }
                    else
                    {
                        strMenu = strMenuPath;
                        strMenuPath = String.Empty;
                    }

                    // Get object id for menu ...
                    ISDKDDObjectID pObjectMenuId = SDKManager.GetObjectID((m_bOnline) ? enumSDKAccessType.SDKAccessOnline : enumSDKAccessType.SDKAccessOffline,
                        strMenu);
                    // The first menu name that does not resolve stops the walk and makes the whole
                    // call fail.
                    if (pObjectMenuId == null)
                    {
                        CWLog.Log(string.Format("Parameter to write not found: '{0}'", m_strParam2));
                        bRet = false;
                        break;
                    }

                    // ... and add it to the object list
                    alpObjectMenuIds.Add(pObjectMenuId);

                } while (strMenuPath != String.Empty);

                // Success also needs at least one resolved menu, since the writer enters the last
                // menu in the list.
                if (bRet == true)
                {
                    bRet = false;
                    if (alpObjectMenuIds == null || alpObjectMenuIds.Count == 0)
                    {
                        CWLog.Log(string.Format("Parameter to write not found: '{0}'", m_strParam2));
                    }
                    else
                    {
                        bRet = true;
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Writes the value of the selected entry through the SDK. It starts each menu from
        /// outermost to innermost, then enters, executes with the entry's value and exits on the
        /// innermost menu. Success shows ValidOffline, which SetIcon turns into Blank when that
        /// index is in the image list; any failure or skipped step shows Error.
        /// </summary>
        private void WriteComboBoxIndex()
        {
            bool bOK = false;

            try
            {
                if (m_strParam2 != null && m_arComboItems != null)
                {
                    int iNewIndex = Combo.SelectedIndex;

                    // Look for corresponding value ...
                    if (iNewIndex != c_iInvalidIndex && iNewIndex < m_arComboItems.GetLength(0))
                    {
                        ComboItem item = m_arComboItems[iNewIndex];

                        // ... and write to parameter, if valid
                        if (item != null && SDKProcessing != null)
                        {
                            ISDKDDObjectID pObjectParamId;
                            ArrayList alpObjectMenuIds;

                            // If the path cannot be resolved, no menu is started.
                            if (CreateObjectsForMenuPath(out pObjectParamId, out alpObjectMenuIds) == true)
                            {
                                foreach (ISDKDDObjectID pObjectMenuId in alpObjectMenuIds)
                                {
                                    SDKProcessing.StartMenu(pObjectMenuId, null);
                                }

                                // Extract menu path and parameter (two params in one, from the ctrl file)
                                int iPosPath = m_strParam2.LastIndexOf('/');
                                if (iPosPath <= 0)
                                {
                                    CWLog.Log(string.Format("Invalid menu path: '{0}'", m_strParam2));
                                }
                                else
                                {
                                    String strParameter = m_strParam2.Substring(iPosPath + 1);

                                    // The innermost menu, which is the last one added, hosts the
                                    // parameter.
                                    ISDKDDObjectID pObjectMenuId = (ISDKDDObjectID)alpObjectMenuIds[alpObjectMenuIds.Count - 1];
                                    try
                                    {
                                        SDKProcessing.EnterMenuObject(pObjectMenuId, pObjectParamId, null);
                                        SDKProcessing.ExecuteMenuObject(pObjectMenuId, pObjectParamId, item.Value, null);
                                        SDKProcessing.ExitMenuObject(pObjectMenuId, pObjectParamId, null);
                                    }
                                    finally
                                    {
                                        // Menus are exited in reverse order of starting, and in a
                                        // finally block so they are closed even if entering,
                                        // executing or exiting the parameter throws.
                                        for (int i = alpObjectMenuIds.Count - 1; i >= 0; i--)
                                        {
                                            SDKProcessing.ExitMenu((ISDKDDObjectID)alpObjectMenuIds[i], null);
                                        }
                                    }

                                    bOK = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CWLog.Log(string.Format("exception: {0}", e.ToString()));
            }

            SetIcon(bOK ? enumStatusIcon.StatusIconValidOffline : enumStatusIcon.StatusIconError);
        }

        /// <summary>
        /// Returns the position of the first entry with the given value, so of duplicate values
        /// only the first is found. Null entries are skipped but still counted, which keeps
        /// positions aligned with Combo.Items.
        /// </summary>
        private int GetIndexAccordingToValue(int iValue)
        {
            int iIndex = c_iInvalidIndex;

            if (m_arComboItems != null)
            {
                int iCount = 0;
                foreach (ComboItem item in m_arComboItems)
                {
                    if (item != null && item.Value == iValue)
                    {
                        iIndex = iCount;
                        break;
                    }
                    iCount++;
                }
            }

            return iIndex;
        }

        /// <summary>
        /// True only when both arrays have the same length and every pair matches by
        /// ComboItem.Compare. A null new array counts as the same only when the combo is empty, and
        /// the first fill, with m_arComboItems still null, always counts as different.
        /// </summary>
        private bool CompareComboContent(ComboItem[] arNewComboItems)
        {
            bool bSame = false;

            if ( arNewComboItems == null )
            {
                if((null != Combo) && (0 == Combo.Items.Count))
                {
                    // Empty is ok
                    bSame = true;
                }
            }
            else if (   m_arComboItems != null &&
                        arNewComboItems.GetLength(0) == m_arComboItems.GetLength(0))
            {
                int i = 0;
                bSame = true;

                foreach (ComboItem item in arNewComboItems)
                {
                    ComboItem temp = m_arComboItems[i];

                    if (item == null || temp == null)
                    {
                        bSame = false;
                        break;
                    }
                    if (!item.Compare(temp))
                    {
                        bSame = false;
                        break;
                    }
                    ++i; // Next item from the list
                }
            }

            return bSame;
        }

        /// <summary>
        /// Picks an image index and then narrows what is shown: only Error, Blank and Edit reach
        /// the picture box, and every other valid index, including Undef or Red, is shown as Blank.
        /// </summary>
        private void SetIcon(enumStatusIcon enIconIndex)
        {
            // Fix to handle exception, if the given icon was not found in the icon list
            int iIndex = (int)enumStatusIcon.StatusIconError;
            // Undef is taken without the range check, and the display rule below then turns it
            // into Blank.
            if (enIconIndex == enumStatusIcon.StatusIconUndef)
            {
                iIndex = (int)enumStatusIcon.StatusIconUndef;
            }
			else if (enIconIndex < (enumStatusIcon)0 || enIconIndex >= (enumStatusIcon)imageList1.Images.Count)
			{
				// An out-of-range value, such as Invalid (-1), keeps the Error index.
				CWLog.Log(string.Format("invalid icon index: {0}", enIconIndex));
			}
			else
			{
				// Normal icon setting, without fallback icon
				iIndex = (int)enIconIndex;
			}

            // Write the given icon to the SDK status display area ...
            if ((iIndex != (int)enumStatusIcon.StatusIconError) &&
                (iIndex != (int)enumStatusIcon.StatusIconBlank) &&
                (iIndex != (int)enumStatusIcon.StatusIconEdit))
            {
                iIndex = (int)enumStatusIcon.StatusIconBlank;
            }
            // Indexing assumes the image list holds at least as many images as the chosen index
            // requires.
            StatusPictureBox.Image = imageList1.Images[iIndex];
            StatusPictureBox.Refresh();
        }

        /// <summary>
        /// Used after a value update: when no entry matched, the Error image is shown; with a
        /// selection, the icon is left untouched.
        /// </summary>
        private void SetIcon()
        {
            // Set icon depending on the content of the combobox
            if (Combo.SelectedIndex == -1)
            {
                int iIndex = (int)enumStatusIcon.StatusIconError;
                StatusPictureBox.Image = imageList1.Images[iIndex];
                StatusPictureBox.Refresh();
            }
        }

		/// Register desription into the registry under HKEY_CLASSES_ROOT\CLSID\{GUID}
		[ComRegisterFunction]
		static void ComRegister(Type t)
		{
			// Opens the class key for writing and adds the Control subkey, a MiscStatus default
			// value, the type library id and a major.minor version beneath it.
			String strKeyname = @"CLSID\" + t.GUID.ToString("B");
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(strKeyname, true))
			{
				using(key.CreateSubKey("Control"))
				{}

				using (RegistryKey subkey = key.CreateSubKey("MiscStatus"))
				{
					// The default value of MiscStatus is written as this fixed decimal text.
					subkey.SetValue("", "131457");
				}

				using (RegistryKey subkey = key.CreateSubKey("TypeLib"))
				{
					// Get GUID of typelib of the COMServer assembly
					Guid libid = Marshal.GetTypeLibGuidForAssembly(t.Assembly);
					// The type library id is derived from the assembly, so it follows the
					// assembly's own COM identity.
					subkey.SetValue("", libid.ToString("B"));
				}

				// Get major and minor version number from type and format it for registration
				using (RegistryKey subkey = key.CreateSubKey("Version"))
				{
					Version version = t.Assembly.GetName().Version;
					// For example, an assembly version 2.3.x.y is registered as "2.3"; 0.0 is
					// replaced by "1.0".
					string strVersion = string.Format("{0}.{1}", version.Major, version.Minor);
					if (strVersion == "0.0")
					{
						// default version 1.0
						strVersion = "1.0";
					}
					subkey.SetValue("", strVersion);
				}
			}
 		}

		/// Remove description from the registry under HKEY_CLASSES_ROOT\CLSID\{GUID}
		[ComUnregisterFunction]
		static void ComUnregister(Type t)
		{
			String strKeyname = @"CLSID\" + t.GUID.ToString("B");
			// Deletes the whole CLSID key for this class, including the subkeys added by
			// ComRegister.
			Registry.ClassesRoot.DeleteSubKeyTree(strKeyname);
		}

        #endregion

        #region System.Windows.Forms.Control overrides
        
        // Implement the controls logic here
        private void Control_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Re-paint the control
			ComboLabel.Refresh();
			// Each paint of the host control forces all four child controls to redraw.
			Combo.Refresh();
            ReadOnlyTextBox.Refresh();
            StatusPictureBox.Refresh();
		}

        #endregion

        #region Event handler

        /// <summary>
        /// Only user changes reach here, because programmatic selection changes detach this handler
        /// first. Without confirmation the value is written at once; with confirmation only the
        /// Edit icon is shown until Enter.
        /// </summary>
        private void Combo_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (m_bDisplayConfirmation == false)
                {
                    WriteComboBoxIndex();
                }
                else
                {
                    SetIcon(enumStatusIcon.StatusIconEdit);
                }
            }
            catch (Exception exc)
            {
                CWLog.Log(string.Format("exception: {0}, DTM id: {1}",
                    exc.ToString(), m_strParam1 ));
            }
        }
        
        private void Combo_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    // Only Enter with confirmation enabled writes the value; Escape and other keys
                    // have no effect here.
                    if (e.KeyData == Keys.Enter || e.KeyData == Keys.Escape)
                    {
                        if (m_bDisplayConfirmation == true)
                        {
                            if (e.KeyData == Keys.Enter)
                            {
                                WriteComboBoxIndex();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                CWLog.Log(string.Format("exception: {0}, DTM id: {1}",
                    exc.ToString(), m_strParam1 ));
            }
        }

        private void Combo_LostFocus(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Keeps the drop-down list as wide as the combo, so it grows along with the width set from
        /// the longest entry.
        /// </summary>
        private void Combo_Resize(object sender, System.EventArgs e)
        {          
            // Ensure that a necessary scroll-bar is always visible
            Combo.DropDownWidth = Combo.Width;
        }

        #endregion

	}
}
