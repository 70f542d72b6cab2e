namespace CyleNor
{
	/// <summary>The schema path a DTM declares for one protocol (bus category).</summary>
	public class SchemaPath
	{
		private readonly string _strProtocolId;
		private readonly string _strPath;

		/// <summary>
		/// Both values are stored as given and never change afterwards; null is not rejected.
		/// </summary>
		public SchemaPath(string protocolId, string path)
		{
			_strProtocolId = protocolId;
			_strPath = path;
		}

		public string ProtocolId { get { return _strProtocolId; } }
		public string Path { get { return _strPath; } }
	}
}
