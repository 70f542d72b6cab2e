/*
 * Holds a DTM's configuration settings, with defaults set in the constructor and read or changed
 * through properties.
 */
using ZenbeFen.BaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// Configuration settings of a DTM.
	/// </summary>
	public class DTMConfiguration
	{
		#region Constructor
		public DTMConfiguration()
		{
			_ExportMode = ZenbeFen.BaseDefinitions.EXPORT.ALWAYS;
			// OnlineValidationState has no setter, so this value stays true for the object's
			// lifetime.
			_bUseOnlineValidationState = true;
			// Garbage collection at shutdown stays off unless a caller sets TriggerGCOnShutDown.
			_bTriggerGCOnShutDown = false;
			_DTM_Type = ZenbeFen.BaseDefinitions.DTM_TYPE.DEVICE_DTM;
			_Container = ZenbeFen.BaseDefinitions.GUI_CONTAINER.CW_IS_APPLICATION;
		}
		#endregion

		#region Members
		private ZenbeFen.BaseDefinitions.EXPORT _ExportMode;
		private bool _bUseOnlineValidationState;
		private bool _bTriggerGCOnShutDown ;
		private ZenbeFen.BaseDefinitions.GUI_CONTAINER _Container;
		private ZenbeFen.BaseDefinitions.DTM_TYPE _DTM_Type;
		#endregion

		#region Properties
		public ZenbeFen.BaseDefinitions.EXPORT ExportMode {
			get { return _ExportMode; }
			set { _ExportMode = value; }
		}
		public bool OnlineValidationState {
			get { return _bUseOnlineValidationState; }
		}
		public bool TriggerGCOnShutDown {
			get { return _bTriggerGCOnShutDown; }
			set { _bTriggerGCOnShutDown = value; }
		}
		public ZenbeFen.BaseDefinitions.GUI_CONTAINER Container {
			get { return _Container; }
			set { _Container = value; }
		}
		public ZenbeFen.BaseDefinitions.DTM_TYPE DTMType {
			get { return _DTM_Type; }
			set { _DTM_Type = value; }
		}
		#endregion
	}
}
