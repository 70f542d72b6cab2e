/*
 * Writes trace lines for one module, appended to a file or written to stderr, but only after
 * Initialize has read a configuration file that turns tracing on. Every public trace method
 * funnels into Write, which checks the enabled flag, builds one line from time, thread id, module
 * name, the module/level names and the message, and writes it under a lock shared by all tracer
 * instances. Until Initialize runs, the tracer is silent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace ZenbeFen.Tracer
{
	/// <summary>Trace modules (the names the callers use).</summary>
	public enum TRACE_MODULE
	{
		UNKNOWN, CLASS, COMM, COMMUNICATION, CONFIGURATION, CWDTM_GUI, CWDTM_LICENSE, CWPLUGIN, DATAMODULE, DATA_PARSING, DTM,
		EXCEPTION, MODULE_CYCLIC, MODULE_STATECHANGE, SDK, TBLOCK, TM, TM_BASE_DEVICE, TM_CHANNEL, TM_COMM, TM_COMM_INTERFACE,
		TM_DETAIL, TM_ERROR, TM_FDT_INTERFACE, TM_INTERFACE, TM_TM, TM_TOPOLOGY, TRACE_ACTIVEX_HOSTING, TRACE_COMMON,
		TRACE_COMPONENT, TRACE_DTM, TRACE_IO, TRACE_MODULE_DTM_1, TRANSLATION, TRC_FDT_BASE, TRC_GENERIC_CWCLASSES, TRC_MAIN,
		TRC_MOD_DEVICE_DRIVER, TRC_MOD_SDK_HANDLER, TRC_SDK, mod_AP_SDK
	}

	/// <summary>Trace levels (the names the callers use).</summary>
	public enum TRACE_LEVEL
	{
		DEBUG, DEBUG1_LEVEL, DUMP, ERROR, INFO, LEVEL_1, LEVEL_ALL, PATH, TL_DATA_CHANGES, TL_INFO, TL_MAX, TL_MED, TL_MIN,
		TL_VERBOSE, TRACE_INFO, TRACE_LEVEL_1, TRACE_LEVEL_API, TRCLVL_COMPLETE, TRCLVL_MINIMUM, TRCLVL_SUBCLASS, TRC_ENTER,
		TRC_LVL_INFO, TRL_DEBUG
	}

	/// <summary>
	/// Tracer of a module. Silent unless its configuration file turns it on:
	/// <c>&lt;DebugCfg enabled="1" file="trace.log"/&gt;</c> (file relative to the configuration file; without it, stderr).
	/// </summary>
	public class CWTracer
	{
		private string _strModule = "";
		private bool _bEnabled;
		private string _strFile;
		/// <summary>
		/// Static, so tracers of different modules appending to the same file write whole lines one
		/// after another.
		/// </summary>
		private static readonly object _Lock = new object();

		public CWTracer()
		{
		}

		/// <summary>Reads the configuration file; a missing or unreadable file leaves the tracer off.</summary>
		public void Initialize(string moduleName, string cfgFile)
		{
			_strModule = moduleName;
			_bEnabled = false;
			try
			{
				if (File.Exists(cfgFile))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(cfgFile);
					XmlElement root = doc.DocumentElement;
					string strEnabled = root.GetAttribute("enabled");
					// A missing attribute reads as an empty string, so tracing stays off; "1" or
					// "true" in any case turns it on.
					_bEnabled = strEnabled == "1" || strEnabled.ToLower() == "true";
					string strFile = root.GetAttribute("file");
					// The file path is taken relative to the configuration file: cfg
					// C:\cfg\dtm.xml with file="trace.log" gives C:\cfg\trace.log.
					if (strFile != "")
						_strFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(cfgFile)), strFile);
				}
			}
			catch (Exception)
			{
				// Malformed XML or an unreadable file ends up here and leaves tracing off.
				_bEnabled = false;
			}
		}

		public bool IsEnabled { get { return _bEnabled; } }

		/// <summary>Numeric level and category some callers pass instead of the enums.</summary>
		public int TRACE_LEVEL_FATAL { get { return (int)ZenbeFen.Tracer.TRACE_LEVEL.ERROR; } }
		public int TRACE_CATEGORY_GENERIC_CODE { get { return (int)ZenbeFen.Tracer.TRACE_MODULE.TRACE_COMMON; } }

		public bool CheckTraceLevel(TRACE_MODULE module, TRACE_LEVEL level)
		{
			// Module and level are ignored; the answer is only whether tracing is on.
			return _bEnabled;
		}

		public void Trace(object module, object level, string message)
		{
			Write(module, level, message);
		}

		public void Error(object module, object level, string message)
		{
			Write(module, level, "ERROR: " + message);
		}

		public void Exception(object module, Exception e)
		{
			Write(module, null, "EXCEPTION: " + e);
		}

		public void Exception(object module, string message, Exception e)
		{
			Write(module, null, "EXCEPTION: " + message + ": " + e);
		}

		public void Assert(bool condition, string message)
		{
			if (!condition)
				Write(null, null, "ASSERT: " + message);
		}

		public void Params(TRACE_MODULE module, TRACE_LEVEL level, object[] parameters)
		{
			// Checked here as well, so the parameter string is not built when tracing is off.
			if (_bEnabled)
				Write(module, level, "Params: " + string.Join(", ", Array.ConvertAll(parameters, p => p == null ? "null" : p.ToString())));
		}

		public void TraceIn()
		{
			if (_bEnabled)
				Write(null, null, "-> " + Caller());
		}

		public void TraceOut()
		{
			if (_bEnabled)
				Write(null, null, "<- " + Caller());
		}

		private static string Caller()
		{
			// Frame 0 is Caller, frame 1 is TraceIn or TraceOut, and frame 2 is the method that
			// called them.
			var method = new StackFrame(2).GetMethod();
			return method == null ? "?" : method.DeclaringType + "." + method.Name;
		}

		private void Write(object module, object level, string message)
		{
			if (!_bEnabled)
				return;
			// The finished line has the form "14:03:07.125 [12] Module TM/INFO text".
			string line = DateTime.Now.ToString("HH:mm:ss.fff") + " [" + System.Threading.Thread.CurrentThread.ManagedThreadId + "] "
				+ _strModule + " " + Name(module, typeof(TRACE_MODULE)) + "/" + Name(level, typeof(TRACE_LEVEL)) + " " + message;
			// A failed write is swallowed so that tracing never throws into the caller.
			try
			{
				lock (_Lock)
				{
					if (_strFile != null)
						File.AppendAllText(_strFile, line + Environment.NewLine);
					else
						Console.Error.WriteLine(line);
				}
			}
			catch (Exception)
			{
			}
		}

		private static string Name(object value, Type enumType)
		{
			if (value == null)
				return "";
			// A boxed int that matches a defined member prints its name: TRACE_LEVEL_FATAL is 3
			// and prints "ERROR". Enum values and other objects use ToString.
			if (value is int && Enum.IsDefined(enumType, value))
				return Enum.GetName(enumType, value);
			return value.ToString();
		}
	}
}
