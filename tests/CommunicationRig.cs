/*
 * Builds a device DTM test fixture. CommRig creates a TestDtm over a TestComm and takes it through
 * environment, device type, user config and communication setup against a CommunicationDtm for a
 * HartDevice. GoOnline and Transaction then drive the connection and single HART commands; each
 * Transaction call collects its response through a new Callback's BlockingCollection. A failing
 * rig step throws InvalidOperationException naming that step, not an xUnit assertion failure.
 * TestComm queues the upload commands and forwards every transaction response to an optional hook.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using CyleNor;
using DDFDTFrameWork;
using Jigfdt.Fdt100;
using Stubs;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;
using ZenbeFen.Communication.Hart;

namespace DDFDTFrameWork.Tests
{
    /// <summary>
    /// A device DTM on the framework's own classes (CWDeviceDTM, CWCustomBusinessObject, CWBaseDeviceComm with the CDI
    /// converter, as DDFDTFrameWorkComm sets it up), configured by a frame and given the communication DTM stand-in.
    /// </summary>
    internal sealed class CommRig : IDisposable
    {
        /// <summary>
        /// The long tag is what command 20 returns in the tests.
        /// </summary>
        public readonly HartDevice Device = new HartDevice { LongTag = "CA80 TAG" };
        public readonly CommunicationDtm Parent;
        public readonly FdtFrame Frame = new FdtFrame();
        public readonly TestComm Comm = new TestComm();
        public readonly TestDtm Dtm;

        public CommRig()
        {
            Parent = new CommunicationDtm(Device, "127.0.0.1", 8080);
            Dtm = new TestDtm(Comm);
            // The rig keeps this order: parameterless InitNew, Environment, InitNew with the
            // device type document, Config with a maintenance user, then SetCommunication to the
            // parent.
            Dtm.InitNew();
            Assert(Dtm.Environment("CA80xx", Frame), "Environment");
            Assert(Dtm.InitNew("<FDT xmlns=\"x-schema:DTMDeviceTypeSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"><fdt:DtmDeviceType manufacturerId=\"17\" deviceTypeId=\"159\"><fdt:VersionInformation name=\"CA80xx\" vendor=\"Landezo+Dradalio\" version=\"1.0\" date=\"2019-03-14\"/></fdt:DtmDeviceType></FDT>"), "InitNew");
            Assert(Dtm.Config("<FDT xmlns=\"x-schema:FDTUserInformationSchema.xml\"><FDTUserInformation userLevel=\"maintenance\" userName=\"test\" projectName=\"p\"/></FDT>"), "Config");
            Assert(Dtm.SetCommunication(Parent), "SetCommunication");
        }

        public FDT_STATE State { get { return Dtm.CurrentState; } }

        public void GoOnline()
        {
            Assert(Comm.ConnectRequest(), "ConnectRequest");
            // ConnectRequest only starts the connection, so the state is polled until it reaches
            // ONLINE.
            WaitFor(() => State == FDT_STATE.ONLINE, "online");
        }

        public BaseTransactionInfo Transaction(long command, byte[] data = null, BaseContextInfo context = null)
        {
            // A new callback per call keeps responses from different transactions apart; the
            // invoke id is a fresh GUID on the connected communication reference.
            var callback = new Callback();
            var info = new HARTTransactionInfo(Guid.NewGuid().ToString(), Comm.CommunicationReference, command, data, context);
            Assert(Comm.TransactionManager.TransactionRequest(info, callback), "TransactionRequest");
            BaseTransactionInfo response;
            // Waits up to 5000 ms for the answer, which arrives on another thread; a timeout
            // throws with the command number in the message.
            Assert(callback.Responses.TryTake(out response, 5000), "response to command " + command);
            return response;
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            // Polls at most 500 times, 10 ms apart, about 5 s in all. The condition is checked
            // once more after the loop, so it counts even if it turned true during the last sleep.
            for (int i = 0; i < 500 && !condition(); i++)
                Thread.Sleep(10);
            Assert(condition(), "waited for " + what);
        }

        /// <summary>
        /// This private Assert throws InvalidOperationException; the file does not import xUnit's
        /// Assert.
        /// </summary>
        private static void Assert(bool condition, string what)
        {
            if (!condition)
                throw new InvalidOperationException(what + " failed");
        }

        public void Dispose()
        {
            // Only an online DTM is disconnected, so tests that already went offline are not
            // disconnected a second time.
            if (State == FDT_STATE.ONLINE)
                Comm.DisconnectRequest();
        }
    }

    internal sealed class Callback : ITransactionCallback
    {
        /// <summary>
        /// Blocks the test thread in TryTake until a response is added from the communication side.
        /// </summary>
        public readonly BlockingCollection<BaseTransactionInfo> Responses = new BlockingCollection<BaseTransactionInfo>();
        public void OnTransactionResponse(BaseTransactionInfo TInfo) { Responses.Add(TInfo); }
        /// <summary>
        /// Block state changes are not needed by these tests, so they are ignored.
        /// </summary>
        public void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState) { }
    }

    internal sealed class TestDtm : CWDeviceDTM
    {
        public TestDtm(TestComm comm)
        {
            // Hands the device communication and the business object to the base DTM at
            // construction.
            InitializeComponents(comm, new TestBusinessObject());
        }

        protected override void HandleIDtmInformation_GetInformation(ref InformationInfo DtmInfo) { }
        /// <summary>
        /// Accepts parameter calculation without changing anything.
        /// </summary>
        protected override bool CalculateParameters(ref ParameterInfo ParameterInfo) { return true; }
    }

    internal sealed class TestBusinessObject : CWCustomBusinessObject
    {
        /// <summary>
        /// Gives the business object two fresh, empty data sets.
        /// </summary>
        public TestBusinessObject() { SetDataSet(new CyleNor.CWBaseDataSet(), new CyleNor.CWBaseDataSet()); }
        public override void BrowseModule(string strModule, DATASET dataSet, IBrowseModuleEvents pEvents) { }
        public override void BrowseModuleMenu(string strModule, string strMenuId, DATASET dataSet, IBrowseModuleEvents pEvents, int iLevel) { }
    }

    /// <summary>Device communication with the CDI converter; an upload reads the long tag (20) and the loop current mode (7).</summary>
    internal sealed class TestComm : CWBaseDeviceComm
    {
        /// <summary>
        /// Optional hook that OnTransactionResponse calls for each response; the cancel test uses
        /// it to cancel an upload in progress.
        /// </summary>
        public Action<BaseTransactionInfo> UploadResponse;

        protected override void OnInitialized()
        {
            // The CDI converter is set before the base initialization runs.
            SetXMLConverter = new CWCDICommXmlConverter();
            base.OnInitialized();
        }

        /// <summary>
        /// No validation transactions are queued, and validation is reported as successful.
        /// </summary>
        public override bool GetValidationTransactions(ref TransactionQueue TValidation, ref ITransactionCallback TCallback) { return true; }

        public override void GetUploadTransactions(string strInvokeId, ref TransactionQueue TUpload, ref ITransactionCallback TCallback)
        {
            // Commands 20 and 7 go into the queue in that order, each with its own GUID, so one
            // upload makes the device count two transactions.
            TUpload.Enqueue(new HARTTransactionInfo(Guid.NewGuid().ToString(), CommunicationReference, 20));
            TUpload.Enqueue(new HARTTransactionInfo(Guid.NewGuid().ToString(), CommunicationReference, 7));
        }

        /// <summary>
        /// No download transactions are queued.
        /// </summary>
        public override void GetDownloadTransactions(string strInvokeId, ref TransactionQueue TDownload, ref ITransactionCallback TCallback) { }

        public override void OnTransactionResponse(BaseTransactionInfo TInfo)
        {
            if (UploadResponse != null)
                UploadResponse(TInfo);
        }
    }
}
