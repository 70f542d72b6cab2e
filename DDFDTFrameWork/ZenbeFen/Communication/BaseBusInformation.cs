using System.Xml;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;

namespace ZenbeFen.Communication
{
    /// <summary>The bus address and tag of the device in the FDT parameter document, per protocol.</summary>
    public abstract class BaseBusInformation
    {
        public int BusAddress { get; set; }

        public abstract void AddProtocolNamespaces(XmlElement xmlFDTRootElement);
        /// <summary>
        /// xmlParameters is passed by ref, so an implementation may replace the caller's document.
        /// </summary>
        public abstract void AddBusInformationToParameters(ref XmlDocument xmlParameters, XmlNode xmlBusInformationNode, CWTracer tracer, string strSchemaPath, string strDataPath);
        public abstract void RetrieveBusInformationFromParameters(XmlParameters xmlParameters);
        /// <summary>The DTM variable that holds a protocol attribute.</summary>
        public abstract string GetVariableMapping(string strProtocolAttribute);
    }
}
