/*
 * Holds one entry of a response-code table: the byte a device may return, whether it counts as
 * success, warning or error, and a description. CSDKHartProtocol looks entries up by the
 * transaction's error code.
 */
namespace DeviceDriver
{
	/// <summary>
	/// Summary description for CResponseCode.
	/// </summary>
	public class CResponseCode
	{
		private byte _bCode;
		private CResponseCode.enResponseAction _enResponseAction;
		private string _sDescription;

		public enum enResponseAction
		{
			Success,
			Warning,
			Error,
		}

		public CResponseCode(	byte bCode,
			enResponseAction responseAction,
			string sDescription)
		{
			_bCode = bCode;
			_enResponseAction = responseAction;
			_sDescription = sDescription;
		}
		public enResponseAction ResponseAction {get {return _enResponseAction;}}
		public byte ResponseCode {get {return _bCode;}}
		public string Description {get {return _sDescription;}}
	}
}
