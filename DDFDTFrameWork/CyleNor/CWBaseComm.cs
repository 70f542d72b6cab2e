using Jigfdt.Fdt100;

using ZenbeFen.Communication;
using ZenbeFen.Tracer;

namespace CyleNor
{
	/// <summary>
	/// Communication module of a DTM: the protocol's XML converter, the communication reference,
	/// connect/disconnect requests, the transaction manager and the online parameter requests.
	/// </summary>
	public abstract class CWBaseComm
	{
		private CWBaseDTM						_DTMModule;
		private CWTracer						_Tracer;
		private BaseCommXMLConverter			_XMLConverter;
		private CommunicationConfiguration		_Configuration = new CommunicationConfiguration();
		/// <summary>
		/// Empty while offline. It is set from the connect response and reset to "" on abort or a
		/// successful disconnect.
		/// </summary>
		private string							_strCommunicationReference = "";

		public CWBaseComm()
		{
		}

		#region Properties
		protected CWBaseDTM DTMModule
		{
			get { return _DTMModule; }
		}

		protected CWTracer Tracer
		{
			get { return _Tracer; }
		}

		/// <summary>Address of the device on its bus (HART: polling address, 0 by default), persisted by the DTM.</summary>
		public object BusAddress { get; set; } = 0;

		/// <summary>Communication reference the parent gave on connect ("" while offline).</summary>
		public string CommunicationReference
		{
			get { return _strCommunicationReference; }
		}

		protected string SetCommunicationReference
		{
			set { _strCommunicationReference = value; }
		}

		public BaseCommXMLConverter XMLConverter
		{
			get { return _XMLConverter; }
		}

		/// <summary>Sets the protocol's converter and initializes it with the DTM's paths.</summary>
		protected BaseCommXMLConverter SetXMLConverter
		{
			set
			{
				_XMLConverter = value;
				// Initialization happens at once when the DTM is already known. Otherwise
				// InitializeComponents does it later, so setting the converter before or after
				// initialization both work.
				InitializeXMLConverter();
			}
		}

		public CommunicationConfiguration Configuration
		{
			get { return _Configuration; }
		}

		/// <summary>Set by the DTM when it tries to go online.</summary>
		public bool TriedConnect { get; internal set; }

		public abstract ITransactionManager TransactionManager { get; }
		#endregion

		#region Initialization
		internal void InitializeComponents(CWBaseDTM DTMModule, CWBaseBusinessObject BOModule, CWTracer Tracer)
		{
			// DTM and tracer are stored before the converter is initialized, because it needs the
			// DTM's paths. OnInitialized runs last, so overrides see a ready converter.
			_DTMModule = DTMModule;
			_Tracer = Tracer;
			InitializeXMLConverter();
			OnInitialized();
		}

		internal void ComponentsConfigured()
		{
			OnConfigured();
		}

		/// <summary>Called when the module knows its DTM.</summary>
		protected virtual void OnInitialized()
		{
		}

		/// <summary>Called when the DTM is configured the first time.</summary>
		protected virtual void OnConfigured()
		{
		}

		internal virtual void ReleaseComponents()
		{
			// After release, XMLConverter returns null.
			_XMLConverter = null;
		}

		internal abstract void SetCommunication(IFdtCommunication fdtCommunication);

		private void InitializeXMLConverter()
		{
			// Skipped until both the converter and the DTM exist. This is what makes the two call
			// orders above safe.
			if (_XMLConverter != null && _DTMModule != null)
			{
				_XMLConverter.SetTracer(_Tracer);
				_XMLConverter.Initialize(_DTMModule.XMLSchemaPath, _DTMModule.DtmDataPath);
			}
		}
		#endregion

		#region Communication
		public abstract bool ConnectRequest();
		public abstract bool DisconnectRequest();
		public abstract bool ConnectRequest(BaseCommConnectInfo CInfo);
		public abstract bool DisconnectRequest(BaseDisconnectInfo DInfo);
		#endregion

		#region Online Parameter
		public bool UploadRequest(string invokeId, string parameterPath)
		{
			// The public online-parameter calls only forward to the virtual handlers. The base
			// handlers refuse with false.
			return HandleIDtmOnlineParameter_UploadRequest(invokeId, parameterPath);
		}

		public bool DownloadRequest(string invokeId, string parameterPath)
		{
			return HandleIDtmOnlineParameter_DownloadRequest(invokeId, parameterPath);
		}

		public bool CancelAction(string invokeId)
		{
			return HandleIDtmOnlineParameter_CancelAction(invokeId);
		}

		/// <summary>A module without transaction manager takes no upload.</summary>
		protected virtual bool HandleIDtmOnlineParameter_UploadRequest(string invokeId, string parameterPath)
		{
			return false;
		}

		protected virtual bool HandleIDtmOnlineParameter_DownloadRequest(string invokeId, string parameterPath)
		{
			return false;
		}

		protected virtual bool HandleIDtmOnlineParameter_CancelAction(string invokeId)
		{
			return false;
		}
		#endregion
	}

	/// <summary>
	/// How the communication module works.
	/// </summary>
	public class CommunicationConfiguration
	{
		public CommunicationConfiguration()
		{
			// By default only one transaction is outstanding at the parent at a time.
			MaxPendingJobs = 1;
		}

		/// <summary>Connect as soon as the communication is set (else on the first request).</summary>
		public bool DirectConnect { get; set; }
		/// <summary>Number of transactions sent to the parent before the first answer is back.</summary>
		public int MaxPendingJobs { get; set; }
		/// <summary>A disconnect request first lets the waiting transactions run.</summary>
		public bool PerformTransactionsOnDisconnect { get; set; }
	}
}
