/*
 * Holds the parameters of one fieldbus transaction; the constructor overload chosen decides the
 * transaction type and which fields are filled. Read and write share overloads and differ only in
 * whether a data array is given. GetOD, initiate and abort each have their own overload, and the
 * abort overload stores only the communication reference. The type, subindex flag, node id,
 * attribute and start-flag values have getters only, so just a constructor can set them.
 * Communication references are stored lower-cased, and a null reference string makes ToLower
 * throw.
 */
namespace MineLinDTM
 {
         #region using statements

         using System;

         using DorbeDor;

         #endregion


        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class CFFProtocolGenerator : IProtocolGenerator
	{
        /// <summary>
        /// SM_IDENTIFY is 0, the default value of _enFFTransactionType. Any instance whose
        /// constructor does not assign a type, including the parameterless one, therefore reports
        /// SM_IDENTIFY.
        /// </summary>
        public enum FF_TRANSACTION_TYPE
        {
            SM_IDENTIFY     =   0,
            FF_INITIATE     =   1,
			FMS_READ		=   2,
			FMS_WRITE		= 	3,
            FMS_GETOD		=   4,
            FMS_ABORT       =   5
		}

        internal string CommunicationReference
        { get { return _strCommunicationReference; } set { _strCommunicationReference = value; } }

        internal string ConnectCommunicationReference
        {
            get { return _strConnectCommunicationReference; }
            set { _strConnectCommunicationReference = value; }
        }

        internal string DeviceTag
        { get { return _deviceTag; } set { _deviceTag = value; } }

        internal string VfdTag
        { get { return _vfdTag; } set { _vfdTag = value; } }

        internal int Index
        { get { return _index; } set { _index = value; } }

        internal int SubIndex
        { get { return _subindex; } set { _subindex = value; } }
		
        internal byte[] ArrayData
        { get { return _byArrayData; } set { _byArrayData = value; } }

        internal FF_TRANSACTION_TYPE FFTransactionType
        { get { return _enFFTransactionType; } }
		
        internal bool UseSubIndex
        { get { return _bUseSubIndex; } }

        internal int NodeID
        { get { return _nodeID; } }

        internal string DeviceID
        { get { return _deviceID; } set { _deviceID = value; } }

        internal string AllAttributes
        { get { return _allAttributes; } }

        internal string StartFlag
        { get { return _startFlag; } }

        // general member variables
		private bool						_bUseSubIndex;
		
		private FF_TRANSACTION_TYPE			_enFFTransactionType;
		
		private string						_strCommunicationReference;

        private string                      _strConnectCommunicationReference;
		
		private string						_deviceTag;
		
		  private string						_vfdTag;

		private int							_index;
		
		private int							_subindex;
		
        private int							_nodeID;

        private string                    _deviceID;

        private string						_allAttributes;

        private string                      _startFlag;

        private byte[] _byArrayData;

        // default constructor

        public CFFProtocolGenerator()
        {
        }
        
        // constructor for variable read
		
		public CFFProtocolGenerator(string commRef, int index, byte[] arrayData)
		{
			// A null arrayData selects FMS_READ, and any other array, even an empty one, selects
			// FMS_WRITE. With no subindex argument, SubIndex is fixed at 0 and UseSubIndex is
			// false.
			_strCommunicationReference	= commRef.ToLower();
			_index						= index;
			_subindex					= 0x00;
			_byArrayData					= arrayData;
            _bUseSubIndex				= false;
			
			if (arrayData == null)
			{
				_enFFTransactionType		= FF_TRANSACTION_TYPE.FMS_READ;
			}
			else
			{
				_enFFTransactionType		= FF_TRANSACTION_TYPE.FMS_WRITE;
			}
		}
		
        // constructor with subindex for variable read

		public CFFProtocolGenerator(string commRef, int index, int subindex, byte[] arrayData)
		{
			_strCommunicationReference	= commRef.ToLower();
			_index						= index;
			_subindex					= subindex;
			_byArrayData					= arrayData;
			// This overload always sets UseSubIndex, so a caller who passes subindex 0 still gets
			// a subindexed request, unlike with the three-argument overload.
			_bUseSubIndex				= true;
            
            if (arrayData == null)
			{
				_enFFTransactionType		= FF_TRANSACTION_TYPE.FMS_READ;
			}
			else
			{
				_enFFTransactionType		= FF_TRANSACTION_TYPE.FMS_WRITE;
			}
		}

        // constructor for FMS initiate

        public CFFProtocolGenerator(string commRef, string strPDTag, int linkId, int nodeId, int iSelector,string strVfdTag, string connectCommRef )
        {
            // The connect reference is lower-cased too, so connectCommRef must not be null either.
            _strCommunicationReference = commRef.ToLower();
            _strConnectCommunicationReference = connectCommRef.ToLower();
            _enFFTransactionType	 = FF_TRANSACTION_TYPE.FF_INITIATE;
            _deviceTag = strPDTag;
            _vfdTag = strVfdTag;
        }

        // constructor for FMS abort

        public CFFProtocolGenerator(string commRef)
        {
            _strCommunicationReference = commRef.ToLower();
            _enFFTransactionType = FF_TRANSACTION_TYPE.FMS_ABORT;
        }

        // constructor for SM identification

        public CFFProtocolGenerator(FF_TRANSACTION_TYPE transType, string strPDTag, int linkId, int nodeId, int iSelector)
        {
            // Only SM_IDENTIFY sets anything: the node id and an empty DeviceID, which can still
            // be changed through its setter. Any other transType leaves every field at its
            // default.
            switch (transType)
            {
                case FF_TRANSACTION_TYPE.SM_IDENTIFY:
                {
                    _enFFTransactionType = FF_TRANSACTION_TYPE.SM_IDENTIFY;
                    _nodeID = nodeId;
                    _deviceID = "";
                }
                break;
            }
        }

        // constructor for gettig od
        public CFFProtocolGenerator(string commRef,FF_TRANSACTION_TYPE transType, string AllAttributes,
                                    string StartFlag, int Index)
        {
            // Fields are set only for FMS_GETOD. Any other transType leaves all fields at their
            // defaults, so the type reads as SM_IDENTIFY.
            switch (transType)
            {
                case FF_TRANSACTION_TYPE.FMS_GETOD:
                {
                        _enFFTransactionType = FF_TRANSACTION_TYPE.FMS_GETOD;
                        _index               = Index;
                        _allAttributes       = AllAttributes;
                        _startFlag           = StartFlag;
                        _strCommunicationReference	= commRef.ToLower();

                }
                break;
            }
        }

		
        // cleaning function
		
        public void ReleaseComponents()
		{
            // Drops only the data array reference; every other field keeps its value.
            _byArrayData = null;
		}

		// build frame to send

        public int BuildSendFrame(DorbeDor.ICommonJob Job, ref byte[] outStream)
		{
			return 0;
		}
	}
}
