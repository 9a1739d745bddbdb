/*
 * Carries one ModBus transaction: the command kind, device address, register range, MEI type or
 * sub-function, request and response bytes, and the error and exception codes reported back. Three
 * constructors cover the register form, the encapsulated-interface form and the diagnostic form.
 * The last two fix the command type themselves and zero the register start and quantity. Command
 * type, address, register range and request data are read-only after construction; response data,
 * codes, MEI type and sub-function can be set later, as the converter does when a reply arrives.
 */
using System;


using CWBaseDefinitions;


namespace CyleNor
{
    /// <summary>
    /// Transaction information structure of ModBus Frames.
    /// </summary>
    public class ModBusTransactionInfo : BaseTransactionInfo
    {
        private MODBUS_COMMAND _ModbusCommandType;
        private Byte _ModbusAddress;
        private UInt16 _ModbusErrorCode;
        private UInt32 _ModbusExceptionCode;
        private UInt16 _StartingAddress;
        private UInt16 _Quantity;
        private byte[] _DataRequest;
        private byte[] _DataResponse;
        private byte _MEIType;
        private UInt16 _SubFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModBusTransactionInfo"/> class.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="modCommandType">Type of the mod command.</param>
        /// <param name="ModbusAddress">The modbus address.</param>
        /// <param name="RegisterStart">The first register.</param>
        /// <param name="RegisterQuantity">The register quantity.</param>
        /// <param name="RegisterData">The register data.</param>
        /// <param name="contextInfo">Message context (Invoke Id and communication reference).</param>
        ///
        public ModBusTransactionInfo(CWChannel channel, MODBUS_COMMAND modCommandType, byte ModbusAddress, UInt16 RegisterStart,
                                      UInt16 RegisterQuantity, Byte[] RegisterData, BaseContextInfo contextInfo)
        {
            this.Channel = channel;
            this.ContextInfo = contextInfo;
            // The request frame starts empty, and the converter builds frame text only when it
            // finds this empty.
            this.FieldbusFrameRequest = "";

            this._ModbusCommandType = modCommandType;
            this._ModbusAddress = ModbusAddress;
            this._StartingAddress = RegisterStart;
            this._Quantity = RegisterQuantity;
            this._DataRequest = RegisterData;
            this._DataResponse = null;
            // Both codes start at zero, which is the value the frame builders treat as no error.
            this._ModbusErrorCode = 0;
            this._ModbusExceptionCode = 0;
            this._MEIType = 0;
            this._SubFunction = 0;
        }
        /// <summary>
        /// This differs from the diagnostic constructor only in the third parameter's type. An
        /// integer constant that fits in a byte selects this MEI form, so reaching the diagnostic
        /// form needs a UInt16 argument or a cast.
        /// </summary>
        public ModBusTransactionInfo(CWChannel channel, System.Byte ModbusAddress, byte meiType, Byte[] meiData, BaseContextInfo contextInfo)
        {
            this.Channel = channel;
            this.ContextInfo = contextInfo;
            this.FieldbusFrameRequest = "";

            this._ModbusCommandType = MODBUS_COMMAND.ENCAPSULATED_INTERFACE_TRANSPORT;
            this._ModbusAddress = ModbusAddress;
            this._StartingAddress = 0;
            this._Quantity = 0;
            this._DataRequest = meiData;
            this._DataResponse = null;
            this._ModbusErrorCode = 0;
            this._ModbusExceptionCode = 0;
            this._MEIType = meiType;
            this._SubFunction = 0;
        }
        public ModBusTransactionInfo(CWChannel channel, System.Byte ModbusAddress, UInt16 uSubFunction, Byte[] Data, BaseContextInfo contextInfo)
        {
            this.Channel = channel;
            this.ContextInfo = contextInfo;
            this.FieldbusFrameRequest = "";

            this._ModbusCommandType = MODBUS_COMMAND.DIAGNOSTIC;
            this._ModbusAddress = ModbusAddress;
            this._StartingAddress = 0;
            this._Quantity = 0;
            this._DataRequest = Data;
            this._DataResponse = null;
            this._ModbusErrorCode = 0;
            this._ModbusExceptionCode = 0;
            this._MEIType = 0;
            this._SubFunction = uSubFunction;
        }
        /// <summary>
        /// Has no setter: the command type is fixed at construction and decides which frame builder
        /// the converter uses.
        /// </summary>
        public MODBUS_COMMAND ModbusCommandType
        {
            get { return this._ModbusCommandType; }
        }
        public Byte ModbusAddress
        {
            get { return this._ModbusAddress; }
        }
        public UInt16 ModbusErrorCode
        {
            get { return this._ModbusErrorCode; }
            set { this._ModbusErrorCode = value; }
        }
        public UInt32 ModbusExceptionCode
        {
            get { return this._ModbusExceptionCode; }
            set { this._ModbusExceptionCode = value; }
        }

        public UInt16 StartingAddress
        {
            get { return this._StartingAddress; }
        }

        public UInt16 Quantity
        {
            get { return this._Quantity; }
        }

        public byte[] DataRequest
        {
            get { return this._DataRequest; }
        }

        /// <summary>
        /// Settable so a reply's bytes can be stored after construction; it starts null in every
        /// constructor.
        /// </summary>
        public byte[] DataResponse
        {
            get { return this._DataResponse; }
            set { this._DataResponse = value; }
        }

        public byte MEIType
        {
            get { return this._MEIType; }
            set { this._MEIType = value; }
        }
        public UInt16 SubFunction
        {
            get { return this._SubFunction; }
            set { this._SubFunction = value; }
        }
    }
}
