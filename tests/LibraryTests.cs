using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using CyleNor;
using DeviceDriverAccess;
using IniFile;
using Jigfdt.Fdt100;
using Xunit;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication;
using ZenbeFen.Communication.Hart;

namespace DDFDTFrameWork.Tests
{
    /// <summary>The library parts no class of the product derives from or calls: DTM templates, channel, converters, licences, INI database.</summary>
    public class LibraryTests
    {
        internal const string DeviceName = "Liquiline CA80xx";

        /// <summary>
        /// Runs once before any test in this class, so every template finds the driver assembly
        /// already in place.
        /// </summary>
        static LibraryTests()
        {
            // the templates below live in the test assembly, so their DtmDataPath is DDFDTFrameWork.Tests/ beside it
            string bin = Path.GetDirectoryName(typeof(LibraryTests).Assembly.Location), dir = Path.Combine(bin, "DDFDTFrameWork.Tests", "DTCA80xx");
            Directory.CreateDirectory(dir);
            // Overwrite is on, so reruns into the same output folder do not fail on the existing
            // copy.
            File.Copy(Path.Combine(bin, "DDFDTFrameWork", "DTCA80xx", "DTCA80xx.dll"), Path.Combine(dir, "DTCA80xx.dll"), true);
        }

        /// <summary>
        /// A minimal device type that names only the device. InitNew picks the driver by this name.
        /// </summary>
        internal static string DeviceType(string name) => "<FDT xmlns=\"x-schema:DTMDeviceTypeSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
            + "<fdt:DtmDeviceType><fdt:VersionInformation name=\"" + name + "\" vendor=\"\" version=\"1.0\" date=\"2019-03-14\"/></fdt:DtmDeviceType></FDT>";

        /// <summary>
        /// One row per template, so the theory runs once for each template type.
        /// </summary>
        public static IEnumerable<object[]> Templates => new[] { new object[] { typeof(CommTemplate) }, new object[] { typeof(GatewayTemplate) },
            new object[] { typeof(GatewayWithoutOnlineDataTemplate) }, new object[] { typeof(DeviceWithoutOnlineDataTemplate) } };

        [Theory, MemberData(nameof(Templates))]
        public void DdTemplateListsTheDeviceTypesOfItsDtAssembliesAndLoadsTheDriverOfTheOneCreated(Type template)
        {
            // Same order as the frame uses: InitNew, Environment, GetInformation, then InitNew
            // with the chosen device type.
            var dtm = (CWBaseDTM)Activator.CreateInstance(template);
            dtm.InitNew();
            Assert.True(dtm.Environment("DTM", new FdtFrame()));
            var info = new XmlSeeker(dtm.GetInformation());
            var type = (System.Xml.XmlElement)info.SelectSingleNode("//fdt:DtmDeviceType[fdt:VersionInformation/@name='" + DeviceName + "']");
            Assert.Equal("17", type.GetAttribute("manufacturerId"));
            Assert.Equal("159", type.GetAttribute("deviceTypeId"));
            // The catalogue file sits under the common application data folder, in a folder named
            // by the template's ProgId. For that reason each template needs its own ProgId.
            string dfo = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CodeWrights",
                ((ProgIdAttribute)Attribute.GetCustomAttribute(template, typeof(ProgIdAttribute))).Value, "Devices.dfo"));
            Assert.Contains("<Device name=\"" + DeviceName + "\" assembly=\"DTCA80xx.dll\" manufacturerid=\"17\" devicetypeid=\"159\" devicetyperev=\"143\" ddrev=\"1\"", dfo);

            Assert.True(dtm.InitNew(DeviceType(DeviceName)));
            Assert.Equal(DeviceName, ((ITemplate)dtm).Driver.DeviceName);
            Assert.EndsWith(Path.Combine("DTCA80xx", "DTCA80xx"), dtm.DtmDataPath);
        }

        /// <summary>
        /// The HART bus category GUID, used as the protocol id by the channel and by the
        /// converters.
        /// </summary>
        static readonly string Hart = BaseFunctions.GetCategoryGUID(BUSCATEGORIES.HARTBUS);

        [Fact]
        public void GatewayHartChannelOffersItsProtocolAndParametersAndHoldsAChildsConnectUntilOnline()
        {
            var gateway = new GatewayTemplate();
            gateway.InitNew();
            Assert.True(gateway.Environment("GW", new FdtFrame()));
            gateway.GetInformation();
            Assert.True(gateway.InitNew(DeviceType(DeviceName)));
            var channels = (CWChannelCollection)gateway.GetChannels();
            // InitializeChannels in GatewayTemplate adds exactly one channel.
            Assert.Equal(1, channels.Count);
            var channel = (CWChannel)channels.Channel("HART1");
            Assert.Contains("busCategory=\"" + Hart + "\"", channel.GetSupportedProtocols());

            string tag = "<FDT xmlns=\"x-schema:FDTBasicChannelParameterSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\"><FDTBasicChannel fdt:tag=\"LOOP-7\"/></FDT>";
            // A protocol other than the channel's HART category is refused and leaves the tag
            // unset.
            Assert.False(channel.SetChannelParameters("", "{other protocol}", tag));
            Assert.True(channel.SetChannelParameters("", Hart, tag));
            var parameters = new XmlSeeker(channel.GetChannelParameters("", Hart));
            Assert.Equal("LOOP-7", parameters.SelectSingleNode("//x:FDT/x:FDTBasicChannel/@fdt:tag").Value);
            Assert.Equal("HART1", parameters.SelectSingleNode("//x:FDT/x:FDTBasicChannel/@fdt:id").Value);
            Assert.Equal("Vendor", parameters.SelectSingleNode("//x:FDT/x:FDTChannelType/fdt:VersionInformation/@vendor").Value);

            // offline, a child's connect is accepted and kept until the gateway is online
            Assert.True(channel.ConnectRequest(new Child(), "c1", Hart, new CWHartCommXmlConverter().ConvertConnectRequest(1)));
            // Pending connects are keyed by the invoke id the child passed.
            Assert.True(channel.PendingConnectRequests.Contains("c1"));
        }

        [Fact]
        public void HartChannelConvertersAnswerAChildsConnectAndDataExchangeRequests()
        {
            // the child DTM's converter writes the requests and reads the answers
            var child = new CWHartCommXmlConverter { HARTTag = "TIC-101" };
            var channel = new CWHartChannelXmlConverter();
            var request = child.ConvertConnectRequest(2, new CWHartCommConnectInfo(2, 17, 159, 1, 2, 3, null, "c1"));
            var connect = (CWHartChannelConnectInfo)channel.ConvertConnectRequest(new Child(), "c1", Hart, request);
            string response = channel.ConvertConnectResponse(connect, true);
            // The answer carries the connect info back: short address 2, device type 159 in the
            // long address, and address3 3.
            var answer = new XmlSeeker(response);
            Assert.Equal("TIC-101", answer.SelectSingleNode("//x:ConnectResponse/@fdt:tag").Value);
            Assert.Equal("159", answer.SelectSingleNode("//x:ConnectResponse/x:LongAddress/@deviceTypeId").Value);
            Assert.Equal("3", answer.SelectSingleNode("//x:ConnectResponse/x:LongAddress/@address3").Value);
            Assert.Equal("2", answer.SelectSingleNode("//x:ConnectResponse/x:ShortAddress/@shortAddress").Value);
            BaseCommConnectInfo connected = new CWHartCommConnectInfo(2, null, "c1");
            Assert.True(child.ConvertConnectResponse(response, ref connected));
            Assert.Equal(connect.CommRef, connected.CommRef);
            // A negative connect response must make the child's conversion fail.
            Assert.False(child.ConvertConnectResponse(channel.ConvertConnectResponse(connect, false), ref connected));

            // the gateway's converter (CWCommunicationHARTGW) takes the DataExchangeRequest and answers with the device's reply or an error
            var gateway = (BaseChannelXMLConverter)Activator.CreateInstance(typeof(DDFDTFrameWorkMain).Assembly.GetType("DDFDTFrameWork.CWHartGWChannelXmlConverter"), true);
            var sent = new HARTTransactionInfo("t1", connected.CommRef, 20, new byte[] { 0x10, 0x20 });
            Assert.True(child.ConvertTransactionRequest(connected.CommRef, sent));
            var received = (HARTTransactionInfo)gateway.ConvertTransactionRequest(sent.FieldbusFrameRequest);
            Assert.Equal(20, received.Command);
            Assert.Equal(connect.CommRef, received.CommRef);
            Assert.Equal(new byte[] { 0x10, 0x20 }, received.DataRequest);
            received.DataResponse = Encoding.ASCII.GetBytes("TIC-101");
            received.DeviceStatus = 0x40;
            // reply starts as sent and the asserts read sent. This relies on the child filling in
            // the object it is given.
            BaseTransactionInfo reply = sent;
            Assert.True(child.ConvertTransactionResponse(gateway.ConvertTransactionResponse(received), ref reply));
            Assert.Equal("TIC-101", Encoding.ASCII.GetString(sent.DataResponse));
            Assert.Equal(0x40, sent.DeviceStatus);
            Assert.Equal(COMMUNICATION_ERROR.NONE, sent.CommError);
            // Only CommError changes between the two replies, so the second assert shows the error
            // alone crosses the gateway.
            received.CommError = COMMUNICATION_ERROR.TIMEOUT;
            Assert.True(child.ConvertTransactionResponse(gateway.ConvertTransactionResponse(received), ref reply));
            Assert.Equal(COMMUNICATION_ERROR.TIMEOUT, sent.CommError);
        }

        [Fact]
        public void LicenceProviderClientIsRefusedByTheServerAndAllowsNothing()
        {
            var frame = new FdtFrame();
            var dtm = new CommTemplate();
            dtm.InitNew();
            dtm.Environment("DTM", frame);
            // Attaching fails in this test. The refusal reaches the frame through OnErrorMessage
            // and lands in Errors.
            var licence = new CLicense2(dtm, "LicenseServer");
            Assert.False(licence.AttachClient("CSPxx", DeviceName, "", "1.0"));
            Assert.Contains("Attaching to the License Server failed\n\nThe License Server doesn't accept the attach request", frame.Errors);
            Assert.False(licence.IsLicensed);
            Assert.False(licence.OnlineAllowed);
            Assert.False(licence.SaveAllowed);
            Assert.False(licence.PrintAllowed);
            Assert.False(licence.IsModuleLicensed("CSPxx.OnlineUI", "1.0"));
        }

        [Fact]
        public void LicenceServerWrapperIsRefusedAndAllowsNeitherSaveNorPrint()
        {
            var licence = new License();
            Assert.Equal(License.enumLicenseStatus.ID_LIC_INVALID, licence.AttachClient(DeviceName, "", "CSPxx"));
            Assert.False(licence.IsLicensed);
            Assert.False(licence.SaveAllowed);
            Assert.False(licence.PrintAllowed);
            // A refused attach leaves the wrapper on its default licence.
            Assert.True(licence.DefaultLicense);
        }

        [Fact]
        public void IniDeviceDatabaseIsReadOnlyWhenItsMd5ChecksumMatches()
        {
            // The checksum covers everything up to and including the "[Checksum]" line and its
            // line break.
            string body = "[File Version]\r\nVersion=1.2\r\n[Manufacturers]\r\n0x11=Landezo+Dradalio\r\n0xFF=Reserved\r\n"
                + "[0x00000011 Devices]\r\n0x119F=CA80xx, 24, 3.5, 2, 12, 1\r\n0x11A0=CA71\r\n[0x000000FF Devices]\r\n0=Minimum, 11, 4, 5, 9, 30\r\n[Checksum]\r\n";
            // BitConverter gives "AB-CD-…" in upper case, so removing the dashes leaves plain
            // upper-case hex.
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(body))).Replace("-", "");
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, body + md5 + "\r\n");
                var db = new CIniFileDataBase(file);
                Assert.Equal("Landezo+Dradalio", db.Name(0x11));
                var ca80 = db.DeviceData(0, 0x119F); // manufacturer 0: taken from the device id
                Assert.Equal(24, ca80.StartupVoltage);
                Assert.Equal(12, ca80.OperatingVoltage);
                Assert.Equal(11, db.DeviceData(0x11, 0x11A0).StartupVoltage); // no values: the minimum device's
                // Changing one value but keeping the old checksum must make the whole database
                // unreadable, not only the changed device.
                File.WriteAllText(file, body.Replace("24", "25") + md5 + "\r\n");
                Assert.False(new CIniFileDataBase(file).ContainsId(0x11));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void TextExportWritesTheMenuTreeTheBusinessObjectBrowses()
        {
            var dtm = new DDFDTFrameWorkMain();
            dtm.InitNew();
            Assert.True(dtm.Environment("CA80xx", new FdtFrame()));
            dtm.GetInformation();
            Assert.True(dtm.InitNew(DeviceType(DeviceName)));
            Assert.True(dtm.Config("<FDT xmlns=\"x-schema:FDTUserInformationSchema.xml\"><FDTUserInformation userLevel=\"maintenance\" userName=\"test\"/></FDT>"));
            // a device tag set offline
            var driver = dtm.DeviceDriver;
            var set = new System.Threading.ManualResetEventSlim();
            // Writes the short tag's value attribute in the offline data set. The callback signals
            // the event, and the wait is bounded to 5 s.
            driver.ValueMenuItemSetValue(driver.GetTLOAttributeId(driver.GetTLOId("var_short_tag"), (short)Types.eVarAttributeTypes.eValue),
                Types.eOnOfflineIdx.eOffline, "TIC-101", (v, f, id, i) => set.Set());
            Assert.True(set.Wait(5000));
            string file = Path.GetTempFileName();
            try
            {
                var export = new TextExport(file, dtm);
                // The export is released before the file is read, so it has finished with the
                // file.
                dtm.BOModule.BrowseModule("__DDC__ROOT_MENU", DATASET.NORMAL, export);
                export.Release();
                // Only the first five lines are compared. The long tag comes from the device name
                // and the device tag from the value set above. The trailing spaces are part of
                // each line.
                Assert.Equal(new[] { "--- #__DDC__ROOT_MENU#---", "--- Configuration---", "  Long Tag: Liquiline CA80xx ", "  Device Tag: TIC-101 ",
                    "  Polling Address: 0 " }, File.ReadAllLines(file).Take(5));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void DebuggerLayerTracesTheTextCollectedUnderItsLockAsOneLine()
        {
            // The debug config must sit beside the library assembly.
            string dir = Path.GetDirectoryName(typeof(CDebuggerLayer).Assembly.Location), cfg = Path.Combine(dir, "DDrv_DebugCfg.xml"), log = Path.Combine(dir, "DDrv.log");
            File.WriteAllText(cfg, "<DebugCfg enabled=\"1\" file=\"DDrv.log\"/>");
            try
            {
                var layer = new CDebuggerLayer();
                Assert.True(layer.isEnabled(default(eTRACESEL)));
                // Traces written between LockTrace and UnlockTrace are joined into one line: "cmd
                // 20 " and "rc 0" become "cmd 20 rc 0".
                layer.LockTrace();
                layer.Trace("cmd 20 ");
                layer.Trace("rc 0");
                layer.UnlockTrace();
                Assert.EndsWith(" DDFDTFrameWork TRACE_IO/TRACE_INFO cmd 20 rc 0", File.ReadAllLines(log).Last());
            }
            finally { File.Delete(cfg); File.Delete(log); }
        }
    }

    /// <summary>
    /// A child DTM's callbacks that ignore every response, for requests whose answers the tests do
    /// not follow.
    /// </summary>
    class Child : IFdtCommunicationEvents
    {
        public void OnConnectResponse(string invokeId, string response) { }
        public void OnTransactionResponse(string invokeId, string response) { }
        public void OnDisconnectResponse(string invokeId, string response) { }
        public void OnAbort(string communicationReference) { }
    }

    /// <summary>
    /// Lets the theory reach each template's DeviceDriver without knowing its concrete type.
    /// </summary>
    interface ITemplate { IDeviceDriver Driver { get; } }

    /// <summary>What a concrete DTM of each template adds: its name and the catalogue of its DT* assemblies.</summary>
    static class Catalogue
    {
        /// <summary>
        /// Fills the DTM information and returns the one device type every template describes
        /// itself with. Both use the same name, vendor, version and date.
        /// </summary>
        public static DeviceTypeInfo Start(ref InformationInfo info)
        {
            info.Initialize("Template", "Vendor", DTMACCESS.DTMACCESS_READWRITE, "1.0", new DateTime(2019, 3, 14));
            return new DeviceTypeInfo("Template", "Vendor", "", "", "", DTMACCESS.DTMACCESS_READWRITE, "1.0", new DateTime(2019, 3, 14));
        }
    }

    [ProgId("LibraryTests.DDCommDTM")]
    class CommTemplate : DDCommDTM, ITemplate
    {
        public IDeviceDriver Driver => DeviceDriver;
        protected override void HandleIDtmInformation_GetInformation(ref InformationInfo info) => AddDeviceTypeAssemblies(ref info, Catalogue.Start(ref info));
        protected override bool CalculateParameters(ref ParameterInfo p) => true;
    }

    /// <summary>A HART gateway: its business object reads the loaded driver, one HART channel for child DTMs.</summary>
    [ProgId("LibraryTests.DDGatewayDTM")]
    class GatewayTemplate : DDGatewayDTM, ITemplate
    {
        /// <summary>
        /// The gateway gets its communication and business object before any FDT call reaches it.
        /// </summary>
        public GatewayTemplate() { InitializeComponents(new GatewayComm(), new CWDDBusinessObject()); }
        public IDeviceDriver Driver => DeviceDriver;
        protected override void HandleIDtmInformation_GetInformation(ref InformationInfo info) => AddDeviceTypeAssemblies(ref info, Catalogue.Start(ref info));
        protected override bool CalculateParameters(ref ParameterInfo p)
        {
            p.Initialize(DtmDeviceName, "Vendor", DTMACCESS.DTMACCESS_READWRITE, "1.0", new DateTime(2019, 3, 14));
            return true;
        }
        /// <summary>
        /// Exactly one channel, HART1, which the gateway test relies on.
        /// </summary>
        protected override bool InitializeChannels(string deviceName) => AddChannel(new HartChannel(this));
    }

    class HartChannel : CWChannel
    {
        public HartChannel(CWBaseDTM dtm) : base("HART1", dtm, dtm.CommModule, dtm.BOModule, false, BaseFunctions.GetCategoryGUID(BUSCATEGORIES.HARTBUS))
        {
            SetXMLConverter = new CWHartChannelXmlConverter();
        }
    }

    class GatewayComm : CWBaseGatewayComm
    {
        /// <summary>
        /// This communication has no transactions: validation succeeds, and the upload and download
        /// queues stay empty.
        /// </summary>
        public override bool GetValidationTransactions(ref TransactionQueue TValidation, ref ITransactionCallback TCallback) => true;
        public override void GetUploadTransactions(string strInvokeId, ref TransactionQueue TUpload, ref ITransactionCallback TCallback) { }
        public override void GetDownloadTransactions(string strInvokeId, ref TransactionQueue TDownload, ref ITransactionCallback TCallback) { }
    }

    [ProgId("LibraryTests.DDGatewayDTMWithoutOnlineDataDTM")]
    class GatewayWithoutOnlineDataTemplate : DDGatewayDTMWithoutOnlineDataDTM, ITemplate
    {
        public IDeviceDriver Driver => DeviceDriver;
        protected override void HandleIDtmInformation_GetInformation(ref InformationInfo info) => AddDeviceTypeAssemblies(ref info, Catalogue.Start(ref info));
        protected override bool CalculateParameters(ref ParameterInfo p) => true;
    }

    [ProgId("LibraryTests.DDDeviceDTMWithoutOnlineDataDTM")]
    class DeviceWithoutOnlineDataTemplate : DDDeviceDTMWithoutOnlineDataDTM, ITemplate
    {
        public IDeviceDriver Driver => DeviceDriver;
        protected override void HandleIDtmInformation_GetInformation(ref InformationInfo info) => AddDeviceTypeAssemblies(ref info, Catalogue.Start(ref info));
        protected override bool CalculateParameters(ref ParameterInfo p) => true;
    }
}
