/*
 * Provides an about box control that is registered for COM and fills the generic base dialog with
 * product text, a serial number and optional logo bitmaps. On COM registration it adds Control,
 * MiscStatus, TypeLib and Version entries under the class's CLSID key, and on unregistration it
 * deletes that whole key. The constructor builds three transparent picture boxes, and
 * OnInitialized later loads bitmaps from the SDK data path into them. The label and value
 * overrides supply fixed strings, the data path, and a serial number looked up under the license
 * server registry key.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GenericAboutBox;
using Microsoft.Win32;
using CWBaseSDKControl;
using PrisaLio;
using System.IO;

namespace ZenbeFen.AboutBox
{
    // FF H1 Comm DTM About Box
    [ComVisible(true)]
    [ProgId("ZenbeFen.AboutBox.H1CommDTMFFAboutBox")]
    public class H1CommDTMFFAboutBox : GenericAboutBox.GenericAboutBox
    {
        /// <summary>
        /// Path under HKEY_LOCAL_MACHINE whose subkeys each describe one licensed product by
        /// PRODUCT and SERIAL values.
        /// </summary>
        const string _cstrRegLicServerKeyName = @"SOFTWARE\ZenbeFen\LicenseServer";
        const string _cstrRegSerialKeyName = "SERIAL";
        const string _cstrRegProcuctKeyName = "PRODUCT";

        /// <summary>
        /// Compared with == against each subkey's PRODUCT value, so the match is exact and
        /// case-sensitive.
        /// </summary>
        const string _cstrRegProductName = "CW FF H1 Comm DTM";

        // The COM registration methods below are necessary to register/unregister the control for COM access from Delphi/Visual C/etc

        /// <summary>
        /// About Box Constructor
        /// </summary>
        public H1CommDTMFFAboutBox()
        {
            InitializeComponent();
        }

        #region "COM Registration"

        /// <summary>
        /// Runs during COM registration of the assembly, after the standard CLSID entries for the
        /// type exist, so it opens that key writable and adds to it.
        /// </summary>
        [ComRegisterFunction]
        private static void ComRegister(Type t)
        {
            // The "B" format puts braces around the GUID, matching the form of CLSID subkey names.
            string subKey = @"CLSID\" + t.GUID.ToString("B");

            using (RegistryKey rk = Registry.ClassesRoot.OpenSubKey(subKey, true))
            {
                // Mark the control as Insertable and Activateable.
                rk.CreateSubKey("Control").Close();
                using (RegistryKey miscKey = rk.CreateSubKey("MiscStatus"))
                    miscKey.SetValue("", "131457");

                // Required TypeLib key
                using (RegistryKey tlKey = rk.CreateSubKey("TypeLib"))
                {
                    // The TypeLib default value names the assembly's type library GUID, again in
                    // braces.
                    Guid tlGuid =
                      Marshal.GetTypeLibGuidForAssembly(t.Assembly);
                    tlKey.SetValue("", tlGuid.ToString("B"));
                }

                // Required Version key
                using (RegistryKey vKey = rk.CreateSubKey("Version"))
                {
                    Version ver = t.Assembly.GetName().Version;

                    string sVersion = String.Format("{0}.{1}", ver.Major, ver.Minor);
                    // An assembly version of 0.0.x.x is written as "1.0" rather than "0.0".
                    if (sVersion == "0.0")
                        sVersion = "1.0";	// can not be 0.0
                    vKey.SetValue("", sVersion);
                }
            }
        }

        /// <summary>
        /// Mirrors ComRegister and removes the CLSID key with all the subkeys added there.
        /// </summary>
        [ComUnregisterFunction]
        static void ComUnregister(Type t)
        {
            // Delete the key instantiated with ComRegister.
            string clsidKey = @"CLSID\" + t.GUID.ToString("B");
            // DeleteSubKeyTree throws if the key is already absent.
            Registry.ClassesRoot.DeleteSubKeyTree(clsidKey);

        }
        #endregion	

        #region CW FF CommDTM About Box Implementation

        #region Private Members

        #region Private Functions

        /// <summary>
        /// Places one 416x104 box at the top and two 60x60 boxes at the bottom corners, with no
        /// images yet; images are assigned in OnInitialized.
        /// </summary>
        private void InitializeComponent()
        {
            this.BackColor = SystemColors.Control;
            this.Name = "H1CommDTMFFAboutBox";

            pictureBoxTop = new TransparentPictureBox();
            pictureBoxBottomLeft = new TransparentPictureBox();
            pictureBoxBottomRight = new TransparentPictureBox();

            pictureBoxTop.Location = new System.Drawing.Point(16, 16);
            pictureBoxTop.Name = "pictureBoxTop";
            pictureBoxTop.Size = new System.Drawing.Size(416, 104);
            pictureBoxTop.TabIndex = 26;
            pictureBoxTop.TabStop = false;

            pictureBoxBottomLeft.Location = new System.Drawing.Point(16, 360);
            pictureBoxBottomLeft.Name = "pictureBoxBottomLeft";
            pictureBoxBottomLeft.Size = new System.Drawing.Size(60, 60);
            pictureBoxBottomLeft.TabIndex = 27;
            pictureBoxBottomLeft.TabStop = false;

            pictureBoxBottomRight.Location = new System.Drawing.Point(368, 360);
            pictureBoxBottomRight.Name = "pictureBoxBottomRight";
            pictureBoxBottomRight.Size = new System.Drawing.Size(60, 60);
            pictureBoxBottomRight.TabIndex = 28;
            pictureBoxBottomRight.TabStop = false;

            this.Controls.Add(pictureBoxBottomRight);
            this.Controls.Add(pictureBoxBottomLeft);
            this.Controls.Add(pictureBoxTop);
        }

        #endregion
        #region Private Variables
        private TransparentPictureBox pictureBoxTop;
        private TransparentPictureBox pictureBoxBottomLeft;
        private TransparentPictureBox pictureBoxBottomRight;
        #endregion
        #endregion

        #region Protected Functions
        /// <summary>
        /// Sets the bottom frame styles and loads all three images before handing on to the base
        /// class's initialization.
        /// </summary>
        protected override void OnInitialized()
        {
            this.BottomLeftBorderStyle = BorderStyle.FixedSingle;
            this.BottomLeftBackColor = SystemColors.Window;

            this.BottomRightBorderStyle = BorderStyle.FixedSingle;
            this.BottomRightBackColor = SystemColors.Window;

            Image imageTop = null;
            // Each Get...Image call reports whether a file was found, and InitializeBitmap shows
            // or hides the box accordingly.
            InitializeBitmap(pictureBoxTop, GetTopImage(out imageTop), imageTop);

            Image imageBottomLeft = null;
            InitializeBitmap(pictureBoxBottomLeft, GetBottomLeftImage(out imageBottomLeft), imageBottomLeft);

            Image imageBottomRight = null;
            InitializeBitmap(pictureBoxBottomRight, GetBottomRightImage(out imageBottomRight), imageBottomRight);

            base.OnInitialized();
        }

        /// <summary>
        /// Loads HeaderLogo.bmp from the SDK data path if it exists; otherwise it returns false
        /// with a null image.
        /// </summary>
        protected override bool GetBottomRightImage(out Image imageBottomRight)
        {
            bool bShowImage = false;
            imageBottomRight = null;
            string sCustomerPath = Path.Combine(this.SDKManager.DDInformation.DataPath, "HeaderLogo.bmp");
            if (File.Exists(sCustomerPath))
            {
                imageBottomRight = Image.FromFile(sCustomerPath);
                bShowImage = true;
            }
            return bShowImage;
        }

        /// <summary>
        /// Loads the same HeaderLogo.bmp as the bottom-right image, as a separate Image instance.
        /// </summary>
        protected override bool GetBottomLeftImage(out Image imageBottomLeft)
        {
            bool bShowImage = false;
            imageBottomLeft = null;
            string sCustomerPath = Path.Combine(this.SDKManager.DDInformation.DataPath, "HeaderLogo.bmp");
            if (File.Exists(sCustomerPath))
            {
                imageBottomLeft = Image.FromFile(sCustomerPath);
                bShowImage = true;
            }

            return bShowImage;
        }

        /// <summary>
        /// Uses SplashLogo.bmp from the data path for the top area, under the same found/not-found
        /// rule.
        /// </summary>
        protected override bool GetTopImage(out Image imageTop)
        {
            bool bShowImage = false;
            imageTop = null;
            string sCustomerPath = Path.Combine(this.SDKManager.DDInformation.DataPath, "SplashLogo.bmp");
            if (File.Exists(sCustomerPath))
            {
                imageTop = Image.FromFile(sCustomerPath);
                bShowImage = true;
            }

            return bShowImage;
        }
        /// <summary>
        /// When bShow is false the box is hidden and its existing Image is left unchanged.
        /// </summary>
        private void InitializeBitmap(PictureBox ctrlBitmap, bool bShow, Image imageNew)
        {
            ctrlBitmap.Visible = bShow;

            if (bShow)
            {
                ctrlBitmap.Image = imageNew;
            }
        }

        #region Protected MetaInfo

        /// <summary>
        /// Calls base.GetDTMVersion, which skips this class's override, so the version text comes
        /// from the base implementation. For a base result "1.2" the first line reads "FF CommDTM
        /// (FDT1.2) 1.2".
        /// </summary>
        protected override bool GetMetaInfo(out string strMeta1, out string strMeta2, out string strMeta3)
        {
            string sDTMVersion = string.Empty;

            base.GetDTMVersion(out sDTMVersion);

            strMeta1 = "FF CommDTM" + " (FDT1.2)" + " " + sDTMVersion;

            strMeta2 = @"ZenbeFen (c) 2007-2017 ZenbeFen GmbH";

            // This needs internal third Meta line - must be empty
            strMeta3 = string.Empty;
            return true;
        }

        protected override string GetManufacturerLabel()
        {
            return "Serial Number:";
        }

        /// <summary>
        /// Walks every product subkey under the license server key and takes SERIAL from the first
        /// one whose PRODUCT equals the product name. It always returns true, leaving an empty
        /// string when the key, the product or the serial is missing.
        /// </summary>
        protected override bool GetManufacturerName(out string serialNumber)
        {
            serialNumber = string.Empty;
            RegistryKey regLicServerKey = Registry.LocalMachine.OpenSubKey(_cstrRegLicServerKeyName);
            if (regLicServerKey != null)
            {
                string[] arrChildItemNames = regLicServerKey.GetSubKeyNames();

                foreach (string subKeyName in arrChildItemNames)
                {
                    RegistryKey regProductSubKey = regLicServerKey.OpenSubKey(subKeyName);
                    if (regProductSubKey != null)
                    {
                        // A missing PRODUCT value casts to null and simply fails the comparison.
                        if ((string)regProductSubKey.GetValue(_cstrRegProcuctKeyName) == _cstrRegProductName)
                        {
                            object objSerial = regProductSubKey.GetValue(_cstrRegSerialKeyName);
                            if (objSerial != null)
                                serialNumber = (string)objSerial;
                            // The matching subkey is closed before the loop exits; non-matching
                            // ones are closed in the else branch.
                            regProductSubKey.Close();
                            break;
                        }
                        else
                            regProductSubKey.Close();
                    }
                }
                // Closed only when it was opened; a null key skips the whole scan.
                regLicServerKey.Close();
            }
            return true;
        }

        protected override string GetDeviceLabel()
        {
            return "Communication Protocol:";
        }

        protected override bool GetDeviceName(out string communicationProtocol)
        {
            communicationProtocol = "FF";
            return true;
        }

        protected override string GetClassificationLabel()
        {
            return "Manufacturer:";
        }

        protected override bool GetClassificationName(out string manufacturer)
        {
            manufacturer = "Fabrikam Devices";
            return true;
        }

        protected override string GetDTMVersionLabel()
        {
            return "Classification:";
        }

        protected override bool GetDTMVersion(out string classification)
        {
            classification = "H1 Interface";
            return true;
        }
        protected override string GetDeviceTypeVersionLabel()
        {
            return "Installation Path:";
        }

        /// <summary>
        /// Returns the same data path the image lookups search.
        /// </summary>
        protected override bool GetDeviceTypeVersion(out string installationPath)
        {
            installationPath = this.SDKManager.DDInformation.DataPath;
            return true;
        }

        protected override string GetCompilationTimeLabel()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns false with an empty string, and the label override above is also empty.
        /// </summary>
        protected override bool GetCompilationTime(out string strCompilationTime)
        {
            strCompilationTime = string.Empty;
            return false;
        }
        #endregion
        #endregion
        #endregion
    }
}
