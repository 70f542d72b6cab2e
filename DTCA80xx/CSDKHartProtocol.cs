/*
 * Implements the SDK's HART protocol object for one transaction and adds 16-bit command support on
 * top of it. CmdEncode wraps a command above 255 in command 31 by putting its two bytes in front
 * of the request data. CmdDecode unwraps the reply the same way, so the two must run on the same
 * object in that order. NoError and ResponseCodeActive check the stored error code against a table
 * of CResponseCode entries.
 */
using System;
using System.Text;


namespace DeviceDriver
{
	/// <summary>
	/// Summary description for CSDKHartProtocol.
	/// </summary>
	public class CSDKHartProtocol : SDKTYPELIBLib.ISDKHProtocol
	{
		private const int _ciCmdSize        = 2;
		private const int _ciBitsPerByte    = 8;
		private const int _ciCmdLowOffset   = 1;
		private const int _ciCmdHighOffset  = 0;
		internal const int _ciHARTEncapCmd   = 31;

		private int		_iCommand		= 0;
		private byte [] _abRequestData	= new byte[0];
		private object	_oErrorCode		= null;
		private byte [] _abReplyData	= new byte[0];
		private int		_iDeviceStatus	= 0;
		private int		_iStatus		= 0;

		public CSDKHartProtocol()
		{
		}

		public bool NoError(CResponseCode[] rcs)
		{
			bool bRes = false;
			if (rcs != null)
			{
				int iErrCode = 0;
				try
				{
					iErrCode = Convert.ToInt32(_oErrorCode);
				}
				catch (Exception)
				{
					// If the error code cannot be converted, the result becomes -1, which no byte
					// response code matches, so the method returns false.
					iErrCode--;
				}
				for (int i = 0; i < rcs.Length; ++i)
				{
					// The first matching entry decides: false for an Error action, true for
					// Success or Warning; no match also gives false.
					if (rcs[i].ResponseCode == iErrCode)
					{
						if (rcs[i].ResponseAction == 
							CResponseCode.enResponseAction.Error)
						{
							break;
						}
						else
						{
							bRes = true;
							break;
						}
					}
				}
			}
			return bRes;
		}

		/// <summary>
		/// Returns the first entry whose code equals the converted error code, or null if the list
		/// is null, nothing matches or the conversion fails.
		/// </summary>
		public CResponseCode ResponseCodeActive(CResponseCode[] rcs)
		{
			CResponseCode rcRes = null;
			if (rcs != null)
			{
				int iErrCode = 0;
				try
				{
					iErrCode = Convert.ToInt32(_oErrorCode);
				}
				catch (Exception)
				{
					iErrCode--;
				}

				for (int i = 0; i < rcs.Length; ++i)
				{
					if (rcs[i].ResponseCode == iErrCode)
					{
						rcRes = rcs[i];
						break;
					}
				}
			}
			return rcRes;
		}

		//---------
		// Hart protocol self implementation, because of missing next version of SDK
		public void CmdEncode()
		{
			//--------
			// check, if command code is a 16 bit command
			// expand buffersize and 2 byte command info for complete
			// communication for extended hart-command capability 
			// when all commands for device are 16 bit implementation this should 
			// performed in specific driver code, not within hart driver...
			if (_iCommand > 0xff)
			{
				// Example: command 0x0203 with request data AA becomes command 31 with data 02 03
				// AA, high byte first.
				byte[] abData = new byte[_ciCmdSize + _abRequestData.Length];
				abData [_ciCmdHighOffset]				= Convert.ToByte((_iCommand >> _ciBitsPerByte) & 0xff);
				abData [_ciCmdLowOffset]				= Convert.ToByte((_iCommand) & 0xff);
				_abRequestData.CopyTo(abData, _ciCmdSize);
				_abRequestData							= abData;
				_iCommand								= _ciHARTEncapCmd;
			}
		}

		/// <summary>
		/// Any item whose command is 31 at decode time is treated as wrapped, including one sent as
		/// 31 directly. Example: reply 02 03 11 22 gives command 0x0203 and reply 11 22; a reply
		/// shorter than two bytes is left unchanged.
		/// </summary>
		public void CmdDecode()
		{
			//--------
			// check if command was package with 16bit command
			// and remove it from get buffer
			if ((_iCommand == _ciHARTEncapCmd) &&
				(_abReplyData.Length >= _ciCmdSize))
			{
				byte[] abData = new byte[_abReplyData.Length - _ciCmdSize];

				_iCommand 	= _abReplyData[_ciCmdHighOffset];
				_iCommand <<= _ciBitsPerByte;
				_iCommand	+= _abReplyData[_ciCmdLowOffset];
				for (int i = 0; i < abData.Length; ++i)
				{
					abData[i] = _abReplyData[i + _ciCmdSize];
				}
				_abReplyData = abData;
			}
		}

		public static string Data2String(byte[] data)
		{
			StringBuilder sbData = new StringBuilder();
			if (data != null)
			{
				for(int i = 0; i < data.Length; ++i)
				{
					// Two lowercase hex digits per byte with no separators; null data adds no
					// digits.
					sbData.Append(((int)(data[i])).ToString("x2"));
				}
			}
			return sbData.ToString();
		}


		//--------
		// ISDKHProtocol implementation
		public int Command 
		{
			get
			{
				return _iCommand;
			}
			set
			{
				_iCommand = value;
			}
		}
		public object RequestData 
		{
			get
			{
				return _abRequestData;
			}
			set
			{
				// A value that is not a byte array throws InvalidCastException here.
				_abRequestData = (byte[]) value;
			}
		}
		public object ErrorCode
		{
			get
			{
				return _oErrorCode;
			}
			set
			{
				_oErrorCode = value;
			}
		}
		public object ReplyData
		{
			get
			{
				return _abReplyData;
			}
			set
			{
				_abReplyData = (byte[]) value;
			}
		}
		public int DeviceStatus	
		{
			get
			{
				return _iDeviceStatus;
			}
			set
			{
				_iDeviceStatus = value;
			}
		}
		public int Status
		{
			get
			{
				return _iStatus;
			}
			set
			{
				_iStatus = value;
			}
		}
	}
}
