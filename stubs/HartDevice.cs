// Stand-in for the HART field device, the "Liquiline CA80xx" (manufacturer 17, device type 159, device rev 143):
// answers HART commands 0, 6, 7, 20 and 22 from its own state, data bytes in, data bytes out, with the
// response code and the device status byte. Unknown commands get 64 ("command not implemented"),
// requests shorter than the command needs get 5 ("too few data bytes").
using System;
using System.Text;

namespace Stubs
{
	public class HartDevice
	{
		public const byte ManufacturerId = 17, DeviceType = 159, DeviceRevision = 143;
		public const byte RcTooFewDataBytes = 5, RcCommandNotImplemented = 64;

		private readonly object _lock = new object();
		private string _longTag = "";
		private byte _pollingAddress, _loopCurrentMode = 1;
		private int _transactionCount;

		public HartDevice() { }

		/// <summary>The 32-character long tag (commands 20/22).</summary>
		public string LongTag
		{
			get { lock (_lock) return _longTag; }
			set { lock (_lock) _longTag = value ?? ""; }
		}

		/// <summary>Polling address (commands 6/7).</summary>
		public byte PollingAddress { get { lock (_lock) return _pollingAddress; } set { lock (_lock) _pollingAddress = value; } }

		/// <summary>Loop current mode, 0 disabled / 1 enabled (commands 6/7).</summary>
		public byte LoopCurrentMode { get { lock (_lock) return _loopCurrentMode; } set { lock (_lock) _loopCurrentMode = value; } }

		public int TransactionCount { get { lock (_lock) return _transactionCount; } }

		/// <summary>Answers one HART command from the device's own state.</summary>
		public byte[] Transaction(int command, byte[] requestData, out byte responseCode, out byte deviceStatus)
		{
			byte[] req = requestData ?? new byte[0];
			lock (_lock)
			{
				_transactionCount++;
				deviceStatus = 0;
				responseCode = 0;
				switch (command)
				{
					case 0:
						return new byte[] { 254, ManufacturerId, DeviceType, 5, 7, DeviceRevision, 1, 0x08, 0,
							0x12, 0x34, 0x56, 5, 1, 0, 1, 0, 0, ManufacturerId, 0, ManufacturerId, 0 };
					case 6:
						if (req.Length < 2) { responseCode = RcTooFewDataBytes; return new byte[0]; }
						_pollingAddress = req[0];
						_loopCurrentMode = req[1];
						return new byte[] { _pollingAddress, _loopCurrentMode };
					case 7:
						return new byte[] { _pollingAddress, _loopCurrentMode };
					case 20:
						return TagBytes();
					case 22:
						if (req.Length < 32) { responseCode = RcTooFewDataBytes; return new byte[0]; }
						_longTag = Encoding.ASCII.GetString(req, 0, 32).TrimEnd('\0');
						return TagBytes();
					default:
						responseCode = RcCommandNotImplemented;
						return new byte[0];
				}
			}
		}

		private byte[] TagBytes()
		{
			byte[] tag = new byte[32];
			byte[] text = Encoding.ASCII.GetBytes(_longTag);
			Array.Copy(text, tag, Math.Min(text.Length, 32));
			return tag;
		}
	}
}
