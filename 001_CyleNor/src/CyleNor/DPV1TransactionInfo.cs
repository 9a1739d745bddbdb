using System;

using CWBaseDefinitions;

namespace CyleNor
{
    /// <summary>
    /// Transaction information structure of DPV1 Frames
    /// </summary>
    public class DPV1TransactionInfo : BaseTransactionInfo
    {
        private UInt16 _ushSlot;
        private UInt16 _ushIndex;
        private byte[] _DataRequest;
        private byte[] _DataResponse;
        /// <summary>
        /// The error code is kept as a string and starts empty; an empty string means no error has
        /// been recorded.
        /// </summary>
        private string _ErrorCode;
        /// <summary>
        /// Initializes a new instance of the <see cref="DPV1TransactionInfo"/> class.
        /// </summary>
        /// <param name="ushSlot">The slot.</param>
        /// <param name="ushIndex">The index.</param>
        public DPV1TransactionInfo(UInt16 ushSlot, UInt16 ushIndex)
        {
            this._ushSlot = ushSlot;
            this._ushIndex = ushIndex;
            this._DataRequest = null;
            this._DataResponse = null;
            this._ErrorCode = "";
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DPV1TransactionInfo"/> class.
        /// </summary>
        /// <param name="ushSlot">The slot.</param>
        /// <param name="ushIndex">The index.</param>
        /// <param name="Data">The data.</param>
        public DPV1TransactionInfo(UInt16 ushSlot, UInt16 ushIndex, byte[] Data)
        {
            this._ushSlot = ushSlot;
            this._ushIndex = ushIndex;
            this._DataRequest = Data;
            this._DataResponse = null;
            this._ErrorCode = "";
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="DPV1TransactionInfo"/> class.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="invokeId">The invoke id.</param>
        /// <param name="commRef">The communication reference.</param>
        /// <param name="ushSlot">The slot.</param>
        /// <param name="ushIndex">The index.</param>
        /// <param name="Data">The data.</param>
        public DPV1TransactionInfo(CWChannel channel, string invokeId, string commRef, UInt16 ushSlot, UInt16 ushIndex, byte[] Data)
            : base(channel, invokeId, "")
        {
            this._ushSlot = ushSlot;
            this._ushIndex = ushIndex;
            this._DataRequest = Data;
            this._DataResponse = null;
            this._ErrorCode = "";

            this.CommRef = commRef;
        }
        /// <summary>
        /// This overload takes the message context instead of a channel and invoke id; the base
        /// class is built with its parameterless constructor.
        /// </summary>
        public DPV1TransactionInfo(UInt16 ushSlot, UInt16 ushIndex, byte[] Data, BaseContextInfo contextInfo)
        {
            this._ushSlot = ushSlot;
            this._ushIndex = ushIndex;
            this._DataRequest = Data;
            this._DataResponse = null;
            this._ErrorCode = "";

            this.ContextInfo = contextInfo;
        }
        /// <summary>
        /// Gets the Slot info.
        /// </summary>
        /// <value>The slot.</value>
        public UInt16 Slot
        {
            get { return _ushSlot; }
        }
        /// <summary>
        /// Gets the Index info.
        /// </summary>
        /// <value>The index.</value>
        public UInt16 Index
        {
            get { return _ushIndex; }
        }
        /// <summary>
        /// Gets the data request.
        /// </summary>
        /// <value>The data request.</value>
        public byte[] DataRequest
        {
            get { return this._DataRequest; }
        }
        /// <summary>
        /// Gets the data response.
        /// </summary>
        /// <value>The data response.</value>
        public byte[] DataResponse
        {
            get { return this._DataResponse; }
        }
        /// <summary>
        /// The setter is internal and write-only, so only code in this assembly can store a
        /// response; outside callers read it through DataResponse.
        /// </summary>
        internal byte[] SetDataResponse
        {
            set { this._DataResponse = value; }
        }
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public string ErrorCode
        {
            get { return this._ErrorCode; }
            set { this._ErrorCode = value; }
        }

    }
}
