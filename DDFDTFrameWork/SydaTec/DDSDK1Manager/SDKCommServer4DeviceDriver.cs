using CyleNor;
using DeviceDriverAccess;
using ZenbeFen.Communication;

namespace SydaTec.DDSDK1Manager
{
    /// <summary>
    /// The communication service the device driver gets from its SDK manager proxy.
    /// </summary>
    public class SDKCommServer4DeviceDriver : SDKCommServer
    {
        /// <summary>
        /// Behaves exactly as SDKCommServer; all three arguments are passed on unchanged.
        /// </summary>
        internal SDKCommServer4DeviceDriver(CWBaseDTM DTMModule, IDeviceDriver pDeviceDriver, ITransactionManager pTransactionManager)
            : base(DTMModule, pDeviceDriver, pTransactionManager)
        {
        }
    }
}
