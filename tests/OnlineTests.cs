using System;
using System.Linq;
using System.Text;
using System.Threading;
using DDFDTFrameWork;
using Stubs;
using Xunit;

namespace DDFDTFrameWork.Tests
{
    /// <summary>DDFDTFrameWorkMain as a frame drives it: configured, given the communication DTM stand-in (CDI) and online
    /// with the HART device and its web server stand-ins on 127.0.0.1.</summary>
    sealed class OnlineRig : IDisposable
    {
        public readonly DeviceWebServer Web = new DeviceWebServer { Tag = "CA80 TAG" };
        public readonly FdtFrame Frame = new FdtFrame();
        public readonly DDFDTFrameWorkMain Dtm = new DDFDTFrameWorkMain();

        public OnlineRig(string configuration = DeviceWebServer.DefaultConfiguration)
        {
            // A null configuration makes the server answer configuration.xml with 404.
            Web.Configuration = configuration;
            Web.Start();
            MainDtm.Configured(Frame, Dtm);
            Assert.True(Dtm.SetCommunication(new CommunicationDtm(new HartDevice(), "127.0.0.1", Web.Port) { SupportedProtocols = new[] { CommunicationDtm.CdiProtocolId } }));
            // the online initialization ends with the device's functions in the function list, or with an error
            Assert.True(Wait(() => Frame.Errors.Count > 0 || Functions.Contains("functionId=\"256\"")), "online initialization");
        }

        /// <summary>
        /// The functions are queried for the engineering phase; functionId 256 is the Diagnosis
        /// function, whose id 0x100 comes from the device configuration.
        /// </summary>
        public string Functions => Dtm.GetFunctions("<FDT xmlns=\"x-schema:FDTOperationPhaseSchema.xml\" operationPhase=\"engineering\"/>");

        public static string FunctionCall(int id) => "<FDT xmlns=\"x-schema:DTMFunctionCallSchema.xml\" xmlns:func=\"x-schema:FDTFunctionCallSchema.xml\">"
            + "<FDTFunctionCall func:functionId=\"" + id + "\"/></FDT>";

        public static bool Wait(Func<bool> condition, int ms = 10000)
        {
            // The condition is polled every 20 ms until it holds or the deadline passes (10 s by
            // default); a timeout returns false, so the caller's assert message names the step
            // that stalled.
            for (var end = DateTime.Now.AddMilliseconds(ms); !condition(); Thread.Sleep(20))
                if (DateTime.Now > end) return false;
            return true;
        }

        public void Dispose()
        {
            Dtm.PrepareToReleaseCommunication();
            // The server is disposed only after the frame has received
            // PreparedToReleaseCommunication.
            Frame.WaitFor("PreparedToReleaseCommunication");
            Web.Dispose();
        }
    }

    public class OnlineTests
    {
        [Fact]
        public void GoingOnlineTakesTheFunctionsFromTheDeviceConfiguration()
        {
            using (var rig = new OnlineRig())
            {
                Assert.Contains("Online True", rig.Frame.Events);
                Assert.Contains("GET configuration.xml", rig.Web.Requests);
                Assert.Contains("label=\"Diagnosis\"", rig.Functions);
                Assert.Empty(rig.Frame.Errors);
            }
        }

        [Fact]
        public void GoingOnlineAgainReadsTheDeviceConfigurationEachTime()
        {
            using (var rig = new OnlineRig())
            {
                // This counts exact matches of an event text while holding the list's lock.
                Func<string, int> count = e => { lock (rig.Frame.Events) return rig.Frame.Events.Count(x => x == e); };
                // i numbers the online session, since the rig's constructor already made session
                // 1; for i = 2 the test expects 1 prepare event, then 2 configuration GETs and 2
                // "Online True" events.
                for (int i = 2; i <= 3; i++)
                {
                    Assert.True(rig.Dtm.PrepareToReleaseCommunication());
                    Assert.True(OnlineRig.Wait(() => count("PreparedToReleaseCommunication") == i - 1), "offline");
                    Assert.True(rig.Dtm.ReleaseCommunication());
                    Assert.True(rig.Dtm.SetCommunication(new CommunicationDtm(new HartDevice(), "127.0.0.1", rig.Web.Port) { SupportedProtocols = new[] { CommunicationDtm.CdiProtocolId } }));
                    Assert.True(OnlineRig.Wait(() => rig.Web.Requests.Count(r => r == "GET configuration.xml") == i && count("Online True") == i), "online " + i);
                }
                Assert.Empty(rig.Frame.Errors);
            }
        }

        [Fact]
        public void DeviceWithoutConfigurationIsReportedAndKeepsTheDtmsOwnFunctions()
        {
            using (var rig = new OnlineRig(null))
            {
                Assert.Contains("Failed to connect to web server!", rig.Frame.Errors);
                // Every one of the 15 GETs received a 404 from the server before the error was
                // reported.
                Assert.Equal(15, rig.Web.Requests.Count(r => r == "GET configuration.xml"));
                Assert.DoesNotContain("Diagnosis", rig.Functions);
                // Only the DTM's own function is left, id 2, and none from the device.
                Assert.Contains("functionId=\"2\"", rig.Functions);
            }
        }

        [Fact]
        public void DownloadSendsTheUploadedDataBack()
        {
            using (var rig = new OnlineRig())
            {
                // These bytes differ from the server's default data, so the download can be traced
                // back to this upload.
                byte[] data = Encoding.ASCII.GetBytes("CA80 parameter set 2");
                rig.Web.Data = data;
                Assert.True(rig.Dtm.UploadRequest("up", "") && rig.Frame.WaitFor("UploadFinished"));
                Assert.Contains("UploadFinished up True", rig.Frame.Events);
                Assert.Contains("GET upload.dat", rig.Web.Requests);
                // The server's data is cleared; after the download it must equal the uploaded
                // bytes again, which shows the DTM sent back what it had uploaded.
                rig.Web.Data = new byte[0];
                Assert.True(rig.Dtm.DownloadRequest("down", ""));
                Assert.True(rig.Frame.WaitFor("DownloadFinished"));
                Assert.Contains("DownloadFinished down True", rig.Frame.Events);
                Assert.Equal(1, rig.Web.DownloadCount);
                Assert.Equal(data, rig.Web.Data);
                // With the frame's answer set to buttonCancel, the second download ends False and
                // the server's download count stays at 1.
                rig.Frame.Answer = "buttonCancel";
                Assert.True(rig.Dtm.DownloadRequest("down2", "") && rig.Frame.WaitFor("DownloadFinished down2"));
                Assert.Contains("DownloadFinished down2 False", rig.Frame.Events);
                Assert.Equal(1, rig.Web.DownloadCount);
                // the connection breaks during an upload: it fails
                rig.Web.UploadBreaksAfter = 4;
                Assert.True(rig.Dtm.UploadRequest("up3", "") && rig.Frame.WaitFor("UploadFinished up3"));
                Assert.Contains("UploadFinished up3 False", rig.Frame.Events);
            }
        }

        [Fact]
        public void UpAndDownloadFailWhenTheFirmwareHasNoDataExchange()
        {
            // The configuration is cut off at the DataExchange element and the root is closed
            // again, so the functions remain but the upload and download URIs are gone.
            string configuration = DeviceWebServer.DefaultConfiguration.Remove(DeviceWebServer.DefaultConfiguration.IndexOf("<DataExchange"))
                + "</Configuration>";
            using (var rig = new OnlineRig(configuration))
            {
                Assert.True(rig.Dtm.UploadRequest("up8", "") && rig.Frame.WaitFor("UploadFinished"));
                Assert.True(rig.Dtm.DownloadRequest("down8", "") && rig.Frame.WaitFor("DownloadFinished"));
                Assert.Contains("UploadFinished up8 False", rig.Frame.Events);
                Assert.Contains("DownloadFinished down8 False", rig.Frame.Events);
            }
        }
    }
}
