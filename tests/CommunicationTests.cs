/*
 * Runs CommRig end to end. Tests go online, send HART commands through the transaction manager and
 * check how replies, repeated failures, aborts and disconnects move the DTM between ONLINE and
 * COMMUNICATIONSET. The frame's recorded events and errors show what was reported to the frame.
 * The upload tests start an upload on the DTM and watch for or against the UploadFinished event.
 * Each test disposes its rig, which disconnects a DTM still online.
 */
using System.Text;
using CyleNor;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;
using ZenbeFen.Communication.Hart;
using Xunit;

namespace DDFDTFrameWork.Tests
{
    public class CommunicationTests
    {
        [Fact]
        public void GoesOnlineReadsTheTagAndGoesOffline()
        {
            using (var rig = new CommRig())
            {
                rig.GoOnline();
                // Once online, the device communication has taken over the parent's communication
                // reference.
                Assert.Equal(rig.Parent.CommunicationReference, rig.Comm.CommunicationReference);
                Assert.Contains("Online True", rig.Frame.Events);

                var response = (HARTTransactionInfo)rig.Transaction(20);
                Assert.Equal(COMMUNICATION_ERROR.NONE, response.CommError);
                Assert.Equal(0, response.CommandResponse);
                // The tag comes back NUL-padded, so trailing zero bytes are trimmed before
                // comparing.
                Assert.Equal("CA80 TAG", Encoding.ASCII.GetString(response.DataResponse).TrimEnd('\0'));

                Assert.True(rig.Comm.DisconnectRequest());
                // SetState sets the state before it raises Online False
                Assert.True(rig.Frame.WaitFor("Online False"), "offline");
                Assert.Equal(FDT_STATE.COMMUNICATIONSET, rig.State);
                // Going offline clears the reference to an empty string, not null.
                Assert.Equal("", rig.Comm.CommunicationReference);

                // the parent disconnects by itself, without an invoke id
                rig.GoOnline();
                // A null invoke id, with a plain DisconnectResponse, must still take the DTM
                // offline.
                rig.Comm.OnDisconnectResponse(null, "<FDT xmlns=\"x-schema:FDTCDIWebProxyCommunicationSchema.xml\"><DisconnectResponse/></FDT>");
                CommRig.WaitFor(() => rig.State == FDT_STATE.COMMUNICATIONSET, "offline");
            }
        }

        [Fact]
        public void GoodHartAnswersDoNotCountAsCommunicationErrors()
        {
            using (var rig = new CommRig())
            {
                rig.GoOnline();
                // Three good command 7 answers in a row leave no error, no state change and
                // nothing in Frame.Errors.
                for (int i = 0; i < 3; i++)
                    Assert.Equal(COMMUNICATION_ERROR.NONE, rig.Transaction(7).CommError);
                Assert.Equal(FDT_STATE.ONLINE, rig.State);
                Assert.Empty(rig.Frame.Errors);
            }
        }

        [Fact]
        public void SecondCommunicationErrorInARowIsReportedAndTakesTheDtmOffline()
        {
            using (var rig = new CommRig())
            {
                rig.GoOnline();
                // The "timeout" failure reaches the caller as COMMUNICATION_ERROR.TIMEOUT, but one
                // failure alone keeps the DTM online.
                rig.Parent.FailNextTransaction("timeout");
                Assert.Equal(COMMUNICATION_ERROR.TIMEOUT, rig.Transaction(0).CommError);
                Assert.Equal(FDT_STATE.ONLINE, rig.State);

                rig.Parent.FailNextTransaction("timeout");
                Assert.Equal(COMMUNICATION_ERROR.TIMEOUT, rig.Transaction(0).CommError);
                // A second failure right after the first takes the DTM offline and reports an
                // error starting with "Communication error" to the frame.
                CommRig.WaitFor(() => rig.State == FDT_STATE.COMMUNICATIONSET, "offline");
                Assert.Contains(rig.Frame.Errors, e => e.StartsWith("Communication error"));
            }
        }

        [Fact]
        public void AbortOfTheParentTakesTheDtmOffline()
        {
            using (var rig = new CommRig())
            {
                rig.GoOnline();
                rig.Parent.SendAbort();
                // OnAbort sets the state, raises Online False, then drops the reference
                CommRig.WaitFor(() => rig.Comm.CommunicationReference == "", "reference dropped");
                Assert.Equal(FDT_STATE.COMMUNICATIONSET, rig.State);
                Assert.Contains("Online False", rig.Frame.Events);
            }
        }

        [Fact]
        public void FailedTransactionWithRetriesLeftIsSentAgain()
        {
            using (var rig = new CommRig())
            {
                rig.GoOnline();
                rig.Parent.FailNextTransaction("busy");
                // The context allows a retry, so the "busy" failure is resent and the caller only
                // sees NONE. The device's count of 1 shows that the failed attempt was not
                // counted.
                var response = rig.Transaction(20, null, new BaseStatusContextInfo("", "", 1));
                Assert.Equal(COMMUNICATION_ERROR.NONE, response.CommError);
                Assert.Equal(1, rig.Device.TransactionCount);
            }
        }

        [Fact]
        public void UploadRunsItsTransactionsAndReportsFinished()
        {
            using (var rig = new CommRig())
            {
                rig.GoOnline();
                Assert.True(rig.Dtm.UploadRequest("up1", ""));
                Assert.True(rig.Frame.WaitFor("UploadFinished up1 True"), "upload finished");
                // Two transactions: commands 20 and 7 from TestComm's upload queue.
                Assert.Equal(2, rig.Device.TransactionCount);
            }
        }

        [Fact]
        public void CancelledUploadIsNotReportedFinished()
        {
            using (var rig = new CommRig())
            {
                rig.GoOnline();
                // Cancels up2 on its first response, while the upload is still running.
                rig.Comm.UploadResponse = r => rig.Comm.CancelAction("up2");
                Assert.True(rig.Dtm.UploadRequest("up2", ""));
                // the next block runs after the cancelled one is done; the offline state comes through the job queue last
                rig.Transaction(0);
                rig.Comm.DisconnectRequest();
                CommRig.WaitFor(() => rig.State == FDT_STATE.COMMUNICATIONSET, "offline");
                // Cancelling the upload must stop the UploadFinished event for up2 from being
                // raised at any point up to going offline.
                Assert.DoesNotContain(rig.Frame.Events, e => e.StartsWith("UploadFinished up2"));
            }
        }
    }
}
