// The frame's part of the example: the FDT frame interfaces the DTM calls back on. It prints what the DTM sends,
// answers as an unattended frame would and lets the driving sequence wait (bounded) for the DTM's events.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Jigfdt.Fdt100;

namespace Example
{
	class Frame : IFdtContainer, IDtmEvents, IFdtDialog, IFdtActiveX, IDtmAuditTrailEvents
	{
		readonly string _schemaPath;
		readonly List<string> _events = new List<string>();

		public Frame(string schemaPath) { _schemaPath = schemaPath; }

		/// <summary>Prints one line of what the DTM sent.</summary>
		void Log(string systemTag, string text, bool remember = true)
		{
			Console.WriteLine("    [frame] " + (systemTag != null ? systemTag + ": " : "") + text);
			if (remember) lock (_events) _events.Add(text);
		}

		/// <summary>Waits up to <paramref name="ms"/> for an event starting with <paramref name="prefix"/> (and takes it); the GUI thread keeps running.</summary>
		public string WaitFor(string prefix, int ms)
		{
			for (DateTime end = DateTime.Now.AddMilliseconds(ms); ; Thread.Sleep(20))
			{
				lock (_events)
				{
					int i = _events.FindIndex(e => e.StartsWith(prefix));
					if (i >= 0) { string e = _events[i]; _events.RemoveRange(0, i + 1); return e; }
				}
				if (DateTime.Now > end) return null;
				Application.DoEvents();
			}
		}

		public static string Short(string xml) => xml == null ? "(null)" : xml.Length > 300 ? xml.Substring(0, 300) + " ..." : xml;

		// IFdtContainer
		public string GetXmlSchemaPath() => _schemaPath;
		public bool LockDataSet(string systemTag) { Log(systemTag, "LockDataSet"); return true; }
		public bool UnlockDataSet(string systemTag) { Log(systemTag, "UnlockDataSet"); return true; }
		public bool SaveRequest(string systemTag) { Log(systemTag, "SaveRequest"); return true; }

		// IDtmEvents
		public void OnApplicationClosed(string invokeId) => Log(null, "ApplicationClosed " + invokeId);
		public void OnFunctionChanged(string systemTag) => Log(systemTag, "FunctionChanged");
		public void OnOnlineStateChanged(string systemTag, bool online) => Log(systemTag, "OnlineStateChanged " + (online ? "online" : "offline"));
		public void OnScanResponse(string invokeId, string response) => Log(null, "ScanResponse " + Short(response));
		public void OnErrorMessage(string systemTag, string errorMessage) => Log(systemTag, "ErrorMessage " + errorMessage);
		public void OnProgress(string systemTag, string title, short percent, bool show) => Log(systemTag, "Progress " + title + " " + percent + "%" + (show ? "" : " (hidden)"), false);
		public void OnPrint(string systemTag, string functionCall) => Log(systemTag, "Print " + Short(functionCall));
		public void OnInvokedFunctionFinished(string invokeId, bool success) => Log(null, "InvokedFunctionFinished " + invokeId + " " + success);
		public void OnUploadFinished(string invokeId, bool success) => Log(null, "UploadFinished " + invokeId + " " + success);
		public void OnDownloadFinished(string invokeId, bool success) => Log(null, "DownloadFinished " + invokeId + " " + success);
		public void OnParameterChanged(string systemTag, string parameters) => Log(systemTag, "ParameterChanged " + Short(parameters));
		public void OnPreparedToRelease(string systemTag) => Log(systemTag, "PreparedToRelease");
		public void OnPreparedToReleaseCommunication(string systemTag) => Log(systemTag, "PreparedToReleaseCommunication");

		// IFdtDialog: no one to ask, so the message's default button is the answer
		public string UserDialog(string systemTag, string xmlDocument)
		{
			string answer = "buttonOk", text = Short(xmlDocument);
			try
			{
				var doc = new XmlDocument { XmlResolver = null };
				doc.LoadXml(xmlDocument);
				var message = (XmlElement)doc.DocumentElement.FirstChild;
				if (message.HasAttribute("messageDefault")) answer = message.GetAttribute("messageDefault");
				text = "'" + message.GetAttribute("title") + "': ";
				foreach (XmlElement line in message.GetElementsByTagName("TextLine", message.NamespaceURI))
					text += line.GetAttribute("string", "x-schema:FDTDataTypesSchema.xml") + " ";
			}
			catch (Exception) { }
			Log(systemTag, "UserDialog " + text + "-> answered " + answer);
			return "<FDT xmlns=\"x-schema:FDTUserMessageSchema.xml\"><FDTUserMessage resultStatus=\"ok\" resultMessage=\"" + answer + "\"/></FDT>";
		}

		// IFdtActiveX: this frame opens GUIs only when its user (the driving sequence) asks
		public bool OpenActiveXControlRequest(string systemTag, string functionCall) { Log(systemTag, "OpenActiveXControlRequest " + Short(functionCall)); return false; }
		public void CloseActiveXControlRequest(string invokeId) => Log(null, "CloseActiveXControlRequest " + invokeId);

		// IDtmAuditTrailEvents
		public void OnAuditTrailEvent(string systemTag, string xmlDocument) => Log(systemTag, "AuditTrailEvent " + Short(xmlDocument));
		public bool OnStartTransaction(string systemTag) { Log(systemTag, "AuditTrail StartTransaction"); return true; }
		public bool OnEndTransaction(string systemTag) { Log(systemTag, "AuditTrail EndTransaction"); return true; }
	}
}
