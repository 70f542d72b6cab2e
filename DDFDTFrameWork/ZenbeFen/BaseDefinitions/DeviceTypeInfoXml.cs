/*
 * Fills a DeviceTypeInfo from the fdt:DtmDeviceType element of an FDT XML text. It reads the
 * identity attributes, classification, access rights, version information, supported languages,
 * bus categories with their communication type, and the icon path. The two lists are created
 * before any parsing, so they are empty rather than null when the element is missing.
 */
using System;
using System.Globalization;
using System.Xml;

namespace ZenbeFen.BaseDefinitions
{
    public partial class DeviceTypeInfo
    {
        /// <summary>
        /// Reads a device type element (fdt:DtmDeviceType, as GetDeviceTypeInfo writes it) from an FDT document.
        /// What the document lacks stays "" (classification: CLASSIFICATION_INVALID).
        /// </summary>
        public DeviceTypeInfo(string xmlDeviceType)
        {
            _SuppLanguages = new System.Collections.ArrayList();
            _BusCategories = new System.Collections.ArrayList();
            XmlSeeker xml = new XmlSeeker(xmlDeviceType);
            XmlElement type = xml.SelectSingleNode("//fdt:DtmDeviceType") as XmlElement;
            // Returns here when the text has no DtmDeviceType element, or is not well-formed
            // (XmlSeeker then has no root and SelectSingleNode gives null); every field after the
            // two lists keeps its initial value.
            if (type == null)
                return;
            _strManufacturerId = type.GetAttribute("manufacturerId");
            _strDeviceTypeId = type.GetAttribute("deviceTypeId");
            _strSubDeviceType = type.GetAttribute("subDeviceType");
            _strInformation = type.GetAttribute("deviceTypeInformation");
            if (type.HasAttribute("classificationId"))
                _Classification = GetClassification(type.GetAttribute("classificationId"));
            bool bRead = type.GetAttribute("readAccess") == "1", bWrite = type.GetAttribute("writeAccess") == "1";
            // Only the exact text "1" counts: both attributes "1" give MANUF_READ_WRITE, only
            // readAccess gives MANUF_READ_ONLY, only writeAccess gives MANUF_WRITE_ONLY, and
            // neither (also "true" or a missing attribute) gives 0.
            _Access = bRead && bWrite ? DTMACCESS.MANUF_READ_WRITE : bRead ? DTMACCESS.MANUF_READ_ONLY : bWrite ? DTMACCESS.MANUF_WRITE_ONLY : 0;
            XmlElement version = xml.SelectSingleNode("//fdt:DtmDeviceType/fdt:VersionInformation") as XmlElement;
            if (version != null)
            {
                _strDeviceTypeName = version.GetAttribute("name");
                _strDeviceTypeVendor = version.GetAttribute("vendor");
                _Version = version.GetAttribute("version");
                // When the date is missing or not in yyyy-MM-dd form, TryParseExact fails and sets
                // _Date to DateTime.MinValue.
                DateTime.TryParseExact(version.GetAttribute("date"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _Date);
            }
            foreach (XmlElement language in xml.SelectNodes("//fdt:DtmDeviceType/fdt:SupportedLanguages/fdt:LanguageId"))
                AddLanguage(language.GetAttribute("languageId"));
            foreach (XmlElement category in xml.SelectNodes("//fdt:DtmDeviceType/fdt:BusCategories/fdt:BusCategory"))
            {
                XmlNodeList entries = category.GetElementsByTagName("CommunicationTypeEntry", "x-schema:FDTDataTypesSchema.xml");
                // Two or more CommunicationTypeEntry elements give _cstrCommTypeBoth, exactly one
                // gives that entry's own communicationType attribute, and none gives
                // _cstrCommTypeRequired. Entries are matched by local name and FDT namespace, so
                // elements of the same name in another namespace are not counted.
                string strCommType = entries.Count > 1 ? _cstrCommTypeBoth
                    : entries.Count == 1 ? ((XmlElement)entries[0]).GetAttribute("communicationType") : _cstrCommTypeRequired;
                // Each category is stored as a three-string array in this order: bus category id,
                // bus category name, communication type.
                _BusCategories.Add(new string[] { category.GetAttribute("busCategory"), category.GetAttribute("busCategoryName"), strCommType });
            }
            XmlElement icon = xml.SelectSingleNode("//fdt:DtmDeviceType/fdt:DeviceIcon") as XmlElement;
            if (icon != null)
                _strIconPath = icon.GetAttribute("path");
        }
    }
}
