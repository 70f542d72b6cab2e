using System;
using Jigfdt.Fdt100;

namespace CyleNor
{
	/// <summary>
	/// This class implements the FDT events for scans of the device so that the DTM receives
	/// all scan responses that are independently send from the device.
	/// </summary>
	public class PacScanEvents
	{
		private IDtmScanEvents _DtmScanEvents = null;

		//--------------------------------------------------
		internal PacScanEvents(IFdtContainer pContainer)
		{
			// Query to the port of interest. It need not be there
			// and may return null   <go release the object>    
			_DtmScanEvents = pContainer as IDtmScanEvents;
		}

		//--------------------------------------------------
		internal void Release()
		{
			_DtmScanEvents = null;
		}

		//--------------------------------------------------
		internal virtual void OnScanResponse(string strInvokeId, string strDocument)
		{
			// Copy first so that a Release on another thread between the check and the call cannot
			// null the reference.
			IDtmScanEvents pTmpScanEvents = _DtmScanEvents;
			if(pTmpScanEvents != null)
			{
				// Exceptions from the container are swallowed and never reach the caller.
				try
				{
					pTmpScanEvents.OnScanResponse(strInvokeId, strDocument);
				}catch(Exception){}
			}
		}
	}
}
