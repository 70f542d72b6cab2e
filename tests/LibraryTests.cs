using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CyleNor;
using DeviceDriverAccess;
using Xunit;
using ZenbeFen.BaseDefinitions;

namespace DDFDTFrameWork.Tests
{
    /// <summary>The library parts no class of the product derives from or calls: DTM templates, channel, converters, licences, INI database.</summary>
    public class LibraryTests
    {
        internal const string DeviceName = "Liquiline CA80xx";

        static LibraryTests()
        {
            // the templates below live in the test assembly, so their DtmDataPath is DDFDTFrameWork.Tests/ beside it
            string bin = Path.GetDirectoryName(typeof(LibraryTests).Assembly.Location), dir = Path.Combine(bin, "DDFDTFrameWork.Tests", "DTCA80xx");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(bin, "DDFDTFrameWork", "DTCA80xx", "DTCA80xx.dll"), Path.Combine(dir, "DTCA80xx.dll"), true);
        }

        internal static string DeviceType(string name) => "<FDT xmlns=\"x-schema:DTMDeviceTypeSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
            + "<fdt:DtmDeviceType><fdt:VersionInformation name=\"" + name + "\" vendor=\"\" version=\"1.0\" date=\"2019-03-14\"/></fdt:DtmDeviceType></FDT>";

        public static IEnumerable<object[]> Templates => new[] { new object[] { typeof(CommTemplate) }, new object[] { typeof(GatewayTemplate) },
            new object[] { typeof(GatewayWithoutOnlineDataTemplate) }, new object[] { typeof(DeviceWithoutOnlineDataTemplate) } };

        [Theory, MemberData(nameof(Templates))]
        public void DdTemplateListsTheDeviceTypesOfItsDtAssembliesAndLoadsTheDriverOfTheOneCreated(Type template)
        {
            var dtm = (CWBaseDTM)Activator.CreateInstance(template);
            dtm.InitNew();
            Assert.True(dtm.Environment("DTM", new Frame()));
            var info = new XmlSeeker(dtm.GetInformation());
            var type = (System.Xml.XmlElement)info.SelectSingleNode("//fdt:DtmDeviceType[fdt:VersionInformation/@name='" + DeviceName + "']");
            Assert.Equal("17", type.GetAttribute("manufacturerId"));
            Assert.Equal("159", type.GetAttribute("deviceTypeId"));
            string dfo = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CodeWrights",
                ((ProgIdAttribute)Attribute.GetCustomAttribute(template, typeof(ProgIdAttribute))).Value, "Devices.dfo"));
            Assert.Contains("<Device name=\"" + DeviceName + "\" assembly=\"DTCA80xx.dll\" manufacturerid=\"17\" devicetypeid=\"159\" devicetyperev=\"143\" ddrev=\"1\"", dfo);

            Assert.True(dtm.InitNew(DeviceType(DeviceName)));
            Assert.Equal(DeviceName, ((IDeviceType)((ITemplate)dtm).Driver).DeviceName);
            Assert.EndsWith(Path.Combine("DTCA80xx", "DTCA80xx"), dtm.DtmDataPath);
        }
    }

    interface ITemplate { IDeviceDriver Driver { get; } }

    /// <summary>What a concrete DTM of each template adds: its name and the catalogue of its DT* assemblies.</summary>
    static class Catalogue
    {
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

    [ProgId("LibraryTests.DDGatewayDTM")]
    class GatewayTemplate : DDGatewayDTM, ITemplate
    {
        public IDeviceDriver Driver => DeviceDriver;
        protected override void HandleIDtmInformation_GetInformation(ref InformationInfo info) => AddDeviceTypeAssemblies(ref info, Catalogue.Start(ref info));
        protected override bool CalculateParameters(ref ParameterInfo p) => true;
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
