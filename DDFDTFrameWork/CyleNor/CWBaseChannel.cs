using System;
using System.Collections;
using System.Resources;

using Jigfdt.Fdt100;
using ZenbeFen.Tracer;

namespace CyleNor
{
	/// <summary>
	/// Base of a channel of a DTM: its name and tag and the modules of the DTM it belongs to.
	/// </summary>
	public abstract class CWBaseChannel : IDisposable, IFdtChannel
	{
		private CWBaseDTM				_DTMModule;
		private CWBaseComm				_CommModule;
		private CWBaseBusinessObject	_BOModule;
		private string					_strChannelName;

		/// <summary>A channel needs its name and the modules of its DTM.</summary>
		protected CWBaseChannel()
		{
			// The parameterless constructor always throws, so derived channels must chain to the
			// constructor that takes the name and the modules.
			throw new InvalidOperationException("A channel needs its name and the modules of its DTM.");
		}

		public CWBaseChannel(string ChannelName, CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule)
		{
			// The three modules are required. The exception names the first null one, checked in
			// the order DTM, Comm, BO. The channel name itself may be null.
			if (DTMModule == null || CommModule == null || BOModule == null)
				throw new ArgumentNullException(DTMModule == null ? "DTMModule" : CommModule == null ? "CommModule" : "BOModule");
			_strChannelName = ChannelName;
			_DTMModule = DTMModule;
			_CommModule = CommModule;
			_BOModule = BOModule;
			// The tag starts out equal to the name. CWChannelCollection.Load may later replace it
			// with the persisted tag.
			ChannelTag = ChannelName;
		}

		protected CWBaseDTM DTMModule { get { return _DTMModule; } }
		protected CWBaseComm CommModule { get { return _CommModule; } }
		protected CWBaseBusinessObject BOModule { get { return _BOModule; } }
		/// <summary>
		/// Resolved through the DTM module on every access, so it always follows the DTM's current
		/// tracer.
		/// </summary>
		protected CWTracer Tracer { get { return _DTMModule.Tracer; } }
		protected bool Disposed { get; private set; }

		public string ChannelName { get { return _strChannelName; } }
		public string ChannelTag { get; set; }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool Disposing)
		{
			// Only the flag is set here. Derived channels override this method to release their
			// own resources.
			Disposed = true;
		}

		/// <summary>IFdtChannel: the channel's parameter document for the frame.</summary>
		public string GetChannelParameters(string parameterPath, string protocolId)
		{
			// Handler exceptions are traced and never reach the frame. The frame gets whatever
			// strParams holds at that point, which is "" if the handler set nothing.
			string strParams = "";
			try
			{
				HandleIFdtChannel_GetChannelParameters(parameterPath, protocolId, ref strParams);
			}
			catch (Exception e)
			{
				Tracer.Exception(TRACE_MODULE.TM_CHANNEL, e);
			}
			return strParams;
		}

		/// <summary>IFdtChannel: takes the channel parameters the frame sets.</summary>
		public bool SetChannelParameters(string parameterPath, string protocolId, string xmlDocument)
		{
			// A handler exception is reported to the frame as false.
			bool bResult = false;
			try
			{
				bResult = HandleIFdtChannel_SetChannelParameters(parameterPath, protocolId, xmlDocument);
			}
			catch (Exception e)
			{
				Tracer.Exception(TRACE_MODULE.TM_CHANNEL, e);
			}
			return bResult;
		}

		/// <summary>Returns the FDT channel parameters (IFdtChannel.GetChannelParameters).</summary>
		protected virtual void HandleIFdtChannel_GetChannelParameters(string strParameterPath, string strProtocolId, ref string strParams)
		{
		}

		/// <summary>Takes the FDT channel parameters (IFdtChannel.SetChannelParameters).</summary>
		protected virtual bool HandleIFdtChannel_SetChannelParameters(string strParameterPath, string strProtocolId, string xmlDocument)
		{
			return false;
		}
	}

	/// <summary>
	/// The channels of a DTM, by name; persists their tags with the DTM.
	/// </summary>
	public class CWChannelCollection : IFdtChannelCollection, IEnumerable
	{
		/// <summary>
		/// Resource key is this prefix plus the channel name. For example, the tag of channel "Ch1"
		/// is stored under "_DTM_ChannelTag_Ch1", so channel names must be unique.
		/// </summary>
		private const string _cstrTagKey = "_DTM_ChannelTag_";

		private ArrayList	_Channels = new ArrayList();

		public CWChannelCollection(CWBaseDTM DTMModule)
		{
		}

		public int Count { get { return _Channels.Count; } }

		public bool AddChannel(CWBaseChannel Channel)
		{
			// A null channel, or one whose name is already present, is rejected. Names compare
			// with string ==, which is ordinal and case-sensitive.
			if (Channel == null || this.Channel(Channel.ChannelName) != null)
				return false;
			_Channels.Add(Channel);
			return true;
		}

		/// <summary>The channel of that name, or null.</summary>
		public CWBaseChannel Channel(string strChannelName)
		{
			foreach (CWBaseChannel aChannel in _Channels)
			{
				if (aChannel.ChannelName == strChannelName)
					return aChannel;
			}
			return null;
		}

		public IEnumerator GetEnumerator()
		{
			return _Channels.GetEnumerator();
		}

		public void Load(Hashtable dict)
		{
			foreach (CWBaseChannel aChannel in _Channels)
			{
				// Only channels already added receive a tag. Keys for unknown names are ignored,
				// so Load must run after all AddChannel calls.
				if (dict.Contains(_cstrTagKey + aChannel.ChannelName))
					aChannel.ChannelTag = (string)dict[_cstrTagKey + aChannel.ChannelName];
			}
		}

		public void Save(ResXResourceWriter xmlres)
		{
			foreach (CWBaseChannel aChannel in _Channels)
				xmlres.AddResource(_cstrTagKey + aChannel.ChannelName, aChannel.ChannelTag);
		}

		public void Dispose()
		{
			foreach (CWBaseChannel aChannel in _Channels)
				aChannel.Dispose();
			// Cleared after disposing, so the collection holds no disposed channels.
			_Channels.Clear();
		}
	}
}
