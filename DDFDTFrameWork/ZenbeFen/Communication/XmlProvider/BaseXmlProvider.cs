/*
 * Builds XML document objects for set/get parameters, operation state and user information, using
 * the DTM module's tracer, schema path and data path. Only documents that pass Validate are
 * returned; otherwise the caller gets null.
 */
namespace ZenbeFen.Communication.XmlProvider
{
	public class BaseXmlProvider
	{
		#region Constructor
		private CyleNor.CWBaseDTM _DTMModule;
		#endregion

		#region Properties
		private BaseCommXmlProvider XmlProvider
		{
			get
			{
				// Resolved on every access through the DTM's communication module, so it always
				// uses the current converter.
				return _DTMModule.CommModule.XMLConverter.CommXmlProvider;
			}
		}
		#endregion

		#region New methods
		internal BaseXmlProvider(CyleNor.CWBaseDTM dtmModule)
		{
			this._DTMModule = dtmModule;

		}

		public ZenbeFen.BaseDefinitions.XmlParameters GetInstance4SetGetParameter(string xmlDocument)
		{
			// Only this document type is created through the communication XML provider; the other
			// two are constructed directly.
			ZenbeFen.BaseDefinitions.XmlParameters xmlDoc = XmlProvider.GetInstance4SetGetParameter(xmlDocument, this._DTMModule.Tracer,
                this._DTMModule.XMLSchemaPath,
                this._DTMModule.DtmDataPath);
			if(!xmlDoc.Validate())
				xmlDoc = null;
			return xmlDoc;
        }
        public ZenbeFen.BaseDefinitions.XmlOperationState GetInstance4OperationState(string strOperationStateDoc)
        {
            ZenbeFen.BaseDefinitions.XmlOperationState xmlDoc = new ZenbeFen.BaseDefinitions.XmlOperationState(
                strOperationStateDoc, this._DTMModule.Tracer,
                this._DTMModule.XMLSchemaPath,
                this._DTMModule.DtmDataPath);
            if (!xmlDoc.Validate())
                xmlDoc = null;
            return xmlDoc;
        }
        public ZenbeFen.BaseDefinitions.XmlUserInformation GetInstance4UserInformation(string strUserInfo)
        {
            ZenbeFen.BaseDefinitions.XmlUserInformation xmlDoc = new ZenbeFen.BaseDefinitions.XmlUserInformation(
                strUserInfo, this._DTMModule.Tracer,
                this._DTMModule.XMLSchemaPath,
                this._DTMModule.DtmDataPath);
            if (!xmlDoc.Validate())
                xmlDoc = null;
            return xmlDoc;
        }
        #endregion
    }
}
