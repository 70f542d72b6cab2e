// Test doubles of the frame side: the FDT frame (container, events, topology), a parent communication DTM that the
// topology hands out, and the COM stream a frame persists a DTM into.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Jigfdt.Fdt100;
using STATSTG = System.Runtime.InteropServices.STATSTG;

namespace DDFDTFrameWork.Tests
{
    /// <summary>
    /// Frame double for every frame interface the DTM calls back on: events land in Events as short
    /// strings that WaitFor and the assertions match, error messages land in Errors, and every
    /// dialog is answered with Answer.
    /// </summary>
    class FdtFrame : IFdtContainer, IDtmEvents, IFdtTopology, IDtmAuditTrailEvents, IFdtDialog
    {
        /// <summary>
        /// The only system tag that GetParentNodes hands out and GetDtmForSystemTag resolves, so
        /// the DTM reaches Parent through these two calls.
        /// </summary>
        public const string ParentTag = "CommDtm";
        /// <summary>The button the frame's user presses in every message box.</summary>
        public string Answer = "buttonOk";
        /// <summary>
        /// Each list is written under its own lock, since the DTM reports from worker threads while
        /// tests read the lists.
        /// </summary>
        public readonly List<string> Errors = new List<string>(), Events = new List<string>();
        /// <summary>
        /// When null, the frame reports no parent nodes, so the DTM runs without a parent.
        /// </summary>
        public IDtm Parent;

        void Log(string e) { lock (Events) Events.Add(e); }
        /// <summary>Waits (bounded) until an event starting with <paramref name="prefix"/> came.</summary>
        public bool WaitFor(string prefix, int ms = 5000)
        {
            // Polls every 20 ms until the deadline. A prefix match lets "UploadFinished" find
            // "UploadFinished up True". The 5000 ms default is half of OnlineRig.Wait's.
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
                lock (Events) if (Events.Exists(e => e.StartsWith(prefix))) return true;
            return false;
        }

        /// <summary>
        /// Gives an empty schema path, and always grants data-set locks and save requests, logging
        /// each save request.
        /// </summary>
        public string GetXmlSchemaPath() => "";
        public bool LockDataSet(string systemTag) => true;
        public bool UnlockDataSet(string systemTag) => true;
        public bool SaveRequest(string systemTag) { Log("SaveRequest"); return true; }

        public void OnApplicationClosed(string invokeId) => Log("ApplicationClosed " + invokeId);
        public void OnFunctionChanged(string systemTag) => Log("FunctionChanged");
        /// <summary>
        /// A bool formats as "True" or "False", which produces the "Online True" event the tests
        /// look for.
        /// </summary>
        public void OnOnlineStateChanged(string systemTag, bool online) => Log("Online " + online);
        public void OnScanResponse(string invokeId, string response) { }
        /// <summary>
        /// Errors go to their own list rather than to Events, so assertions can require that list
        /// to be empty.
        /// </summary>
        public void OnErrorMessage(string systemTag, string errorMessage) { lock (Errors) Errors.Add(errorMessage); }
        public void OnProgress(string systemTag, string title, short percent, bool show) { }
        public void OnPrint(string systemTag, string functionCall) { }
        public void OnInvokedFunctionFinished(string invokeId, bool success) { }
        /// <summary>
        /// The invoke id and the result are part of the event, for example "DownloadFinished down2
        /// False".
        /// </summary>
        public void OnUploadFinished(string invokeId, bool success) => Log("UploadFinished " + invokeId + " " + success);
        public void OnDownloadFinished(string invokeId, bool success) => Log("DownloadFinished " + invokeId + " " + success);
        public void OnParameterChanged(string systemTag, string parameters) => Log("ParameterChanged");
        public void OnPreparedToRelease(string systemTag) => Log("PreparedToRelease");
        public void OnPreparedToReleaseCommunication(string systemTag) => Log("PreparedToReleaseCommunication");
        public void OnAuditTrailEvent(string systemTag, string xmlDocument) => Log("AuditTrailEvent " + xmlDocument);
        public bool OnStartTransaction(string systemTag) { Log("AuditTrail Start"); return true; }
        public bool OnEndTransaction(string systemTag) { Log("AuditTrail End"); return true; }

        /// <summary>
        /// Every dialog is answered with status ok and Answer as the pressed button, so setting
        /// Answer to "buttonCancel" declines the next question.
        /// </summary>
        public string UserDialog(string systemTag, string xmlDocument)
            => "<FDT xmlns=\"x-schema:FDTUserMessageSchema.xml\"><FDTUserMessage resultStatus=\"ok\" resultMessage=\"" + Answer + "\"/></FDT>";

        /// <summary>
        /// Child management is refused, and no child list or DTM info list is given; only the
        /// parent side of the topology is served.
        /// </summary>
        public string CreateChild(string deviceInfo, string channelPath) => null;
        public bool DeleteChild(string systemTag, string channelPath) => false;
        public bool MoveChild(string systemTag, string channelPath) => false;
        /// <summary>
        /// Names ParentTag as the primary parent, or returns null when no Parent is set.
        /// </summary>
        public string GetParentNodes(string systemTag) => Parent == null ? null
            : "<FDT xmlns=\"x-schema:DTMTopologySchema.xml\"><DtmParentList><DtmPrimaryParentSystemTag systemTag=\"" + ParentTag + "\"/></DtmParentList></FDT>";
        public string GetChildNodes(string systemTag, string channelPath) => null;
        public IDtm GetDtmForSystemTag(string systemTag) => systemTag == ParentTag ? Parent : null;
        public bool ReleaseDtmForSystemTag(string systemTag) => true;
        public string GetDtmInfoList() => null;
    }

    /// <summary>The parent communication DTM as the topology shows it: its parameters name the bus categories it supports.</summary>
    class ParentDtm : IDtm, IDtmParameter
    {
        readonly string[] _protocols;
        /// <summary>
        /// Each protocol id becomes one bus category of the parent's device type.
        /// </summary>
        public ParentDtm(params string[] protocols) { _protocols = protocols; }

        /// <summary>
        /// parameterPath is ignored. With no protocols the BusCategories element is empty; ("a",
        /// "b") gives two supported categories, in that order.
        /// </summary>
        public string GetParameters(string parameterPath)
        {
            string cats = "";
            foreach (string p in _protocols)
                cats += "<fdt:BusCategory busCategory=\"" + p + "\"><fdt:CommunicationTypeEntry communicationType=\"supported\"/></fdt:BusCategory>";
            return "<FDT xmlns=\"x-schema:DTMParameterSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"><fdt:DtmDeviceType>"
                + "<fdt:BusCategories>" + cats + "</fdt:BusCategories></fdt:DtmDeviceType></FDT>";
        }
        /// <summary>
        /// The remaining IDtm members accept or refuse without any effect; of the parent, only its
        /// parameters are used here.
        /// </summary>
        public bool SetParameters(string parameterPath, string xmlDocument) => false;
        public bool Environment(string systemTag, IFdtContainer container) => true;
        public bool InitNew(string deviceType) => true;
        public bool Config(string userInformation) => true;
        public bool SetLanguage(int languageId) => true;
        public string GetFunctions(string operationState) => null;
        public bool InvokeFunctionRequest(string invokeId, string functionCall) => false;
        public bool PrivateDialogEnabled(bool enabled) => true;
        public bool SetCommunication(IFdtCommunication communication) => false;
        public bool ReleaseCommunication() => false;
        public bool PrepareToRelease() => true;
        public bool PrepareToReleaseCommunication() => true;
        public bool PrepareToDelete() => true;
    }

    /// <summary>The COM stream a frame saves a DTM into and loads it from.</summary>
    class ComStream : UCOMIStream
    {
        /// <summary>
        /// Public so that a test can rewind it between Save and Load.
        /// </summary>
        public readonly MemoryStream Data = new MemoryStream();

        /// <summary>
        /// Reads and writes go at Data's current position, using offset 0 of the buffer.
        /// </summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead) => Data.Read(pv, 0, cb);
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) => Data.Write(pv, 0, cb);
        /// <summary>
        /// The COM seek origins 0, 1 and 2 (set, current, end) map directly onto SeekOrigin Begin,
        /// Current and End.
        /// </summary>
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) => Data.Seek(dlibMove, (SeekOrigin)dwOrigin);
        public void SetSize(long libNewSize) => Data.SetLength(libNewSize);
        public void CopyTo(UCOMIStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();
        public void Commit(int grfCommitFlags) { }
        public void Revert() { }
        public void LockRegion(long libOffset, long cb, int dwLockType) { }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
        /// <summary>
        /// Only the size is filled in; every other STATSTG field keeps its default.
        /// </summary>
        public void Stat(out STATSTG pstatstg, int grfStatFlag) => pstatstg = new STATSTG { cbSize = Data.Length };
        /// <summary>
        /// Copying and cloning are not supported and throw.
        /// </summary>
        public void Clone(out UCOMIStream ppstm) => throw new NotSupportedException();
    }
}

namespace DDFDTFrameWork.Tests
{
    /// <summary>
    /// The parent's communication as a frame hands it over, recording the connect request; it can refuse the connect,
    /// or hold the connect response until <see cref="Release"/>.
    /// </summary>
    class HeldComm : IFdtCommunication, IFdtCommunicationEvents
    {
        readonly Stubs.CommunicationDtm _comm;
        /// <summary>
        /// Starts open, so responses pass straight through until Hold is called.
        /// </summary>
        readonly ManualResetEventSlim _gate = new ManualResetEventSlim(true);
        /// <summary>
        /// The DTM's callback from the last ConnectRequest; the forwarding On* methods use it, so
        /// they need a connect request first.
        /// </summary>
        IFdtCommunicationEvents _dtm;
        public string ProtocolId, ConnectFrame;
        public bool Refuse;

        public HeldComm(Stubs.CommunicationDtm comm) { _comm = comm; }
        public void Hold() => _gate.Reset();
        public void Release() => _gate.Set();

        /// <summary>
        /// Records the protocol and frame before Refuse is checked, so even a refused request can
        /// be inspected; the stub gets this object as its callback, so its responses come back
        /// through the gate.
        /// </summary>
        public bool ConnectRequest(IFdtCommunicationEvents callBack, string invokeId, string protocolId, string fieldbusFrame)
        {
            ProtocolId = protocolId;
            ConnectFrame = fieldbusFrame;
            _dtm = callBack;
            // With Refuse set, the stub is never asked and false is returned.
            return !Refuse && _comm.ConnectRequest(this, invokeId, protocolId, fieldbusFrame);
        }
        /// <summary>
        /// Blocks the stub's calling thread until Release, for at most 10 s, then hands the
        /// response to the DTM whether or not the gate has opened.
        /// </summary>
        public void OnConnectResponse(string invokeId, string response) { _gate.Wait(10000); _dtm.OnConnectResponse(invokeId, response); }
        public void OnTransactionResponse(string invokeId, string response) => _dtm.OnTransactionResponse(invokeId, response);
        public void OnDisconnectResponse(string invokeId, string response) => _dtm.OnDisconnectResponse(invokeId, response);
        public void OnAbort(string communicationReference) => _dtm.OnAbort(communicationReference);

        /// <summary>
        /// The other requests go straight to the stub and are not recorded.
        /// </summary>
        public bool DisconnectRequest(string invokeId, string fieldbusFrame) => _comm.DisconnectRequest(invokeId, fieldbusFrame);
        public void Abort(string fieldbusFrame) => _comm.Abort(fieldbusFrame);
        public string GetSupportedProtocols() => _comm.GetSupportedProtocols();
        public bool TransactionRequest(string invokeId, string fieldbusFrame) => _comm.TransactionRequest(invokeId, fieldbusFrame);
        public bool SequenceBegin(string fieldbusFrame) => _comm.SequenceBegin(fieldbusFrame);
        public bool SequenceStart(string fieldbusFrame) => _comm.SequenceStart(fieldbusFrame);
        public bool SequenceEnd(string fieldbusFrame) => _comm.SequenceEnd(fieldbusFrame);
    }
}
