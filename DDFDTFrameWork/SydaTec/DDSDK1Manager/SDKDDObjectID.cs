using SDKTYPELIBLib;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Identifies a DD object (TLO) for the SDK modules: its TLO id, the data set it is accessed in and its name.
	/// The id is an int: the observer tables are keyed on the boxed ID.
	/// </summary>
	public class SDKDDObjectID : ISDKDDObjectID
	{
		private enumSDKAccessType _enAccessMode;
		private int _iID;
		internal string _strVarName;

		/// <summary>
		/// The short TLO id is widened to int, so ID always fits the Convert.ToInt16 calls in
		/// SDKDDProcessing.
		/// </summary>
		public SDKDDObjectID( enumSDKAccessType enAccessMode, short sTLOId )
		{
			_enAccessMode = enAccessMode;
			_iID = sTLOId;
		}

		public enumSDKAccessType AccessMode
		{
			get { return _enAccessMode; }
		}

		public int ID
		{
			get { return _iID; }
		}
	}
}
