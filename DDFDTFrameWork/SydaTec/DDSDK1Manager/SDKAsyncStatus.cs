/*
 * Holds the state of one asynchronous SDK operation as five freely settable properties: data from
 * the worker, data from the owner, a result object, an error text and an enumSDKAsyncStatus value.
 * No property checks or converts what it is given, so each one keeps null or the enum's default
 * until someone sets it.
 */
using SDKTYPELIBLib;
using ZenbeFen.Communication;

namespace SydaTec.DDSDK1Manager
{
	/// <summary>
	/// Summary description for SDKAsyncStatus.
	/// </summary>
	public class SDKAsyncStatus : ISDKAsyncStatus
	{
		//-----------------------------------------------

		public SDKAsyncStatus()
		{
		}

		//-----------------------------------------------
		//Member

        private			object							_objWorkerData;
        public	object									WorkerData	{ get { return _objWorkerData; } set { _objWorkerData = value; } }

		//-----------------------------------------------
		
		private			object							_objResult;
		public	object									Result		{ get { return _objResult; } set { _objResult = value; } }
		
		//-----------------------------------------------

        private			object							_objOwnerData;
		public	object									OwnerData	{ get { return _objOwnerData; } set { _objOwnerData = value; } }

		//-----------------------------------------------

        private         string                          _strErrorInformation;
        public  string                                  ErrorInformation { get { return _strErrorInformation; } set { _strErrorInformation = value; } }

		//-----------------------------------------------

		private			enumSDKAsyncStatus				_enStatus;
		/// <summary>
		/// SDKAsyncStatusContextInfo writes this property as its base state changes, and reads it
		/// back so that an aborted operation is reported as failed.
		/// </summary>
		public	enumSDKAsyncStatus						Status		{ get { return _enStatus; } set { _enStatus = value; } } 

		//-----------------------------------------------

		//===============================================
	}
}
