/*
 * Reads the operationPhase attribute of the root FDT element from a document loaded through the
 * XmlSeeker base and maps its text to an OPERATION_STATE value, caching the first recognized
 * result.
 */
using System.Xml.Serialization;
using System.Xml;
using ZenbeFen.Tracer;

namespace ZenbeFen.BaseDefinitions
{
    /// <summary>
    /// Implements the functionality of the seeker classes.
    /// </summary>
    public class XmlOperationState : XmlSeeker
    #region variables
    {
        /// <summary>
        /// Absolute path to the root attribute, using the prefix of the same enSchemaAccess value
        /// the constructor passes to AddNameSpaceAndSchema.
        /// </summary>
        private static readonly string _cstrOperationPhaseAttr = "//" + GetPrefix(enSchemaAccess.FDTOperationPhase) + ":FDT/@operationPhase";
        /// <summary>
        /// UNDEFINED means not yet resolved: the getter queries only while the field holds it, so a
        /// recognized value is read once and then reused for the life of the object.
        /// </summary>
        private OPERATION_STATE _OperationState = OPERATION_STATE.UNDEFINED;
        #endregion
        #region life cycle
        public XmlOperationState(string xmlDocument, CWTracer Tracer, string strSchemaPath, string strDataPath)
            : base(xmlDocument, false, Tracer, strSchemaPath, strDataPath)
        {
            AddNameSpaceAndSchema(enSchemaAccess.firstItem);
            AddNameSpaceAndSchema(enSchemaAccess.FDTOperationPhase);
        }
        #endregion
        #region properties
        public OPERATION_STATE OperationState
        {
            get
            {
                if (_OperationState == OPERATION_STATE.UNDEFINED)
                {
                    XmlNode nodeOperationState = SelectSingleNode(_cstrOperationPhaseAttr);
                    if (nodeOperationState != null)
                    {

                        // test value
                        switch (nodeOperationState.InnerText)
                        {
                            // Matching is case-sensitive on InnerText; a missing attribute or text
                            // such as "Runtime" leaves the field UNDEFINED, and the query runs
                            // again on the next read.
                            case "notSupported":
                                _OperationState = OPERATION_STATE.NOT_SUPPORTED;
                                break;
                            case "engineering":
                                _OperationState = OPERATION_STATE.ENGINEERING;
                                break;
                            case "commissioning":
                                _OperationState = OPERATION_STATE.COMMISSIONING;
                                break;
                            case "runtime":
                                _OperationState = OPERATION_STATE.RUNTIME;
                                break;
                        }
                    }
                }
                return _OperationState;
            }
        }
        #endregion
    }
}
