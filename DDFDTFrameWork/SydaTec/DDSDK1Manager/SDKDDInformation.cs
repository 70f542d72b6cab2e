using CyleNor;
using DeviceDriverAccess;
using SDKTYPELIBLib;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Information about the DD that the SDK manager hands to its modules: the DTM, its business object and the device driver.
	/// </summary>
	public class SDKDDInformation : ISDKDDInformation
	{
		private CWBaseDTM _DTMModule;
		private CWBaseBusinessObject _BOModule;
		private IDeviceDriver _DDCDeviceDriver;

		/// <summary>
		/// Must run before modules use this object; until then all three references are null.
		/// </summary>
		internal void InitializeComponents( CWBaseDTM DTMModule, CWBaseBusinessObject BOModule, IDeviceDriver pDeviceDriver )
		{
			_DTMModule = DTMModule;
			_BOModule = BOModule;
			_DDCDeviceDriver = pDeviceDriver;
		}

		/// <summary>
		/// Dropping the references stops modules that still hold this object from keeping the DTM,
		/// business object and driver alive.
		/// </summary>
		internal void ReleaseComponents()
		{
			_DTMModule = null;
			_BOModule = null;
			_DDCDeviceDriver = null;
		}
	}
}
