// Stand-in for the FDT 1.2 COM type library (Jigfdt.Fdt100, Jigfdt.COMInterop): plain managed
// declarations of the interfaces the DTM implements or calls, with only the members its code uses.
// The real interop assembly comes with an FDT frame on Windows; none can be had here.
using System.Runtime.InteropServices;

namespace Jigfdt.Fdt100
{
    /// <summary>
    /// These are plain managed interfaces without the COM attributes (ComImport, Guid,
    /// InterfaceType) that a type-library import puts on the real ones, so an object built against
    /// them cannot be handed through COM to a native FDT frame or DTM.
    /// </summary>
    public interface IDtm
    {
        bool Environment(string systemTag, IFdtContainer container);
        bool InitNew(string deviceType);
        bool Config(string userInformation);
        bool SetLanguage(int languageId);
        string GetFunctions(string operationState);
        bool InvokeFunctionRequest(string invokeId, string functionCall);
        bool PrivateDialogEnabled(bool enabled);
        bool SetCommunication(IFdtCommunication communication);
        bool ReleaseCommunication();
        bool PrepareToRelease();
        bool PrepareToReleaseCommunication();
        bool PrepareToDelete();
    }

    public interface IDtmParameter
    {
        string GetParameters(string parameterPath);
        bool SetParameters(string parameterPath, string xmlDocument);
    }

    public interface IDtmInformation { string GetInformation(); }

    public interface IDtmActiveXInformation
    {
        string GetActiveXGuid(string functionCall);
        string GetActiveXProgId(string functionCall);
    }

    public interface IDtmDocumentation { string GetDocumentation(string functionCall); }

    public interface IDtmImportExport
    {
        bool Export(UCOMIStream stream);
        bool Import(UCOMIStream stream);
    }

    public interface IFdtChannelCollection { }

    public interface IDtmChannel { IFdtChannelCollection GetChannels(); }

    public interface IDtmOnlineParameter
    {
        bool UploadRequest(string invokeId, string parameterPath);
        bool DownloadRequest(string invokeId, string parameterPath);
        bool CancelAction(string invokeId);
    }

    public interface IFdtEvents
    {
        void OnChildParameterChanged(string systemTag);
        void OnLockDataSet(string systemTag, string userName);
        void OnParameterChanged(string systemTag, string parameter);
        bool OnUnlockDataSet(string systemTag, string userName);
    }

    public interface IFdtContainer
    {
        string GetXmlSchemaPath();
        bool LockDataSet(string systemTag);
        bool UnlockDataSet(string systemTag);
        bool SaveRequest(string systemTag);
    }

    public interface IDtmEvents
    {
        void OnApplicationClosed(string invokeId);
        void OnFunctionChanged(string systemTag);
        void OnOnlineStateChanged(string systemTag, bool online);
        void OnScanResponse(string invokeId, string response);
        void OnErrorMessage(string systemTag, string errorMessage);
        void OnProgress(string systemTag, string title, short percent, bool show);
        void OnPrint(string systemTag, string functionCall);
        void OnInvokedFunctionFinished(string invokeId, bool success);
        void OnUploadFinished(string invokeId, bool success);
        void OnDownloadFinished(string invokeId, bool success);
        void OnParameterChanged(string systemTag, string parameters);
        void OnPreparedToRelease(string systemTag);
        void OnPreparedToReleaseCommunication(string systemTag);
    }

    public interface IDtmScanEvents { void OnScanResponse(string invokeId, string response); }

    public interface IDtmAuditTrailEvents
    {
        void OnAuditTrailEvent(string systemTag, string xmlDocument);
        bool OnStartTransaction(string systemTag);
        bool OnEndTransaction(string systemTag);
    }

    public interface IFdtActiveX
    {
        bool OpenActiveXControlRequest(string systemTag, string functionCall);
        void CloseActiveXControlRequest(string invokeId);
    }

    public interface IFdtBulkData
    {
        string GetInstanceRelatedPath(string systemTag);
        string GetProjectRelatedPath(string systemTag);
    }

    public interface IFdtDialog { string UserDialog(string systemTag, string xmlDocument); }

    public interface IFdtTopology
    {
        string CreateChild(string deviceInfo, string channelPath);
        bool DeleteChild(string systemTag, string channelPath);
        bool MoveChild(string systemTag, string channelPath);
        string GetParentNodes(string systemTag);
        string GetChildNodes(string systemTag, string channelPath);
        IDtm GetDtmForSystemTag(string systemTag);
        bool ReleaseDtmForSystemTag(string systemTag);
        string GetDtmInfoList();
    }

    public interface IFdtCommunicationEvents
    {
        void OnConnectResponse(string invokeId, string response);
        void OnTransactionResponse(string invokeId, string response);
        void OnDisconnectResponse(string invokeId, string response);
        void OnAbort(string communicationReference);
    }

    public interface IFdtCommunication
    {
        bool ConnectRequest(IFdtCommunicationEvents callBack, string invokeId, string protocolId, string fieldbusFrame);
        bool DisconnectRequest(string invokeId, string fieldbusFrame);
        void Abort(string fieldbusFrame);
        string GetSupportedProtocols();
        bool TransactionRequest(string invokeId, string fieldbusFrame);
        bool SequenceBegin(string fieldbusFrame);
        bool SequenceStart(string fieldbusFrame);
        bool SequenceEnd(string fieldbusFrame);
    }

    public interface IFdtChannelSubTopology
    {
        bool ScanRequest(string protocolId);
        void OnAddChild(string systemTag);
        void OnRemoveChild(string systemTag);
        bool ValidateAddChild(string systemTag);
        bool ValidateRemoveChild(string systemTag);
    }

    public interface IFdtChannelActiveXInformation
    {
        string GetChannelFunctions(string operationState);
        string GetChannelActiveXGuid(string functionCall);
        string GetChannelActiveXProgId(string functionCall);
    }

    public interface IFdtFunctionBlockData
    {
        string GetFBInstanceData(string fbInstance);
        bool SelectFBInstance(string fbInstance);
    }

    public interface IFdtChannel
    {
        string GetChannelParameters(string parameterPath, string protocolId);
        bool SetChannelParameters(string parameterPath, string protocolId, string xmlDocument);
    }
}

namespace Jigfdt.COMInterop
{
    /// <summary>
    /// This interface is empty in this stub, while the COM IErrorLog it stands for declares
    /// AddError.
    /// </summary>
    public interface UCOMIErrorLog { }

    public interface UCOMIPropertyBag
    {
        void Read(string propName, out object value, UCOMIErrorLog errorLog);
        void Write(string propName, ref object value);
    }

    /// <summary>
    /// This interface is empty in this stub, while the COM IPersist it stands for declares
    /// GetClassID.
    /// </summary>
    public interface UCOMIPersist { }

    public interface UCOMIPersistStreamInit : UCOMIPersist
    {
        int IsDirty();
        void Load(UCOMIStream stream);
        void Save(UCOMIStream stream, bool clearDirty);
        void GetSizeMax(out long size);
        void InitNew();
    }

    public interface UCOMIPersistPropertyBag : UCOMIPersist
    {
        void InitNew();
        void Load(UCOMIPropertyBag propertyBag, UCOMIErrorLog errorLog);
        void Save(UCOMIPropertyBag propertyBag, bool clearDirty, bool saveAllProperties);
    }
}
