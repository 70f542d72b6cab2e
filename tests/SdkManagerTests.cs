/*
 * xUnit tests that drive DDFDTFrameWorkMain the way an FDT frame would, checking its SDK manager
 * component. They cover the configured and released states, value and enum-label observers, writes
 * through DD processing reaching the HART device, the audit trail, save and load, module requests
 * and comm server errors. MainDtm builds the DTMs. Configured runs InitNew, Environment and
 * SetLanguage, picks the device type from GetInformation, then runs InitNew with that type and
 * Config. Online adds a local web server and CommunicationDtm and polls until the DTM is
 * connected. AsyncStatus turns status writes into a waitable event, and ObserverCallback keeps the
 * last update it received.
 */
using System;
using System.Threading;
using System.Xml;
using CyleNor;
using Jigfdt.Fdt100;
using SDKTYPELIBLib;
using Stubs;
using SydaTec.DDSDK1Manager;
using Xunit;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;
using ZenbeFen.JobManager;

namespace DDFDTFrameWork.Tests
{
    public class SdkManagerTests
    {
        /// <summary>
        /// Milliseconds used for every wait on async completion and observer updates: 10000 ms is
        /// 10 seconds.
        /// </summary>
        const int Timeout = 10000;

        [Fact]
        public void InitNewAndConfigStartTheDeviceDriverThroughTheSdkManager()
        {
            // a state handler joined after the SDK manager still sees Config (no user32 on Mono)
            var frame = new FdtFrame();
            var dtm = new DDFDTFrameWorkMain();
            bool configured = false;
            // The handler is subscribed before Configured runs on this same DTM, so it sees the
            // transitions; |= keeps the flag true once any change reaches STATE_CONFIGURED.
            dtm.Delegates.DelegateStateChanged += (o, n) => configured |= n == FDT_STATE.STATE_CONFIGURED;
            MainDtm.Configured(frame, dtm);
            Assert.NotNull(dtm.Sdk());
            // The test takes a nonzero id to mean that the loaded driver knows the variable.
            Assert.NotEqual(0, dtm.DeviceDriver.GetTLOId("var_long_tag"));
            Assert.True(configured);
            // Comparing with an empty array asserts that the frame recorded no errors during
            // setup.
            Assert.Equal(new string[0], frame.Errors.ToArray());
        }

        [Fact]
        public void ReleaseStopsTheDeviceDriverAndCompletes()
        {
            var frame = new FdtFrame();
            var dtm = MainDtm.Configured(frame);
            Assert.True(dtm.PrepareToRelease());
            // PrepareToRelease returns before the work is done, and the frame records
            // "PreparedToRelease" when it completes, so the state is checked only after that
            // event.
            Assert.True(frame.WaitFor("PreparedToRelease"));
            Assert.Equal(FDT_STATE.STATE_MODULEGONE, dtm.CurrentState);
        }

        [Fact]
        public void ValueObserverAttachedThroughTheSdkManagerReceivesTheDDsValue()
        {
            var dtm = MainDtm.Configured(new FdtFrame());
            var sdk = dtm.Sdk();
            var observer = sdk.GetObjectObserver(sdk.GetObjectID(enumSDKAccessType.SDKAT_VALUE, "var_long_tag"))
                .GetStdAttributeObserver(enumSDKStdAttributeObserver.SDK_DATA_VALUE);
            var callback = new ObserverCallback();
            // Attach returns the handle that Enable takes, and the callback later receives the
            // number passed to Attach, here 11.
            observer.Enable(observer.Attach(11, callback));
            Assert.True(callback.Updated.Wait(Timeout));
            Assert.Equal(11, callback.Handle);
            Assert.Equal("Liquiline CA80xx", callback.Value);

            // a module that disables before the busy job thread got to its enable gets no updates
            var busy = new ManualResetEventSlim();
            // This job blocks the job manager's thread until busy.Set, so the Enable and Disable
            // below are both handled after it. Wait(Timeout) ends the job even if Set never comes.
            dtm.JobManager.QueueJob(new clsAsyncJob(0, "busy", (job, sync) => busy.Wait(Timeout)));
            var closed = new ObserverCallback();
            int handle = observer.Attach(13, closed);
            observer.Enable(handle);
            observer.Disable(handle);
            busy.Set();
            // Waits one second for an update that must not arrive; a disabled observer must stay
            // silent after the busy job ends.
            Assert.False(closed.Updated.Wait(1000));
        }

        [Fact]
        public void CurrentEnumItemLabelObserverGivesTheValueWithItsLabel()
        {
            var sdk = MainDtm.Configured(new FdtFrame()).Sdk();
            var observer = sdk.GetObjectObserver(sdk.GetObjectID(enumSDKAccessType.SDKAT_VALUE, "var_loop_current_mode"))
                .GetStdAttributeObserver(enumSDKStdAttributeObserver.enSDKAttrObsrvCurrentEnumItemLabel);
            var callback = new ObserverCallback();
            observer.Enable(observer.Attach(12, callback));
            Assert.True(callback.Updated.Wait(Timeout));
            // This observer's value is an object array: element 0 is the numeric value and element
            // 1 its label. Convert.ToInt32 accepts any numeric element type.
            var value = (object[])callback.Value;
            Assert.Equal(0, Convert.ToInt32(value[0]));
            Assert.Equal("Disabled", value[1]);
        }

        [Fact]
        public void ValueWrittenThroughDDProcessingReachesTheDeviceAsHartCommand()
        {
            var device = new HartDevice();
            CommunicationDtm comm;
            DeviceWebServer web;
            // The using block disposes the web server even when an assert fails.
            var sdk = MainDtm.Online(device, out comm, out web).Sdk();
            using (web)
            {
                var status = new AsyncStatus();
                // The menu object, the variable and the new value go in one call; the status
                // becomes OK only after the write has finished, so the device can be checked
                // straight after.
                sdk.DDProcessing.ExecuteMenuObject(sdk.GetObjectID(enumSDKAccessType.SDK_ACCESS_ONLINE, "menu_param_configuration"),
                    sdk.GetObjectID(enumSDKAccessType.SDK_ACCESS_ONLINE, "var_long_tag"), "TIC-42", status);
                Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_OK, status.WaitDone(Timeout));
                // TrimEnd lets a blank-padded tag compare equal to the written text.
                Assert.Equal("TIC-42", device.LongTag.TrimEnd());
            }
        }

        [Fact]
        public void OnlineWriteOfAnAuditedModuleGivesTheFrameItsAuditTrail()
        {
            var frame = new FdtFrame();
            CommunicationDtm comm;
            DeviceWebServer web;
            var dtm = MainDtm.Online(new HartDevice { LongTag = "LIT-1301 OLD" }, out comm, out web, frame);
            using (web)
            {
                var module = new SDKModuleData(false, -1, "AuditModule", null, "Audit.Module", "", null, false, false, false, false, false, true);
                // The instance name given here, AuditModule_1, is the prefix that appears in the
                // trail's fdt:name below.
                ISDKManager sdk = new SDKManagerProxy4Modules(dtm.Sdk(), dtm.DeviceDriver, new SDKModuleInstanceData("AuditModule_1", "audit13", null, module));
                // the module shows the device's value before its user changes it
                var observer = sdk.GetObjectObserver(sdk.GetObjectID(enumSDKAccessType.SDK_ACCESS_ONLINE, "var_long_tag"))
                    .GetStdAttributeObserver(enumSDKStdAttributeObserver.SDK_DATA_VALUE);
                var shown = new ObserverCallback();
                observer.Enable(observer.Attach(13, shown));
                // OnlineRig.Wait polls the condition. The old value must be shown before the write
                // so that the trail has a ChangedFrom entry.
                Assert.True(OnlineRig.Wait(() => "LIT-1301 OLD".Equals(shown.Value)), "shown: " + shown.Value);
                var status = new AsyncStatus();
                sdk.DDProcessing.ExecuteMenuObject(sdk.GetObjectID(enumSDKAccessType.SDK_ACCESS_ONLINE, "menu_param_configuration"),
                    sdk.GetObjectID(enumSDKAccessType.SDK_ACCESS_ONLINE, "var_long_tag"), "LIT-1301 NEW", status);
                Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_OK, status.WaitDone(Timeout));
                Assert.True(frame.WaitFor("AuditTrail End"));
                string[] trail;
                // Other threads append to Events, so it is filtered and copied while the lock is
                // held.
                lock (frame.Events) trail = frame.Events.FindAll(e => e.StartsWith("AuditTrail")).ToArray();
                // Three entries are expected: Start, the change record, and End.
                Assert.Equal(3, trail.Length);
                Assert.Equal("AuditTrail Start", trail[0]);
                Assert.Contains("fdt:name=\"AuditModule_1\\menu_param_configuration\\var_long_tag (var_long_tag) \"><ChangedFrom><AuditTrailVariable fdt:display=\"LIT-1301 OLD\"/>"
                    + "</ChangedFrom><ChangedTo><AuditTrailVariable fdt:display=\"LIT-1301 NEW\"/>", trail[1]);
                // The short-circuit && releases communication only after the prepare step has been
                // acknowledged; communication is released before the module itself.
                Assert.True(dtm.PrepareToReleaseCommunication() && frame.WaitFor("PreparedToReleaseCommunication") && dtm.ReleaseCommunication());
                Assert.True(dtm.PrepareToRelease() && OnlineRig.Wait(() => { lock (frame.Events) return frame.Events.Contains("PreparedToRelease"); }));
            }
        }

        [Fact]
        public void SaveAndLoadCarryTheDDDataSet()
        {
            var dtm = MainDtm.Configured(new FdtFrame());
            var sdk = dtm.Sdk();
            var status = new AsyncStatus();
            sdk.DDProcessing.ExecuteMenuObject(sdk.GetObjectID(enumSDKAccessType.SDKAT_VALUE, "menu_param_configuration"),
                sdk.GetObjectID(enumSDKAccessType.SDKAT_VALUE, "var_long_tag"), "SAVED-1", status);
            Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_OK, status.WaitDone(Timeout));
            var stream = new ComStream();
            dtm.Save(stream, true);

            var loaded = new DDFDTFrameWorkMain();
            // Save leaves the stream positioned at its end, and Load reads from the current
            // position, so the stream is rewound first.
            stream.Data.Position = 0;
            loaded.Load(stream);
            // After Load, the frame is attached through Environment, as Configured does after
            // InitNew, before offline values are read.
            Assert.True(loaded.Environment("TIC1", new FdtFrame()));
            // SAVED-1 was written offline before Save, so reading it here shows that the DD data
            // set went through Save and Load.
            Assert.Equal("SAVED-1", loaded.OfflineString("var_long_tag"));
        }

        [Fact]
        public void RequestedModulesCompleteWithErrorWhenUnknownOrTheDeviceDriver()
        {
            var sdk = MainDtm.Configured(new FdtFrame()).Sdk();
            var status = new AsyncStatus();
            sdk.RequestModule("LabelModule", status);
            Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_ERROR, status.WaitDone(Timeout));
            // The error text for an unknown module names the requested module.
            Assert.Contains("LabelModule", status.ErrorInformation);
            status = new AsyncStatus();
            sdk.RequestModule("DeviceDriver", status);
            // WaitDone(0) requires the status to be final already when RequestModule returns for
            // the device driver itself.
            Assert.Equal(enumSDKAsyncStatus.SDK_ASYNC_ERROR, status.WaitDone(0));
        }

        [Fact]
        public void CommServerCompletesWithCommunicationErrorWhenTheTransactionFails()
        {
            // not connected: the transaction manager refuses the request
            var status = new AsyncStatus();
            // Command 20 is sent with the default empty RequestData; with no connection, the
            // transaction must end as a communication error.
            MainDtm.Configured(new FdtFrame()).Sdk().CreateCommunicationObject().AsynchronousTransaction(status, new HartProtocol { Command = 20 });
            Assert.Equal(enumSDKAsyncStatus.enumSDKRequestCommunicationError, status.WaitDone(Timeout));

            CommunicationDtm comm;
            DeviceWebServer web;
            var sdk = MainDtm.Online(new HartDevice(), out comm, out web).Sdk();
            using (web)
            {
                // connected, the communication DTM answers with a communication error
                comm.FailNextTransaction("timeout");
                status = new AsyncStatus();
                sdk.CreateCommunicationObject().AsynchronousTransaction(status, new HartProtocol { Command = 20 });
                Assert.Equal(enumSDKAsyncStatus.enumSDKRequestCommunicationError, status.WaitDone(Timeout));

                // and the reply of a good one is copied into the protocol object
                var protocol = new HartProtocol { Command = 7 };
                status = new AsyncStatus();
                sdk.CreateCommunicationObject().AsynchronousTransaction(status, protocol);
                Assert.Equal(enumSDKAsyncStatus.enumSDKRequestCompleted, status.WaitDone(Timeout));
                // The device's reply bytes for command 7 are copied into the caller's protocol
                // object.
                Assert.Equal(new byte[] { 0, 1 }, protocol.ReplyData);
            }
        }

        class ObserverCallback : ISDKObserverCallback
        {
            public readonly ManualResetEventSlim Updated = new ManualResetEventSlim();
            public int Handle;
            public object Value;
            /// <summary>
            /// Handle and Value are written before Set, so a thread returning from Updated.Wait
            /// reads the values of this update.
            /// </summary>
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
            // Any status other than pending or running sets the event. Once set, it stays set, so
            // later status writes do not make WaitDone block again.
            set { _status = value; if (value != enumSDKAsyncStatus.ASYNCSTATUS_PENDING && value != enumSDKAsyncStatus.SDK_ASYNC_STATUS_RUNNING) _done.Set(); }
        }
        /// <summary>
        /// Fails the test if no final status arrives within the timeout; otherwise returns the last
        /// status written.
        /// </summary>
        public enumSDKAsyncStatus WaitDone(int timeout) { Assert.True(_done.Wait(timeout), "no final status"); return _status; }
    }

    /// <summary>A module's HART protocol object.</summary>
    public class HartProtocol : ISDKHProtocol
    {
        public int Command { get; set; }
        /// <summary>
        /// The default empty array lets a request without data pass the byte[] cast in the comm
        /// server.
        /// </summary>
        public object RequestData { get; set; } = new byte[0];
        public object ErrorCode { get; set; }
        public object ReplyData { get; set; }
        public int DeviceStatus { get; set; }
        public int Status { get; set; }
    }

    /// <summary>DDFDTFrameWorkMain as a frame drives it: created, configured, connected.</summary>
    static class MainDtm
    {
        public const string DeviceName = "Liquiline CA80xx";

        /// <summary>
        /// The as cast yields null when the component is missing or does not implement ISDKManager.
        /// </summary>
        public static ISDKManager Sdk(this CWBaseDTM dtm) { return dtm.Components.GetComponent("DDSDKManager") as ISDKManager; }

        /// <summary>New, InitNew with the device type of its information, Config.</summary>
        public static DDFDTFrameWorkMain Configured(FdtFrame frame, DDFDTFrameWorkMain dtm = null)
        {
            // A DTM passed in by the caller is reused, so handlers it already has see every
            // transition.
            dtm = dtm ?? new DDFDTFrameWorkMain();
            // The first InitNew without arguments comes before Environment and the language; the
            // second InitNew with the device type follows them.
            dtm.InitNew();
            Assert.True(dtm.Environment("TIC1", frame));
            Assert.True(dtm.SetLanguage((int)LANGUAGE_ID.LANGUAGE_ID_EN));
            var doc = new XmlDocument();
            doc.LoadXml(dtm.GetInformation());
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("fdt", "x-schema:FDTDataTypesSchema.xml");
            // Selects the DtmDeviceType whose VersionInformation name equals DeviceName; the name
            // is placed inside a quoted XPath literal, so it must not contain an apostrophe.
            var type = (XmlElement)doc.SelectSingleNode("//fdt:DtmDeviceType[fdt:VersionInformation/@name='" + DeviceName + "']", ns);
            Assert.NotNull(type);
            // The chosen type element is wrapped in an FDT root that declares both namespaces.
            Assert.True(dtm.InitNew("<FDT xmlns=\"x-schema:DTMInformationSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" + type.OuterXml + "</FDT>"));
            // Config is given an administrator user at maintenance level.
            Assert.True(dtm.Config("<FDT xmlns=\"x-schema:FDTUserInformationSchema.xml\"><FDTUserInformation userName=\"ann\" userLevel=\"maintenance\" administrator=\"1\"/></FDT>"));
            return dtm;
        }

        /// <summary>Configured, then given a CDI communication DTM with the device (and its web server) behind it: Main connects at once.</summary>
        public static DDFDTFrameWorkMain Online(HartDevice device, out CommunicationDtm comm, out DeviceWebServer web, FdtFrame frame = null)
        {
            var dtm = Configured(frame ?? new FdtFrame());
            web = new DeviceWebServer();
            web.Start();
            // The communication DTM offers only the CDI protocol.
            comm = new CommunicationDtm(device, "127.0.0.1", web.Port) { SupportedProtocols = new[] { CommunicationDtm.CdiProtocolId } };
            Assert.True(dtm.SetCommunication(comm));
            // Polls up to 200 times at 50 ms, 10 seconds in all, for the connection, then asserts
            // it.
            for (int i = 0; i < 200 && dtm.CurrentState != FDT_STATE.STATE_CONNECTED; i++)
                Thread.Sleep(50);
            Assert.Equal(FDT_STATE.STATE_CONNECTED, dtm.CurrentState);
            return dtm;
        }

        /// <summary>The string value of a variable in the DD's offline data set.</summary>
        public static string OfflineString(this DDDeviceDTM dtm, string variable)
        {
            // Resolves the variable's id, then the id of its value attribute.
            int attr = dtm.DeviceDriver.GetTLOAttributeId(dtm.DeviceDriver.GetTLOId(variable), (short)Types.eVarAttributeTypes.eValue);
            Types.tAttributeFlags af;
            Types.tParamFlags pf;
            // Reads the offline value; the cast expects a single-value attribute.
            return ((Types.IAttrValueSingleValueBase)dtm.DeviceDriver.TriggerObserve(attr, Types.eOnOfflineIdx.eOffline, out af, out pf)).GetValueString();
        }
    }
}
