using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using CyleNor;
using Jigfdt.Fdt100;
using SDKTYPELIBLib;
using Stubs;
using Xunit;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;

namespace DDFDTFrameWork.Tests
{
    public class SdkManagerTests
    {
        const int Timeout = 10000;

        [Fact]
        public void InitNewAndConfigStartTheDeviceDriverThroughTheSdkManager()
        {
            // a state handler joined after the SDK manager still sees Config (no user32 on Mono)
            var dtm = new SdkTestDtm();
            bool configured = false;
            dtm.Delegates.DelegateStateChanged += (o, n) => configured |= n == FDT_STATE.STATE_CONFIGURED;
            SdkTestDtm.Configured(dtm);
            Assert.NotNull(dtm.Sdk);
            Assert.NotEqual(0, dtm.DeviceDriver.GetTLOId("var_long_tag"));
            Assert.True(configured);
            Assert.Equal(new string[0], dtm.Frame.Errors.ToArray());
        }

        [Fact]
        public void ValueObserverAttachedThroughTheSdkManagerReceivesTheDDsValue()
        {
            var dtm = SdkTestDtm.Configured();
            var id = dtm.Sdk.GetObjectID(enumSDKAccessType.SDKAT_VALUE, "var_long_tag");
            var observer = dtm.Sdk.GetObjectObserver(id).GetStdAttributeObserver(enumSDKStdAttributeObserver.SDK_DATA_VALUE);
            var callback = new ObserverCallback();
            observer.Enable(observer.Attach(11, callback));
            Assert.True(callback.Updated.Wait(Timeout));
            Assert.Equal(11, callback.Handle);
            Assert.Equal("Liquiline CA80xx", callback.Value);
        }

        [Fact]
        public void CurrentEnumItemLabelObserverGivesTheValueWithItsLabel()
        {
            var dtm = SdkTestDtm.Configured();
            var id = dtm.Sdk.GetObjectID(enumSDKAccessType.SDKAT_VALUE, "var_loop_current_mode");
            var observer = dtm.Sdk.GetObjectObserver(id).GetStdAttributeObserver(enumSDKStdAttributeObserver.enSDKAttrObsrvCurrentEnumItemLabel);
            var callback = new ObserverCallback();
            observer.Enable(observer.Attach(12, callback));
            Assert.True(callback.Updated.Wait(Timeout));
            var value = (object[])callback.Value;
            Assert.Equal(0, Convert.ToInt32(value[0]));
            Assert.Equal("Disabled", value[1]);
        }

        [Fact]
        public void ValueWrittenThroughDDProcessingReachesTheDeviceAsHartCommand()
        {
            var device = new HartDevice();
            var dtm = SdkTestDtm.Online(device);
            var status = new AsyncStatus();
            dtm.Sdk.DDProcessing.ExecuteMenuObject(dtm.Sdk.GetObjectID(enumSDKAccessType.SDK_ACCESS_ONLINE, "menu_param_configuration"),
                dtm.Sdk.GetObjectID(enumSDKAccessType.SDK_ACCESS_ONLINE, "var_long_tag"), "TIC-42", status);
            Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_OK, status.WaitDone(Timeout));
            Assert.Equal("TIC-42", device.LongTag.TrimEnd());
        }

        [Fact]
        public void SaveAndLoadCarryTheDDDataSet()
        {
            var dtm = SdkTestDtm.Configured();
            var status = new AsyncStatus();
            dtm.Sdk.DDProcessing.ExecuteMenuObject(dtm.Sdk.GetObjectID(enumSDKAccessType.SDKAT_VALUE, "menu_param_configuration"),
                dtm.Sdk.GetObjectID(enumSDKAccessType.SDKAT_VALUE, "var_long_tag"), "SAVED-1", status);
            Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_OK, status.WaitDone(Timeout));
            var stream = new MemoryComStream();
            dtm.Save(stream, true);

            var loaded = new SdkTestDtm();
            stream.Position = 0;
            loaded.Load(stream);
            Assert.True(loaded.Environment("TIC1", loaded.Frame));
            Assert.Equal("SAVED-1", loaded.OfflineString("var_long_tag"));
        }

        [Fact]
        public void RequestedModulesCompleteWithErrorWhenUnknownOrTheDeviceDriver()
        {
            var dtm = SdkTestDtm.Configured();
            var status = new AsyncStatus();
            dtm.Sdk.RequestModule("LabelModule", status);
            Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_ERROR, status.WaitDone(Timeout));
            Assert.Contains("LabelModule", status.ErrorInformation);
            status = new AsyncStatus();
            dtm.Sdk.RequestModule("DeviceDriver", status);
            Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_ERROR, status.WaitDone(0));
        }

        [Fact]
        public void StructureResourcesAreEmptyWithoutDianavFiles()
        {
            var dtm = SdkTestDtm.Configured();
            Assert.Null(dtm.Resource.GetRootMenus("DeviceDriver"));
            Assert.Null(dtm.Resource.GetMenuElements("DeviceDriver", "__DDC__ROOT_MENU"));
            Assert.Null(dtm.Resource.GetEnumItems("var_loop_current_mode"));
        }

        [Fact]
        public void CommServerCompletesWithCommunicationErrorWhenTheTransactionFails()
        {
            // not connected: the transaction manager refuses the request
            var dtm = SdkTestDtm.Configured();
            var status = new AsyncStatus();
            dtm.Sdk.CreateCommunicationObject().AsynchronousTransaction(status, new HartProtocol { Command = 20 });
            Assert.Equal(enumSDKAsyncStatus.enumSDKRequestCommunicationError, status.WaitDone(Timeout));

            // connected, the communication DTM answers with a communication error
            var online = SdkTestDtm.Online(new HartDevice());
            online.CommunicationDtm.FailNextTransaction("timeout");
            status = new AsyncStatus();
            online.Sdk.CreateCommunicationObject().AsynchronousTransaction(status, new HartProtocol { Command = 20 });
            Assert.Equal(enumSDKAsyncStatus.enumSDKRequestCommunicationError, status.WaitDone(Timeout));

            // and the reply of a good one is copied into the protocol object
            var protocol = new HartProtocol { Command = 7 };
            status = new AsyncStatus();
            online.Sdk.CreateCommunicationObject().AsynchronousTransaction(status, protocol);
            Assert.Equal(enumSDKAsyncStatus.enumSDKRequestCompleted, status.WaitDone(Timeout));
            Assert.Equal(new byte[] { 0, 1 }, protocol.ReplyData);
        }

        class ObserverCallback : ISDKObserverCallback
        {
            public readonly ManualResetEventSlim Updated = new ManualResetEventSlim();
            public int Handle;
            public object Value;
            public void Update(int hObserver, object varNewValue) { Handle = hObserver; Value = varNewValue; Updated.Set(); }
        }
    }

    /// <summary>The async status a module hands to the SDK manager; done on any final state.</summary>
    public class AsyncStatus : ISDKAsyncStatus
    {
        readonly ManualResetEventSlim _done = new ManualResetEventSlim();
        enumSDKAsyncStatus _status;
        public object WorkerData { get; set; }
        public object Result { get; set; }
        public object OwnerData { get; set; }
        public string ErrorInformation { get; set; }
        public enumSDKAsyncStatus Status
        {
            get { return _status; }
            set { _status = value; if (value != enumSDKAsyncStatus.ASYNCSTATUS_PENDING && value != enumSDKAsyncStatus.SDK_ASYNC_STATUS_RUNNING) _done.Set(); }
        }
        public enumSDKAsyncStatus WaitDone(int timeout) { Assert.True(_done.Wait(timeout), "no final status"); return _status; }
    }

    /// <summary>A module's HART protocol object.</summary>
    public class HartProtocol : ISDKHProtocol
    {
        public int Command { get; set; }
        public object RequestData { get; set; } = new byte[0];
        public object ErrorCode { get; set; }
        public object ReplyData { get; set; }
        public int DeviceStatus { get; set; }
        public int Status { get; set; }
    }

    /// <summary>The frame's persistence stream (IStream) in memory.</summary>
    public class MemoryComStream : MemoryStream, UCOMIStream
    {
        public void Read(byte[] pv, int cb, IntPtr pcbRead) { base.Read(pv, 0, cb); }
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) { base.Write(pv, 0, cb); }
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { base.Seek(dlibMove, (SeekOrigin)dwOrigin); }
        public void SetSize(long libNewSize) { SetLength(libNewSize); }
        public void CopyTo(UCOMIStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Commit(int grfCommitFlags) { }
        public void Revert() { }
        public void LockRegion(long libOffset, long cb, int dwLockType) { }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
        public void Stat(out STATSTG pstatstg, int grfStatFlag) { pstatstg = new STATSTG { cbSize = Length - Position }; }
        public void Clone(out UCOMIStream ppstm) { throw new NotSupportedException(); }
    }

    /// <summary>The smallest concrete DD DTM, joined as DDFDTFrameWorkMain's constructor joins it.</summary>
    [ProgId("SdkManagerTests.TestDtm")]
    public class SdkTestDtm : DDDeviceDTM
    {
        public const string DeviceName = "Liquiline CA80xx";

        public SdkTestDtm()
        {
            // the DTM assembly's data folder; this class lives in the test assembly, which has none
            string path = Path.Combine(Path.GetDirectoryName(typeof(CWBaseDTM).Assembly.Location), "DDFDTFrameWork");
            typeof(CWBaseDTM).GetField("_DtmDataPath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, path);
            typeof(DDDeviceDTM).GetField("_strDeviceTypePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, path);
            InitializeComponents(new SdkTestComm(), new CWDDBusinessObject());
        }

        public readonly SdkTestFrame Frame = new SdkTestFrame();

        public ISDKManager Sdk { get { return Components.GetComponent("DDSDKManager") as ISDKManager; } }

        public static SdkTestDtm Configured(SdkTestDtm dtm = null)
        {
            dtm = dtm ?? new SdkTestDtm();
            dtm.InitNew();
            Assert.True(dtm.Environment("TIC1", dtm.Frame));
            string info = dtm.GetInformation();
            var doc = new XmlDocument();
            doc.LoadXml(info);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("fdt", "x-schema:FDTDataTypesSchema.xml");
            var type = (XmlElement)doc.SelectSingleNode("//fdt:DtmDeviceType[fdt:VersionInformation/@name='" + DeviceName + "']", ns);
            Assert.NotNull(type);
            Assert.True(dtm.InitNew("<FDT xmlns=\"x-schema:DTMInformationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" + type.OuterXml + "</FDT>"));
            Assert.True(dtm.Config("<FDT xmlns=\"x-schema:FDTUserInformationSchema.xml\"><FDTUserInformation userName=\"ann\" userLevel=\"maintenance\" administrator=\"1\"/></FDT>"));
            return dtm;
        }

        public CommunicationDtm CommunicationDtm { get; private set; }

        /// <summary>Configured, given a communication DTM with the device behind it and connected on the device driver's request.</summary>
        public static SdkTestDtm Online(HartDevice device)
        {
            var dtm = Configured();
            dtm.CommunicationDtm = new CommunicationDtm(device, "127.0.0.1", 80);
            Assert.True(dtm.SetCommunication(dtm.CommunicationDtm));
            ((ISDKOnlineRequest)dtm.Sdk).RequestOnlineConnection("DeviceDriver", true, null);
            for (int i = 0; i < 200 && dtm.CurrentState != FDT_STATE.STATE_CONNECTED; i++)
                Thread.Sleep(50);
            Assert.Equal(FDT_STATE.STATE_CONNECTED, dtm.CurrentState);
            return dtm;
        }

        /// <summary>The string value of a variable in the DD's offline data set.</summary>
        public string OfflineString(string variable)
        {
            int attr = DeviceDriver.GetTLOAttributeId(DeviceDriver.GetTLOId(variable), 7);
            Types.tAttributeFlags af;
            Types.tParamFlags pf;
            return ((Types.IAttrValueSingleValueBase)DeviceDriver.TriggerObserve(attr, Types.eOnOfflineIdx.eOffline, out af, out pf)).GetValueString();
        }

        protected override void HandleIDtmInformation_GetInformation(ref InformationInfo DtmInfo)
        {
            DtmInfo.Initialize("SdkTestDtm", "Landezo+Dradalio", DTMACCESS.DTMACCESS_OPSTANDARD, "1.0.0.0", new DateTime(2019, 3, 14));
            var type = new DeviceTypeInfo("SdkTestDtm", "Landezo+Dradalio", "", "", "", DTMACCESS.DTMACCESS_OPSTANDARD, "1.0.0.0", new DateTime(2019, 3, 14));
            AddDeviceTypeAssemblies(ref DtmInfo, type);
        }

        protected override bool CalculateParameters(ref ParameterInfo ParamInfo)
        {
            ParamInfo.Initialize(DtmDeviceName, "Landezo+Dradalio", DTMACCESS.DTMACCESS_OPSTANDARD, "1.0.0.0", new DateTime(2019, 3, 14));
            return true;
        }
    }

    /// <summary>Communication module as DDFDTFrameWorkComm sets it up: CDI converter once configured, an empty validation block.</summary>
    public class SdkTestComm : CWBaseDeviceComm
    {
        protected override void OnInitialized()
        {
            DTMModule.Delegates.DelegateStateChanged += (o, n) => { if (n == FDT_STATE.FDT_STATE_CONNECT) SetXMLConverter = new CWCDICommXmlConverter(); };
            base.OnInitialized();
        }

        public override bool GetValidationTransactions(ref TransactionQueue TValidation, ref ITransactionCallback TCallback) { return true; }
        public override void GetUploadTransactions(string strInvokeId, ref TransactionQueue TUpload, ref ITransactionCallback TCallback) { }
        public override void GetDownloadTransactions(string strInvokeId, ref TransactionQueue TDownload, ref ITransactionCallback TCallback) { }
    }

    /// <summary>The FDT frame around the DTM: schema path, no locking; keeps the error messages.</summary>
    public class SdkTestFrame : IFdtContainer, IDtmEvents
    {
        public readonly System.Collections.Generic.List<string> Errors = new System.Collections.Generic.List<string>();
        public void OnErrorMessage(string systemTag, string errorMessage) { lock (Errors) Errors.Add(errorMessage); }
        public void OnApplicationClosed(string invokeId) { }
        public void OnFunctionChanged(string systemTag) { }
        public void OnOnlineStateChanged(string systemTag, bool online) { }
        public void OnScanResponse(string invokeId, string response) { }
        public void OnProgress(string systemTag, string title, short percent, bool show) { }
        public void OnPrint(string systemTag, string functionCall) { }
        public void OnInvokedFunctionFinished(string invokeId, bool success) { }
        public void OnUploadFinished(string invokeId, bool success) { }
        public void OnDownloadFinished(string invokeId, bool success) { }
        public void OnParameterChanged(string systemTag, string parameters) { }
        public void OnPreparedToRelease(string systemTag) { }
        public void OnPreparedToReleaseCommunication(string systemTag) { }
        public string GetXmlSchemaPath() { return ""; }
        public bool LockDataSet(string systemTag) { return true; }
        public bool UnlockDataSet(string systemTag) { return true; }
        public bool SaveRequest(string systemTag) { return true; }
    }
}
