namespace MineLinDTM
{
    #region using statements

    using System;

    #endregion

    /// <summary>
    /// One FMS session on the H1 link: the communication reference handed to the child DTM, the
    /// device and VFD it is opened to, the NI descriptors of both and the connect reference of the
    /// child connection it belongs to.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class CFFCommunicationData
    {
        private string _strCommunicationReference;
        private string _strConnectCommRef;
        private string _strDeviceTag;
        private string _strVfdTag;
        private int _iProgress;
        private int _iNIDeviceID;
        private int _iNIVfdID;

        public CFFCommunicationData(string strCommunicationReference, string strDeviceTag, string strVfdTag, int iProgress)
        {
            _strCommunicationReference = strCommunicationReference;
            _strDeviceTag = strDeviceTag;
            _strVfdTag = strVfdTag;
            _iProgress = iProgress;
        }

        public string CommunicationReference
        { get { return _strCommunicationReference; } }

        public string ConnectCommRef
        { get { return _strConnectCommRef; } set { _strConnectCommRef = value; } }

        public string DeviceTag
        { get { return _strDeviceTag; } }

        public string VfdTag
        { get { return _strVfdTag; } }

        public int Progress
        { get { return _iProgress; } }

        /// <summary>NI descriptor of the opened physical device, 0 when closed.</summary>
        public int NIDeviceID
        { get { return _iNIDeviceID; } set { _iNIDeviceID = value; } }

        /// <summary>NI descriptor of the opened VFD, 0 when closed.</summary>
        public int NIVfdID
        { get { return _iNIVfdID; } set { _iNIVfdID = value; } }
    }
}
