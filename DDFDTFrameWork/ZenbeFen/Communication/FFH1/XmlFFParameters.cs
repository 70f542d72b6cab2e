using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;

namespace ZenbeFen.Communication.FFH1
{
    /// <summary>Parameter document of the FF H1 protocol (the FFH1XmlProvider gives it to SetParameters/GetParameters).</summary>
    public class XmlFFParameters : XmlParameters
    {
        /// <summary>
        /// Behaves exactly like XmlParameters; the type marks the document as the FF H1 one.
        /// </summary>
        public XmlFFParameters(string xmlDocument, CWTracer tracer, string strSchemaPath, string strDataPath)
            : base(xmlDocument, tracer, strSchemaPath, strDataPath)
        {
        }
    }
}

