using System;

using ZenbeFen.Tracer;
using DeviceDriverAccess;
using SDKTYPELIBLib;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// SDKObserverManager
	/// </summary>
	public class SDKObserverManager
	{
		#region Private members

		/// <summary>
		/// Keeps one SDKObjectObserver per TLO id for each access type. Each one has an enable flag
		/// and an attach count.
		/// </summary>
		CyleNor.CWBaseDTM _DTMModule;		// reference to dtm module
		IDeviceDriver			_DDCDeviceDriver;	// the DDC device driver we're handling
		CWTracer				_Tracer;		// reference to trace object

		System.Collections.Hashtable[] _ObjectObserver;

		DDSDKManager			_SDKManager;

		#endregion Private members

		#region Class properties

		internal DDSDKManager SDKManager
		{
			get
			{
				return (_SDKManager);
			}
		}

		private class ObjectObserverInfo
		{
			public SDKObjectObserver	ObjectObserver;
			public bool		   bEnabled;
			public bool		   bToRemove;
			public long		   lAttachedCounter;

			public ObjectObserverInfo()
			{
			}
		}

		#endregion Class properties

		#region Public methods

		#region Class constructor

		internal SDKObserverManager():base()
		{
			// The array has two slots, and Release walks indexes 0 and 1. So the two access-type
			// values must cast to 0 and 1.
			_ObjectObserver = new System.Collections.Hashtable[2];
			_ObjectObserver[(int)enumSDKAccessType.enSDKDDObjectAccessFunctional] 
				= new System.Collections.Hashtable();
			_ObjectObserver[(int)enumSDKAccessType.enSDKDDObjectAccessNonFunctional] 
				= new System.Collections.Hashtable();

		}

		/// <summary>
		/// Initialize the manager.
		/// </summary>
		/// <param name="dtmModule">Reference to dtm module</param>
		/// <param name="pDeviceDriver">Device driver to retrieve object information from</param>
		/// <param name="sdkManager">The owning SDK manager</param>
		internal void Initialize(CyleNor.CWBaseDTM dtmModule, IDeviceDriver pDeviceDriver, DDSDKManager sdkManager)
		{//internal void Initialize(CyleNor.CWBaseDTM dtmModule, IDeviceDriver pDeviceDriver, DDSDKManager sdkManager)
			// With a null driver nothing is stored, including the tracer and the DTM module.
			if(pDeviceDriver!=null)
			{//if(pDeviceDriver!=null)
				_DDCDeviceDriver = pDeviceDriver;
				_Tracer = dtmModule.Tracer;
				_DTMModule = dtmModule;
				_SDKManager = sdkManager;
			}//if(pDeviceDriver!=null)
		}//internal void Initialize(CyleNor.CWBaseDTM dtmModule, IDeviceDriver pDeviceDriver, DDSDKManager sdkManager)

		#endregion Class constructor

		#region Other class operations

		/// <summary>
		/// Delete internal references
		/// </summary>
		internal void Release()
		{//internal void Release()
			_DDCDeviceDriver = null;
			for (int i = 0; i <= 1; i++)
			{//for(int i=0; i<=1; i++)
				// SDKObjectObserver.Release calls back into Detach on this manager. Detach only
				// changes counters, not the table, so this enumeration stays valid.
				foreach (System.Collections.DictionaryEntry o in _ObjectObserver[i])
				{//foreach(System.Collections.DictionaryEntry o in _ObjectObserver[i])
					ObjectObserverInfo info = (ObjectObserverInfo) o.Value;
					info.bEnabled = false;
					info.ObjectObserver.Release();
				}//foreach(System.Collections.DictionaryEntry o in _ObjectObserver[i])
				_ObjectObserver[i].Clear();
				// After Release the tables are null, so any later call on this manager throws.
				_ObjectObserver[i] = null;
			}//for(int i=0; i<=1; i++)
			_Tracer = null;
			_DTMModule = null;
		}// internal void Release()

		internal void Attach(int hCallback, enumSDKAccessType enAccessMode)
		{//internal void Attach(int hCallback, enumSDKAccessType enAccessMode)
			// Ids not yet registered through GetObjectObserver are ignored here, and in Enable,
			// Disable and Detach.
			if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
			{//if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
				ObjectObserverInfo info = (ObjectObserverInfo) _ObjectObserver[(int)enAccessMode][hCallback];
				info.lAttachedCounter++;
			}//if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
		}//internal void Attach(int hCallback, enumSDKAccessType enAccessMode)

		internal void Enable(int hCallback, enumSDKAccessType enAccessMode)
		{//internal void Enable(int hCallback, enumSDKAccessType enAccessMode)
			if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
			{//if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
				ObjectObserverInfo info = (ObjectObserverInfo) _ObjectObserver[(int)enAccessMode][hCallback];
				info.bEnabled = true;
			}//if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
		}//internal void Enable(int hCallback, enumSDKAccessType enAccessMode)

		internal void Disable(int hCallback, enumSDKAccessType enAccessMode)
		{//internal void Disable(int hCallback, enumSDKAccessType enAccessMode)
			if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
			{//if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
				ObjectObserverInfo info = (ObjectObserverInfo) _ObjectObserver[(int)enAccessMode][hCallback];
				info.bEnabled = false;
			}//if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
		}//internal void Disable(int hCallback, enumSDKAccessType enAccessMode)

		internal void Detach(int hCallback, enumSDKAccessType enAccessMode)
		{//internal void Detach(int hCallback, enumSDKAccessType enAccessMode)
			if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
			{//if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
				ObjectObserverInfo info = (ObjectObserverInfo) _ObjectObserver[(int)enAccessMode][hCallback];
				// The enable flag is cleared only when the last attachment is removed.
				if(0==--info.lAttachedCounter)
				{//if(0==--info.lAttachedCounter)
					info.bEnabled = false;
				}//if(0==--info.lAttachedCounter)
			}//if(true==_ObjectObserver[(int)enAccessMode].Contains(hCallback))
		}//internal void Detach(int hCallback, enumSDKAccessType enAccessMode)

		/// <summary>
		/// Returns the cached observer for the object's id and access mode, or creates and
		/// registers one. Only SDKDDObjectID instances are accepted, because of the cast that reads
		/// _strVarName.
		/// </summary>
		internal SDKTYPELIBLib.ISDKObjectObserver GetObjectObserver(SDKTYPELIBLib.ISDKDDObjectID pDDObject)
		{//internal SDKTYPELIBLib.ISDKObjectObserver GetObjectObserver(SDKTYPELIBLib.ISDKDDObjectID pDDObject)
			SDKObjectObserver pObjectObserver = null;
			ObjectObserverInfo info = null;
			if(true==_ObjectObserver[(int)pDDObject.AccessMode].Contains(pDDObject.ID))
			{//if(true==_ObjectObserver[(int)pDDObject.AccessMode].Contains(pDDObject.ID))
				info = (ObjectObserverInfo) _ObjectObserver[(int)pDDObject.AccessMode][pDDObject.ID];
				pObjectObserver = info.ObjectObserver;
			}//if(true==_ObjectObserver[(int)pDDObject.AccessMode].Contains(pDDObject.ID))
			else
			{//else
				pObjectObserver = new SDKObjectObserver();
				pObjectObserver.Initialize(_DTMModule, this, _DDCDeviceDriver, pDDObject.AccessMode, (short)pDDObject.ID, ((SDKDDObjectID)pDDObject)._strVarName);

				// A new entry starts disabled with an attach count of 0.
				info = new ObjectObserverInfo();
				info.bEnabled = false;
				info.lAttachedCounter = 0;
				info.bToRemove = false;
				info.ObjectObserver = pObjectObserver;
				_ObjectObserver[(int)pDDObject.AccessMode].Add(pDDObject.ID, info);
			}//else
			return (pObjectObserver);
		}//internal SDKTYPELIBLib.ISDKObjectObserver GetObjectObserver(SDKTYPELIBLib.ISDKDDObjectID pDDObject)

		#endregion Other class operations

		#endregion Public methods
	}//public class SDKObserverManager  
}// namespace SydaTec.DDSDK1Manager
