/*
 * Carries the state of one HART transaction: a command value, a second command value for the
 * response, a device status byte and the request and response payloads, on top of the fields
 * inherited from BaseTransactionInfo. Every constructor sets the inherited InvokeID and Channel
 * directly and starts CommandResponse and DeviceStatus at zero and DataResponse at null. The
 * constructors differ in whether they take a prebuilt fieldbus document or a communication
 * reference, and whether they also take a context and request data.
 */
using System;

using CWBaseDefinitions;

namespace CyleNor
{
    // <summary>
    // Transaction information structure of HART Frames.
    // </summary>
    public class HARTTransactionInfo : BaseTransactionInfo
    {
        private long _Command;
        private long _CommandResponse;
        private byte _DeviceStatus;
        private Byte[] _DataResponse;
        private Byte[] _DataRequest;

        // Constructor to set up FieldBusFrame and invokeId (optional)
        public HARTTransactionInfo(CWChannel channel, string invokeId, long command, string fieldBusDoc)
        {
            // This form stores the supplied document as the request frame and leaves CommRef
            // unset.
            this.InvokeID = invokeId;
            this.Channel = channel;
            this.FieldbusFrameRequest = fieldBusDoc;

            this._Command = command;
            this._CommandResponse = 0;
            this._DeviceStatus = 0x00;
            this._DataRequest = null;
            _DataResponse = null;
        }


        public HARTTransactionInfo(CWChannel channel, string invokeId, long command, string fieldBusDoc, BaseContextInfo contextInfo)
        {
            this.InvokeID = invokeId;
            this.Channel = channel;
            this.ContextInfo = contextInfo;
            this.FieldbusFrameRequest = fieldBusDoc;

            this._Command = command;
            this._CommandResponse = 0;
            this._DeviceStatus = 0x00;
            this._DataRequest = null;
            _DataResponse = null;
        }
        //--------------------------------------------------
        // Constructor to use only CommRef
        public HARTTransactionInfo(CWChannel channel, string invokeId, string commRef, long command)
        {
            this.InvokeID = invokeId;
            this.Channel = channel;
            this.CommRef = commRef;
            // The request frame starts empty, so this form carries the communication reference
            // instead of a supplied document.
            this.FieldbusFrameRequest = "";

            this._Command = command;
            this._CommandResponse = 0;
            this._DeviceStatus = 0x00;
            this._DataRequest = null;
            this._DataResponse = null;
        }


        public HARTTransactionInfo(CWChannel channel, string invokeId, string commRef, long command, BaseContextInfo contextInfo)
        {
            this.InvokeID = invokeId;
            this.Channel = channel;
            this.ContextInfo = contextInfo;
            this.CommRef = commRef;
            this.FieldbusFrameRequest = "";

            this._Command = command;
            this._CommandResponse = 0;
            this._DeviceStatus = 0x00;
            this._DataRequest = null;
            this._DataResponse = null;
        }

        /// <summary>
        /// Unlike the other reference-based forms, this one sets no context but stores the request
        /// bytes; every constructor without a data argument leaves DataRequest null.
        /// </summary>
        public HARTTransactionInfo(CWChannel uChannel, string strInvokeId, string strCommRef, long lCommand, byte[] byDataRequest)
        {
            InvokeID = strInvokeId;
            Channel = uChannel;
            CommRef = strCommRef;
            FieldbusFrameRequest = "";

            _Command = lCommand;
            _CommandResponse = 0;
            _DeviceStatus = 0x00;
            _DataRequest = byDataRequest;
            _DataResponse = null;
        }

        public HARTTransactionInfo(CWChannel channel, string invokeId, string commRef, long command, byte[] data, BaseContextInfo contextInfo)
        {
            this.InvokeID = invokeId;
            this.Channel = channel;
            this.ContextInfo = contextInfo;
            this.CommRef = commRef;
            this.FieldbusFrameRequest = "";

            this._Command = command;
            this._CommandResponse = 0;
            this._DeviceStatus = 0x00;
            this._DataRequest = data;
            this._DataResponse = null;
        }

        /// <summary>
        /// All five properties have public setters, so the command, status and payloads can be
        /// changed after construction; nothing here checks the values.
        /// </summary>
        public Int64 Command
        {
            get { return this._Command; }
            set { this._Command = value; }
        }

        public Int64 CommandResponse
        {
            get { return this._CommandResponse; }
            set { this._CommandResponse = value; }
        }

        public Byte DeviceStatus
        {
            get { return this._DeviceStatus; }
            set { this._DeviceStatus = value; }
        }

        public Byte[] DataResponse
        {
            get { return this._DataResponse; }
            set { this._DataResponse = value; }
        }

        public Byte[] DataRequest
        {
            get { return this._DataRequest; }
            set { this._DataRequest = value; }
        }
    }
}
