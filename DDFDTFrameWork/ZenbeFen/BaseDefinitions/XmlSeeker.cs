using System;
using System.Collections;
using System.Xml;
using ZenbeFen.Tracer;

namespace ZenbeFen.BaseDefinitions
{
	/// <summary>FDT documents a seeker knows: the FDT data types (firstItem) and the document kinds.</summary>
	public enum enSchemaAccess { firstItem, FDTUserInformation, FDTOperationPhase }

	/// <summary>
	/// An XML document whose queries know every xmlns of its root: the default namespace as prefix "x",
	/// "fdt" for the FDT data types even where the root does not declare it.
	/// </summary>
	public class XmlSeeker : XmlDocument
	{
		private XmlNamespaceManager _NsMgr;
		private readonly ArrayList _Schemas = new ArrayList();
		private readonly bool _bLoaded;
		private readonly CWTracer _Tracer;

		public XmlSeeker(string xmlDocument)
		{
			try
			{
				// A document that is not well-formed does not throw here. _bLoaded records the
				// failure, Validate reports it, and queries run on an empty document.
				LoadXml(xmlDocument);
				_bLoaded = true;
			}
			catch (Exception)
			{
				_bLoaded = false;
			}
			// The manager exists even without a root, so queries always receive a manager.
			_NsMgr = new XmlNamespaceManager(NameTable);
			// Prefixes are registered from the root element only, with "x" for its default
			// namespace.
			if (DocumentElement != null)
				BaseFunctions.InitializeXMLNSManager(ref _NsMgr, DocumentElement, "x");
		}

		/// <summary>The flag's meaning is not visible in the callers; namespaces of the root are always registered.</summary>
		public XmlSeeker(string xmlDocument, bool bFlag, CWTracer Tracer, string strSchemaPath, string strDataPath)
			: this(xmlDocument)
		{
			_Tracer = Tracer;
		}

		protected CWTracer Tracer { get { return _Tracer; } }

		/// <summary>Prefix of a schema in queries: "fdt" for the data types, "x" (the root's default namespace) for a document kind.</summary>
		public static string GetPrefix(enSchemaAccess schema)
		{
			// Every document kind maps to "x", because a document's own schema is its root's
			// default namespace.
			return schema == enSchemaAccess.firstItem ? "fdt" : "x";
		}

		/// <summary>Registers the schema the document is expected to follow (its prefix is already known).</summary>
		protected void AddNameSpaceAndSchema(enSchemaAccess schema)
		{
			// Each schema kind is recorded once, however often it is added.
			if (!_Schemas.Contains(schema))
				_Schemas.Add(schema);
		}

		public new XmlNode SelectSingleNode(string xpath)
		{
			// Without a root the query is skipped and null returned, so a caller's null check also
			// covers a failed load.
			return DocumentElement == null ? null : base.SelectSingleNode(xpath, _NsMgr);
		}

		public new XmlNodeList SelectNodes(string xpath)
		{
			return base.SelectNodes(xpath, _NsMgr);
		}

		/// <summary>
		/// Lenient: a well-formed document passes. FDT 1.x schemas are XDR (x-schema:), which this runtime does not validate.
		/// </summary>
		public bool Validate()
		{
			// The error is traced only when a tracer is set and enabled; the result is the same
			// either way.
			if (!_bLoaded && _Tracer != null && _Tracer.IsEnabled)
				_Tracer.Error(TRACE_MODULE.DATA_PARSING, TRACE_LEVEL.ERROR, "XML document is not well-formed");
			return _bLoaded;
		}
	}
}
