/*
 * Holds optional callbacks that DTM code can assign and that the framework calls on language and
 * FDT state changes. OnStateChange turns one state transition into up to three notifications. Each
 * is wrapped so that a throwing handler is traced and does not block the others. Release clears
 * every delegate and the module reference.
 */
using System;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;

namespace CyleNor
{
	/// <summary>  Provides delegates to make easier implementation of PAC functions.</summary>
	public class PacDelegates
	{
		private CWBaseDTM _DTMModule;
		public DelegateLanguageChanged DelegateLanguageChanged = null;
		public DelegateOnlineStateChanged DelegateOnlineStateChanged = null;
		public DelegateCommunicationStateChanged DelegateCommunicationStateChanged = null;
		public DelegateStateChanged DelegateStateChanged = null;

		internal PacDelegates(CWBaseDTM DTMModule)
		{
			_DTMModule = DTMModule;
		}

		internal void Release()
		{
			_DTMModule = null;
			DelegateLanguageChanged = null;
			DelegateStateChanged = null;
			DelegateOnlineStateChanged = null;
			DelegateCommunicationStateChanged = null;
		}

		internal void OnLanguageIdChange(int iLanguage)
		{
			// Unlike the state callbacks, this call has no try block, so an exception from the
			// handler reaches the caller.
			if (DelegateLanguageChanged != null)
				DelegateLanguageChanged(iLanguage);
		}

		internal void OnStateChange(FDT_STATE oldState, FDT_STATE newState)
		{
			if (DelegateStateChanged != null)
			{
                try
                {
				    DelegateStateChanged(oldState, newState);
                }
                catch (Exception e)
                {
					_DTMModule.Tracer.Exception((int)TRACE_MODULE.TRACE_DTM,"Exception within calls of StateChange delegates", e);
                }
			}

			// Fires only for the direct transitions OPENED to ONLINE, which sends true, and ONLINE
			// to OPENED, which sends false; any other pair is ignored.
			if (DelegateCommunicationStateChanged != null)
			{
                try
                {
                    if (oldState == FDT_STATE.FDT_ST_OPENED && newState == FDT_STATE.FDT_ST_ONLINE)
                    {
					    DelegateCommunicationStateChanged(true);
                    }
                    else if (oldState == FDT_STATE.FDT_ST_ONLINE && newState == FDT_STATE.FDT_ST_OPENED)
                    {
					    DelegateCommunicationStateChanged(false);
                    }
                }
                catch (Exception e)
                {
					_DTMModule.Tracer.Exception((int)TRACE_MODULE.TRACE_DTM,"Exception within calls of OnlineStateChange delegates", e);
                }
			}

			// Sends true on any transition into CONNECTED and false on any transition out of it.
			// For example, CONNECTED to ONLINE sends false, and CONNECTED to CONNECTED sends true.
			if (DelegateOnlineStateChanged != null)
			{
                try
                {
				    if (newState == FDT_STATE.FDT_ST_CONNECTED)
						DelegateOnlineStateChanged(true);
				    else if (oldState == FDT_STATE.FDT_ST_CONNECTED)
						DelegateOnlineStateChanged(false);
                }
                catch (Exception e)
                {
					_DTMModule.Tracer.Exception((int)TRACE_MODULE.TRACE_DTM,"Exception within calls of ConnectionStateChange delegates", e);
                }
			}
		}
	}
}
