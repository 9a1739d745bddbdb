/*
 * Defines an abstract business object and a byte-order helper. Derived classes implement export
 * and import, persistence, value access and menus. The base keeps the DTM, communication and
 * tracer references that the framework hands over. InitializeComponents sets them before the
 * OnInitialized hook runs. ReleaseComponents runs OnRelease and then clears them, so they are null
 * before setup and after release. CWBinaryAccessMgr sits between callers and binary objects. For
 * numeric objects it reverses the bytes whenever the host byte order differs from the configured
 * device order.
 */
using System;
using System.Collections;
using System.Resources;
using System.Xml;
using CWBaseDefinitions;

namespace CyleNor
{
    /// <summary>
    /// This is the base class for all business objects
    /// </summary>
    public abstract class CWBaseBusinessObject
    {
        #region Data Members

        /// <summary>
        /// Set only in InitializeComponents and reset to null in ReleaseComponents, as are the DTM
        /// and tracer fields below.
        /// </summary>
        private CWBaseComm m_CommModule;
        private CWBaseDTM m_DTMModule;
        private CWTracer _Tracer;
        /// <summary>
        /// Only stored here; reading and setting are left to code inside the assembly.
        /// </summary>
        private bool _bDatasetChanged;

        #endregion

        #region Pure Virtual Functions

        // Export of the data for the complete data set
        public abstract bool ExportVariables(XmlDocument xmlDocument, XmlNode rootNode, EXPORT exportMode);
        // Import of the data for the complete data set
        public abstract bool ImportVariables(XmlSeeker xmlSeeker, EXPORT exportMode);

        // Create documentation for a specific module of DTM. (Perhaps not necessary)
        public abstract string CreateDocumentation(string strModule, DATASET dataSet);

        // Load persistent data out of a resource file
        public abstract void LoadPersistentData(Hashtable dict);
        // Save persitent data to a resource file
        public abstract void SavePersistentData(ResXResourceWriter resWriter);

        // lock complete business object data
        public abstract void LockDataset();
        // unlock complete business object data
        public abstract void UnlockDataset();
        // Change complete BO to a new user level
        internal abstract void SetUserLevel(USERLEVEL enLevel);

        // Return the value object
        public abstract object GetValue(DATASET enDataSet, int ObjectId);
        public abstract bool SetValue(DATASET enDataSet, int ObjectId, object Value);
        public abstract bool WriteValue(DATASET enDataSet, int ObjectId, object Value);
        public abstract void StartObserveValue(DATASET enDataSet, int ObjectId);
        public abstract void StopObserveValue(DATASET enDataSet, int ObjectId);
        public abstract bool PreValidateGUIValue(DATASET enDataSet, int ObjectId, ref object Value);
        public abstract bool ValidateGUIValue(DATASET enDataSet, int ObjectId, object Value);
        public abstract bool WriteGUIValue(DATASET enDataSet, int ObjectId, object Value);

        public abstract bool StartMenu(DATASET enDataSet, int ObjectId);
        public abstract bool ExitMenu(DATASET enDataSet, int ObjectId);
        public abstract bool EnterMenuObject(DATASET enDataSet, int MenuId, int ValueId);
        public abstract bool ExitMenuObject(DATASET enDataSet, int MenuId, int ValueId);

        public abstract CWGenericDataType GetObject(DATASET enDataSet, int ValueId);
        public abstract bool ShowObject(DATASET enDataSet, int ValueId);

        public abstract int GetIdByName(DATASET dataset, string VariableName);

        public abstract bool AddObject(int NewId, CWGenericDataType data, ObjectChanged ChangeCallBack);

        #endregion

        #region Properties
        protected CWBaseComm CommModule
        {
            get { return m_CommModule; }
        }

        public CWBaseDTM DTMModule
        {
            get { return m_DTMModule; }
        }

        public CWTracer Tracer
        {
            get { return _Tracer; }
        }

        internal bool DatasetChanged
        {
            get { return _bDatasetChanged; }
            set { _bDatasetChanged = value; }
        }

        /// <summary>
        /// Yields an empty string rather than null while no DTM module is attached, that is before
        /// InitializeComponents or after ReleaseComponents.
        /// </summary>
        public string DtmDataPath
        {
            get
            {
                if( m_DTMModule != null )
                {
                    return m_DTMModule.DtmDataPath;
                }
                return "";
            }
        }
        #endregion

        #region Framework functions
        /// <summary>
        /// References are stored first so that an OnInitialized override can already use
        /// CommModule, DTMModule and Tracer. An exception from the hook is traced and swallowed, so
        /// the references stay set either way.
        /// </summary>
        internal void InitializeComponents(CWBaseDTM DtmStateMachine,
            CWBaseComm DtmCommunicationObject, CWTracer Tracer)
        {
            _Tracer = Tracer;
            m_DTMModule = DtmStateMachine;
            m_CommModule = DtmCommunicationObject;

            try
            {
                OnInitialized();
            }
            catch (Exception Exc)
            {
                // Tracer here is the parameter, which hides the property of the same name.
                Tracer.Exception(TRACE_MODULE.GENERICBASE, Exc);
            }
        }

        /// <summary>
        /// OnRelease runs while the references are still valid, so derived cleanup can still trace
        /// or reach the DTM. They are cleared afterwards even when the hook throws.
        /// </summary>
        internal void ReleaseComponents()
        {
            try
            {
                OnRelease();
            }
            catch (Exception Exc)
            {
                // The tracer property is still set at this point, because clearing happens only
                // after the try/catch.
                Tracer.Exception(TRACE_MODULE.GENERICBASE, Exc);
            }
            m_DTMModule = null;
            m_CommModule = null;
            _Tracer = null;
        }

        /// <summary>
        /// Both hooks are empty by default; derived classes override only the ones they need.
        /// </summary>
        protected virtual void OnInitialized() { }
        protected virtual void OnRelease() { }
        #endregion

        /// <summary>
        /// Does nothing in the base class; derived classes may override it to prepare a data set
        /// for the given device name.
        /// </summary>
        public virtual void InitializeDataSet(string DtmDeviceName)
        { }
    }

    /// <summary>
    /// Converts byte order for numeric binary objects between the host and the device. The default
    /// of false for _bIsLittleEndian means the device is treated as big-endian until IsLittleEndian
    /// is set.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CWBinaryAccessMgr : ICWBinaryDataAccessMgr
    {
        #region Data Members

        // if NOT littlendian, the information is bigendian
        private bool _bIsLittleEndian = false;

        #endregion

        #region ICWBinaryDataAccess implementation

        public CWBinaryAccessMgr()
        {
        }

        /// <summary>
        /// Non-numeric data is returned untouched. For numeric data read on a little-endian host
        /// from a big-endian device, the value 0x1234 stored as {0x12,0x34} is passed to
        /// ReverseByteArray so the bytes come back in host order.
        /// </summary>
        public byte[] ReadBinaryData(ICWBinaryObject pDataObject)
        {
            // The array returned by the object is the one processed and handed back; no copy is
            // made here.
            byte[] ByteArray = pDataObject.ReadBinaryData();

            if (pDataObject.IsNumeric)
            {
                if( System.BitConverter.IsLittleEndian != _bIsLittleEndian )
                {
                    // Access to NonLitleEndian so invert the bytes
                    BaseFunctions.ReverseByteArray(ByteArray);
                }
            }

            return ByteArray;
        }

        /// <summary>
        /// The conversion runs on the caller's own array before it is written. The object therefore
        /// receives bytes in device order, while the caller's array is handed to ReverseByteArray
        /// as well.
        /// </summary>
        public void WriteBinaryData(
            ICWBinaryObject pDataObject,
            byte[] ByteArray)
        {
            if (pDataObject.IsNumeric)
            {
                if( System.BitConverter.IsLittleEndian != _bIsLittleEndian )
                {
                    // Access to NonLitleEndian so invert the bytes
                    BaseFunctions.ReverseByteArray(ByteArray);
                }
            }

            pDataObject.WriteBinaryData(ByteArray);
        }

        /// <summary>
        /// Same byte-order handling as the two-argument overload; the extra flag is only forwarded
        /// to the object.
        /// </summary>
        public void WriteBinaryData(
            ICWBinaryObject pDataObject,
            byte[] ByteArray,
            bool bSetAvailable)
        {
            if (pDataObject.IsNumeric)
            {
                if( System.BitConverter.IsLittleEndian != _bIsLittleEndian )
                {
                    BaseFunctions.ReverseByteArray(ByteArray);
                }
            }

            pDataObject.WriteBinaryData(ByteArray, bSetAvailable);
        }

        /// <summary>
        /// Changing this affects only later reads and writes; data already converted is not
        /// touched.
        /// </summary>
        public bool IsLittleEndian
        {
            get { return _bIsLittleEndian; }
            set { _bIsLittleEndian = value; }
        }

        #endregion
    }
}
