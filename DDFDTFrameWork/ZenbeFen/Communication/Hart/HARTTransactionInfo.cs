/*
 * Carries one HART command exchange: the request command number and payload are fixed when built,
 * while the response command, device status byte and response payload start at zero or null and
 * are set later through the properties. The three- and four-argument constructors chain into the
 * five-argument one, passing null for whatever they omit.
 */
using ZenbeFen.Communication;

namespace ZenbeFen.Communication.Hart
{
    public class HARTTransactionInfo : BaseTransactionInfo
    {
        private long _Command;
        private long _CommandResponse;
        private byte _DeviceStatus;
        private byte[] _DataResponse;
        private byte[] _DataRequest;

        /// <summary>
        /// Leaves every field at its default: command zero and both payloads null.
        /// </summary>
        public HARTTransactionInfo()
            : base()
        {
        }

        public HARTTransactionInfo(string invokeId, string commRef, long command)
            :this(invokeId, commRef, command, null, null)
        {
        }

        public HARTTransactionInfo(string invokeId, string commRef, long command, byte[] data)
            : this(invokeId, commRef, command, data, null)
        {
        }

        /// <summary>
        /// Keeps a reference to the caller's data array, not a copy, so later changes to that array
        /// show up in DataRequest.
        /// </summary>
        public HARTTransactionInfo(string invokeId, string commRef, long command, byte[] data, BaseContextInfo contextInfo)
            : base()
        {
            base.InvokeID = invokeId;
            base.ContextInfo = contextInfo;
            base.CommRef = commRef;
            this._Command = command;
            // DataResponse stays null until a caller assigns it, so readers must check for null.
            this._CommandResponse = 0;
            this._DeviceStatus = 0;
            this._DataRequest = data;
            this._DataResponse = null;
        }

        public long Command
        {
            get
            {
                return this._Command;
            }
            set
            {
                this._Command = value;
            }
        }

        public long CommandResponse
        {
            get
            {
                return this._CommandResponse;
            }
            set
            {
                this._CommandResponse = value;
            }
        }

        public byte DeviceStatus
        {
            get
            {
                return this._DeviceStatus;
            }
            set
            {
                this._DeviceStatus = value;
            }
        }

        /// <summary>
        /// The setter stores the array as given.
        /// </summary>
        public byte[] DataResponse
        {
            get
            {
                return this._DataResponse;
            }
            set
            {
                this._DataResponse = value;
            }
        }

        public byte[] DataRequest
        {
            get
            {
                return this._DataRequest;
            }
            set
            {
                this._DataRequest = value;
            }
        }
    }
}
