using ZenbeFen.BaseDefinitions;
using ZenbeFen.Tracer;

namespace ZenbeFen.Communication.XmlProvider
{
    /// <summary>Creates the parameter documents of a protocol; the default is the plain <see cref="XmlParameters"/>.</summary>
    public class BaseCommXmlProvider
    {
        public BaseCommXmlProvider()
        {
        }

        /// <summary>
        /// Override to return a protocol-specific subclass; the base passes all four arguments
        /// through unchanged.
        /// </summary>
        public virtual XmlParameters GetInstance4SetGetParameter(string xmlDocument, CWTracer tracer, string strSchemaPath, string strDataPath)
        {
            return new XmlParameters(xmlDocument, tracer, strSchemaPath, strDataPath);
        }
    }
}
