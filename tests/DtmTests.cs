using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Stubs;
using Xunit;
using ZenbeFen.BaseDefinitions;

namespace DDFDTFrameWork.Tests
{
    /// <summary>DDFDTFrameWorkMain as an FDT frame drives it, and the rules of its own code that its jobs rest on.</summary>
    public class DtmTests
    {
        /// <summary>
        /// Operation phase document for GetFunctions; every function list in these tests is asked
        /// for the engineering phase.
        /// </summary>
        const string Engineering = "<FDT xmlns=\"x-schema:FDTOperationPhaseSchema.xml\" operationPhase=\"engineering\"/>";

        /// <summary>
        /// Builds the function-call document naming functionId, the form that GetDocumentation,
        /// GetActiveXProgId and the GUI connector take here.
        /// </summary>
        static string Call(int functionId) => OnlineRig.FunctionCall(functionId);

        /// <summary>
        /// Returns the value of the first node the XPath finds, or null when nothing matches, so a
        /// missing attribute fails an Assert.Equal instead of throwing.
        /// </summary>
        static string Attr(XmlSeeker doc, string xpath) => doc.SelectSingleNode(xpath)?.Value;

        /// <summary>
        /// The XPath must find an existing attribute: no match gives a NullReferenceException, and
        /// any other kind of node gives an InvalidCastException.
        /// </summary>
        static void Set(XmlSeeker doc, string xpath, string value) => ((XmlAttribute)doc.SelectSingleNode(xpath)).Value = value;

        const string TcpIp = "//x:BusInformation/x:UserDefinedBus/TCPIPAddress/";

        [Fact]
        public void FrameCreatesConfiguresParameterizesSavesAndLoadsTheDtm()
        {
            // The parent offers both CDI and CDI TCP/IP, so the parameter document gains the
            // TCP/IP address that is round-tripped below.
            var parent = new ParentDtm(CommunicationDtm.CdiProtocolId, CommunicationDtm.CdiTcpIpProtocolId);
            var frame = new FdtFrame { Parent = parent };
            var dtm = MainDtm.Configured(frame);

            var functions = new XmlSeeker(dtm.GetFunctions(Engineering));
            // Standard function 2 maps to the online-parameterize application, function 20002 is
            // listed as hidden, and its icon path must name a file that exists on disk.
            Assert.Equal("fdtOnlineParameterize", Attr(functions, "//x:StandardFunction[@functionId='2']/appId:ApplicationId/@applicationId"));
            Assert.Equal("1", Attr(functions, "//x:Function[@functionId='20002']/x:Status/@hidden"));
            Assert.True(System.IO.File.Exists(Attr(functions, "//x:Function[@functionId='20002']/x:Icon/@path")));

            // the frame changes tag, slave address and the TCP/IP address the parent's protocol offers, and sends the document back
            var parameters = new XmlSeeker(dtm.GetParameters("FDT"));
            Set(parameters, "//x:DtmDevice/@fdt:tag", "TIC-101");
            Set(parameters, "//x:BusInformation/SlaveAddress/@slaveAddress", "5");
            Set(parameters, TcpIp + "@ipAddress", "127.0.0.1");
            Set(parameters, TcpIp + "@port", "8080");
            Assert.True(dtm.SetParameters("FDT", parameters.OuterXml));
            // the TCP/IP address is written to the DD after the document's variables, without waiting
            Assert.True(OnlineRig.Wait(() => dtm.OfflineString("var_ip_port") == "8080"));
            // Each edited attribute lands in its own DD variable, read offline: tag, bus address,
            // then IP address and port.
            Assert.Equal(new[] { "TIC-101", "5", "127.0.0.1", "8080" },
                new[] { "__DDC__TAG", "__DDC__BUS_ADDRESS", "var_ip_address", "var_ip_port" }.Select(v => dtm.OfflineString(v)));

            var stream = new ComStream();
            dtm.Save(stream, true);
            var loaded = new DDFDTFrameWorkMain();
            // Save left the position at the end of the stream, so it is rewound here; otherwise
            // Load would find nothing to read.
            stream.Data.Position = 0;
            loaded.Load(stream);
            // The loaded DTM gets the same parent through a fresh frame, so its reloaded document
            // again has a TCP/IP part to compare.
            Assert.True(loaded.Environment("TIC1", new FdtFrame { Parent = parent }));
            // Config is given user information for a maintenance user before the parameters are
            // asked for.
            Assert.True(loaded.Config("<FDT xmlns=\"x-schema:FDTUserInformationSchema.xml\"><FDTUserInformation userName=\"ann\" userLevel=\"maintenance\"/></FDT>"));
            var reloaded = new XmlSeeker(loaded.GetParameters("FDT"));
            Assert.Equal(new[] { "TIC-101", "5", "127.0.0.1", "8080" }, new[] { "//x:DtmDevice/@fdt:tag", "//x:BusInformation/SlaveAddress/@slaveAddress",
                TcpIp + "@ipAddress", TcpIp + "@port" }.Select(p => Attr(reloaded, p)));
            // OnErrorMessage was never called during the whole round trip.
            Assert.Empty(frame.Errors);
        }

        [Fact]
        public void ParameterDocumentCarriesTheTcpIpAddressOnlyUnderAParentThatOffersTcpIp()
        {
            var dtm = MainDtm.Configured(new FdtFrame { Parent = new ParentDtm(CommunicationDtm.CdiProtocolId) });
            var parameters = new XmlSeeker(dtm.GetParameters("FDT"));
            // With a parent offering only CDI, the slave address keeps its default of "0" and no
            // UserDefinedBus element is written at all.
            Assert.Equal("0", Attr(parameters, "//x:BusInformation/SlaveAddress/@slaveAddress"));
            Assert.Null(parameters.SelectSingleNode("//x:BusInformation/x:UserDefinedBus"));
        }

        [Fact]
        public void ParentOfferingTcpIpGetsTheConnectRequestWithTheDevicesAddress()
        {
            var frame = new FdtFrame { Parent = new ParentDtm(CommunicationDtm.CdiProtocolId, CommunicationDtm.CdiTcpIpProtocolId) };
            var dtm = MainDtm.Configured(frame);
            var parameters = new XmlSeeker(dtm.GetParameters("FDT"));
            Set(parameters, TcpIp + "@ipAddress", "127.0.0.1");
            Set(parameters, TcpIp + "@port", "8080");
            Assert.True(dtm.SetParameters("FDT", parameters.OuterXml));
            Assert.True(OnlineRig.Wait(() => dtm.OfflineString("var_ip_port") == "8080"));
            // Refuse makes the connect fail only after HeldComm has recorded the protocol and the
            // frame, which is all this test needs.
            var comm = new HeldComm(new CommunicationDtm(new HartDevice(), "127.0.0.1", 8080)) { Refuse = true };
            Assert.True(dtm.SetCommunication(comm));
            // The connect request is sent from another thread, so the test polls until the request
            // frame has arrived.
            Assert.True(OnlineRig.Wait(() => comm.ConnectFrame != null));
            // Because the parent offers TCP/IP, the DTM connects with the TCP/IP protocol id
            // rather than with plain CDI.
            Assert.Equal(CommunicationDtm.CdiTcpIpProtocolId, comm.ProtocolId);
            var request = new XmlSeeker(comm.ConnectFrame);
            // The request carries the address and port set above and, as its tag,
            // MainDtm.DeviceName, not a tag set by the frame.
            Assert.Equal(new[] { "127.0.0.1", "8080", MainDtm.DeviceName }, new[] { "deviceIpAddress", "devicePortNumber", "fdt:tag" }
                .Select(a => Attr(request, "//x:ConnectRequest/@" + a)));
        }

        [Fact]
        public void DocumentationConvertsThePackedPrintPage()
        {
            using (var rig = new OnlineRig())
            {
                // Nine bytes of parameter data and a location holding the Greek capital omega,
                // both served to the print page.
                rig.Web.Data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
                rig.Web.Location = "Basin 3 \u03a9";
                var doc = new XmlSeeker(rig.Dtm.GetDocumentation(Call(2)));
                // The documentation is built from the device's print.xml, which is fetched when
                // the documentation is asked for.
                Assert.Contains("GET print.xml", rig.Web.Requests);
                // The title is the web server's Tag as set by OnlineRig.
                Assert.Equal("CA80 TAG", Attr(doc, "/x:FDT/@title"));
                Assert.Equal("CSPxx", Attr(doc, "/x:FDT/fdt:VersionInformation/@name"));
                string menu = "/x:FDT/x:DocumentVariables[@fdt:name='CA80 TAG']/";
                Assert.Equal("9", Attr(doc, menu + "x:DocumentVariable[@fdt:name='Parameter data size']/@fdt:display"));
                Assert.Equal("byte", Attr(doc, menu + "x:DocumentVariable[@fdt:name='Parameter data size']//fdt:EnumeratorEntry/@name"));
                // The omega is written out as "Ohm" in the display value.
                Assert.Equal("Basin 3 Ohm", Attr(doc, menu + "x:DocumentVariable[@fdt:name='Location']/@fdt:display"));
                // vector items are numbered, matrix items by row and column of its width (8); the data table is left out
                Assert.Equal("09", Attr(doc, menu + "x:DocumentVariables[@fdt:name='Parameter data']/x:DocumentVariable[@fdt:name='Value 9']/@fdt:display"));
                // Worked case: with 8 values per row, the ninth byte (index 8) falls in row 8 / 8
                // + 1 = 2 and column 8 % 8 + 1 = 1, hence "Value 2.1".
                Assert.Equal("09", Attr(doc, menu + "x:DocumentVariables[@fdt:name='Parameter data, 8 per row']/x:DocumentVariable[@fdt:name='Value 2.1']/@fdt:display"));
                // Three plain variables, plus one entry per byte in the vector and again in the
                // matrix: 3 + 9 + 9 = 21.
                Assert.Equal(3 + 9 + 9, doc.SelectNodes("//x:DocumentVariable").Count);
                // Function 256 has no documentation and yields an empty string rather than null.
                Assert.Equal("", rig.Dtm.GetDocumentation(Call(256)));
            }
        }

        [Fact]
        public void DocumentationAskedWhileGoingOnlineWaitsForTheWebServerData()
        {
            using (var web = new DeviceWebServer())
            {
                web.Start();
                var dtm = MainDtm.Configured(new FdtFrame());
                var comm = new HeldComm(new CommunicationDtm(new HartDevice(), "127.0.0.1", web.Port) { SupportedProtocols = new[] { CommunicationDtm.CdiProtocolId } });
                // Closing the gate keeps the connect response back, so the DTM stays in
                // ONLINE_WAIT.
                comm.Hold();
                Assert.True(dtm.SetCommunication(comm));
                Assert.True(OnlineRig.Wait(() => dtm.CurrentState == FDT_STATE.ONLINE_WAIT));
                // The response is released 300 ms later on another thread, while GetDocumentation
                // below is already waiting.
                Task.Delay(300).ContinueWith(_ => comm.Release());
                // GetDocumentation blocks until the web server data arrive after the release; this
                // server has no Tag set, so the expected title differs from the rig's.
                Assert.Equal("CSPxx", Attr(new XmlSeeker(dtm.GetDocumentation(Call(2))), "/x:FDT/@title"));
            }
        }

        [Fact]
        public void OnlineGuiShowsTheDevicesWebPageOnceOnline()
        {
            using (var web = new DeviceWebServer())
            {
                web.Start();
                var dtm = MainDtm.Configured(new FdtFrame());
                // The functions are listed first, before the prog id of function 2 is asked for.
                dtm.GetFunctions(Engineering);
                Assert.Equal("CWGUICONTAINER.GalroNiaGUIContainer", dtm.GetActiveXProgId(Call(2)));
                using (var container = new GuiContainer(dtm.GetGuiConnector(), "gui2", Call(2)))
                {
                    // The container's inner control holds the browser as its first child control.
                    var browser = (AxSHDocVw.AxWebBrowser)container.InnerControl.Controls[0];
                    Assert.True(dtm.SetCommunication(new CommunicationDtm(new HartDevice(), "127.0.0.1", web.Port) { SupportedProtocols = new[] { CommunicationDtm.CdiProtocolId } }));
                    // DoEvents pumps this thread's message loop, so the browser control living on
                    // it can navigate while the test polls.
                    Assert.True(OnlineRig.Wait(() => { Application.DoEvents(); return browser.LocationURL != ""; }));
                    // The page is the device's index.html at the address and port of the
                    // connection, with the scheme in upper case.
                    Assert.Equal("HTTP://127.0.0.1:" + web.Port + "/index.html", browser.LocationURL);
                }
            }
        }

        [Fact]
        public void AboutBoxShowsTheDtmsNameVersionAndMaker()
        {
            var frame = new FdtFrame();
            var dtm = MainDtm.Configured(frame);
            dtm.GetFunctions(Engineering);
            Assert.Equal("CWGC7SIMPLE.CWGC7SimpleCtrl.1", dtm.GetActiveXProgId(Call(20002)));
            using (var container = new GuiContainer(dtm.GetGuiConnector(), "about", Call(20002)))
            {
                // The about box's first control holds all the lines, joined by
                // Environment.NewLine.
                string text = ((PrisaLio.GenericAboutBox)container.InnerControl).Controls[0].Text;
                // Five lines with an empty fourth one, which is why the split keeps empty entries.
                Assert.Equal(new[] { "DDFDTFrameWork", "Version 1.0.22.0", "Copyright © ZenbeFen GmbH 2003", "", "This DTM was developed by ZenbeFen (c) 2017" },
                    text.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            }
            // a container closed before its inner control was created
            var gui = dtm.GetGuiConnector();
            Assert.True(gui.OnInit("about2", Call(20002)));
            gui.OnPrepareToRelease("about2");
            // The frame must still receive ApplicationClosed for about2; it is polled for because
            // it may arrive from another thread.
            Assert.True(frame.WaitFor("ApplicationClosed about2"));
        }

        [Fact]
        public void HostResourceGivesLicenceMessagesAndTheDDsLabels()
        {
            var dtm = MainDtm.Configured(new FdtFrame());
            // The "__LICENSE" section gives licence messages, and "DeviceDriver" gives the labels
            // of DD variables such as var_short_tag.
            Assert.Equal("Save operation is not licensed", dtm.Resource.GetResourceLabel("__LICENSE", "LabelNotLicensedSaveOperation"));
            Assert.Equal("Device Tag", dtm.Resource.GetResourceLabel("DeviceDriver", "var_short_tag"));
        }

    }
}
