// The interfaces a device driver (DeviceDriver.CDeviceDriver in a DT*.dll) offers to the DTM side.
// Compiled into the DTM assembly only, so that the driver and its callers share one copy.
using System;
using System.Collections;
using Types;

namespace DeviceDriverAccess
{
	/// <summary>TLO names, kinds and attribute ids (attribute id = TLO id * 100 + attribute slot).</summary>
	public interface IAttributeIDTable
	{
		/// <summary>
		/// GetTLOId and GetTLOName map between a TLO name and its short id in both directions.
		/// </summary>
		short GetTLOId(string TLOName);
		string GetTLOName(short TLO);
		eTLOKind GetTLOKind(short TLO);
		int GetTLOAttributeId(short TLO, short AttributeTypeId);
		/// <summary>Walks the ids (short) of all TLOs.</summary>
		IEnumerator GetTLOEnumerator();
	}

	public interface ISimpleObserve
	{
		/// <summary>
		/// Returns a value together with its attribute and parameter flags. The attr argument is an
		/// attribute id as built by GetTLOAttributeId, not a TLO id.
		/// </summary>
		IAttributeValueBase StartObserve(int attr, eOnOfflineIdx enOnOffline, tObserverCallBack observer, out tAttributeFlags enAttrflags, out tParamFlags enParamflags);
		IAttributeValueBase TriggerObserve(int attr, eOnOfflineIdx onOffline, out tAttributeFlags enAttrflags, out tParamFlags enParamflags);
		/// <summary>
		/// Same as the overload above, but it also passes an observer callback.
		/// </summary>
		IAttributeValueBase TriggerObserve(int attr, eOnOfflineIdx onOffline, tObserverCallBack observer, out tAttributeFlags enAttrflags, out tParamFlags enParamflags);
		/// <summary>
		/// Takes the same attribute, online/offline index and observer triple that StartObserve
		/// takes.
		/// </summary>
		void StopObserve(int attr, eOnOfflineIdx enOnOffline, tObserverCallBack observer);
	}

	public interface IControlManagement
	{
		void ValueMenuItemSetValue(int item, eOnOfflineIdx enOnOffline, object value, tSetValueCallBack callback);
		void MethodMenuItemExecute(int item, eOnOfflineIdx enOnOffline, tMethodExecCallBack callback);
		/// <summary>
		/// Enter and exit take a TLO id as int, while IAttributeIDTable uses short TLO ids.
		/// </summary>
		IMenuItem AnyMenuItemEnterScope(int iTloId, eOnOfflineIdx idx, tChangeScopeCallback callback);
		IMenuItem AnyMenuItemExitScope(int iTloId, eOnOfflineIdx idx, tChangeScopeCallback callback);
	}

	/// <summary>
	/// The single contract a driver object fulfils: id table, observation, menu control and device
	/// type description.
	/// </summary>
	public interface IDeviceDriver : IAttributeIDTable, ISimpleObserve, IControlManagement, IDeviceType
	{
		/// <summary>Type code of the value of a variable TLO.</summary>
		TypeCode GetTLOType(short TLO);
	}

	public interface IDriverManagement
	{
		void StartDeviceDriver();
		void StopDeviceDriver();
		/// <summary>
		/// Upload and download report their outcome as a bool instead of throwing.
		/// </summary>
		bool PerformUploadFromDevice();
		bool PerformDownloadToDevice();
		void CancelUpDownload();
		bool ReadPersistency(object Data);
		object CreatePersistency();
	}

	public interface IDeviceType
	{
		uint ManufacturerId { get; }
		string ClassificationName { get; }
		string SubDeviceType { get; }
		string VendorName { get; }
		string Information { get; }
		string DeviceName { get; }
		int ClassificationId { get; }
		uint DeviceTypeId { get; }
		uint DDRevisionId { get; }
		DateTime CompileDate { get; }
		uint DeviceRevisionId { get; }
		string DeviceTypeVersion { get; }
	}

	/// <summary>Hooks of the device-driver debugger.</summary>
	public interface IDebugger
	{
		void StopTransactionCreation();
		void TransactionEnd(object s);
		void SingleStep();
		void BreakPoint();
		void Modify();
		void Query();
		void Continue();
	}

	/// <summary>Marks a driver that takes communication through the SDK comm server.</summary>
	public interface ICommunicationCallback { }
}
