/*
 * Gives the FFH1 channel its own XML provider, whose one override returns a new XmlFFParameters
 * built from the given document, tracer, schema path and data path.
 */
using ZenbeFen.Tracer;
using ZenbeFen.BaseDefinitions;
using ZenbeFen.Communication.XmlProvider;

namespace ZenbeFen.Communication.FFH1.FFH1XmlProvider
{
    public class FFH1XmlProvider : BaseCommXmlProvider
    {
        /// <summary>
        /// Internal, so only code in this assembly can create it.
        /// </summary>
        internal FFH1XmlProvider()
            : base()
        {
        }

        public override XmlParameters GetInstance4SetGetParameter(string xmlDocument, CWTracer tracer,string strSchemaPath,string strDataPath)
        {
            return new XmlFFParameters(xmlDocument, tracer,strSchemaPath,strDataPath);
        }
    }
}
