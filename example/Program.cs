// The example FDT frame: creates DDFDTFrameWorkMain as a frame does and drives it through its life cycle against the
// stand-ins of stubs/ (HART device, communication DTM, device web server, GUI container), printing each result.
// Usage: DDFDTFrameWork.Example.exe [tag [slaveAddress [ipAddress [port [parameterDocument]]]]]
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using DDFDTFrameWork;
using Jigfdt.COMInterop;
using Jigfdt.Fdt100;
using Stubs;
using ZenbeFen.BaseDefinitions;

namespace Example
{
	/// <summary>
	/// Runs each call a frame makes on the DTM as a numbered Step, in the order shown. A failing
	/// step is counted but the later steps still run. The exit code is 0 only when every step
	/// returned true, 1 when a step failed or the web server could not start, and 2 on bad
	/// arguments.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// The second instance, loaded from the saved stream, gets this tag with "_copy" appended,
		/// so the frame's log lines of the two instances differ.
		/// </summary>
		const string SystemTag = "CSPxx_1";
		/// <summary>
		/// Milliseconds that each wait for a frame event or a web request may take; a wait that
		/// runs out gives null, which fails its step instead of blocking it.
		/// </summary>
		const int Wait = 15000;
		/// <summary>
		/// The step count is raised before each title is printed, so the summary's "of N steps"
		/// counts every step run, failed ones included.
		/// </summary>
		static int _step, _failed;

		/// <summary>
		/// WinForms controls such as the GUI container and the Application.DoEvents pumping below
		/// are meant to run on a single-threaded apartment thread.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			string tag = args.Length > 0 ? args[0] : "CSPxx_TAG";
			string address = args.Length > 1 ? args[1] : "0";
			string ip = args.Length > 2 ? args[2] : "127.0.0.1";
			int port = 0;
			string parameterFile = args.Length > 4 ? args[4] : null;
			// Rejects more than five arguments, a port that is not an int, and a slave address
			// that is not a byte (for example "300" or "-1"). The port is parsed only when given
			// and otherwise stays 0, which the usage text calls any free port.
			if (args.Length > 5 || args.Length > 3 && !int.TryParse(args[3], out port) || args.Length > 1 && !byte.TryParse(address, out _))
			{
				Console.WriteLine("usage: DDFDTFrameWork.Example.exe [tag [slaveAddress [ipAddress [port (0: any free one) [parameterDocument]]]]]");
				return 2;
			}

			var device = new HartDevice { LongTag = tag };
			var web = new DeviceWebServer(port) { Tag = tag };
			try { web.Start(); }
			catch (Exception e) { Console.WriteLine("The device web server stand-in cannot serve on 127.0.0.1:" + port + ": " + e.Message); return 1; }
			// The ip argument only goes into the parameter document that SetParameters sends; the
			// web server itself always listens on the loopback address.
			Console.WriteLine("Device web server stand-in: " + web.UrlBase + (ip != "127.0.0.1" ? "  (the device at " + ip + " is not contacted: its stand-in serves on 127.0.0.1)" : ""));
			// the parent communication DTM: a CDI channel whose connect response names the web server
			var comm = new CommunicationDtm(device, "127.0.0.1", web.Port) { SupportedProtocols = new[] { CommunicationDtm.CdiProtocolId } };

			// Declared outside the steps so that all lambdas share them. If the first step fails
			// they stay null, and later steps that use them fail through the exception Step
			// catches.
			DDFDTFrameWorkMain dtm = null;
			Frame frame = null;
			string deviceType = null, parameters = null;
			// Receives the bytes Save writes and is read back by the Load step.
			var stream = new ComStream();

			// The title reads the class's ProgIdAttribute by reflection, so it shows the name
			// under which COM registers the class. The frame gets the DTM's data folder as the
			// schema path it returns from GetXmlSchemaPath.
			Step("Create DDFDTFrameWorkMain (as the frame creates the COM class " + ((ProgIdAttribute)typeof(DDFDTFrameWorkMain).GetCustomAttributes(typeof(ProgIdAttribute), false)[0]).Value + ")", () =>
			{
				dtm = new DDFDTFrameWorkMain();
				frame = new Frame(dtm.DtmDataPath);
				Console.WriteLine("    data folder: " + dtm.DtmDataPath);
				return true;
			});
			// IPersistStreamInit.InitNew comes before Environment, as for a new instance; the
			// second instance below uses Load in its place.
			Step("IPersistStreamInit.InitNew", () => { dtm.InitNew(); return true; });
			Step("IDtm.Environment(\"" + SystemTag + "\", frame)", () => dtm.Environment(SystemTag, frame));
			Step("IDtmInformation.GetInformation", () =>
			{
				var doc = Load(dtm.GetInformation());
				foreach (XmlElement t in doc.GetElementsByTagName("DtmDeviceType", "x-schema:FDTDataTypesSchema.xml"))
				{
					var v = (XmlElement)t.GetElementsByTagName("VersionInformation", "x-schema:FDTDataTypesSchema.xml")[0];
					Console.WriteLine("    device type: " + v?.GetAttribute("name") + ", vendor " + v?.GetAttribute("vendor") + ", version " + v?.GetAttribute("version"));
					// Only the first DtmDeviceType is kept, wrapped in a DTMInitSchema document
					// for IDtm.InitNew; every type is still printed, and the step fails if there
					// is none.
					deviceType = deviceType ?? "<FDT xmlns=\"x-schema:DTMInitSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">" + t.OuterXml + "</FDT>";
				}
				return deviceType != null;
			});
			Step("IDtm.InitNew(device type)", () => dtm.InitNew(deviceType));
			Step("IDtm.Config(user information)", () => dtm.Config(UserInformation));
			// 1033 is the Windows locale identifier of US English.
			Step("IDtm.SetLanguage(1033)", () => dtm.SetLanguage(1033));
			Step("IDtm.GetFunctions", () => ShowFunctions(dtm.GetFunctions("<FDT xmlns=\"x-schema:FDTOperationPhaseSchema.xml\" operationPhase=\"engineering\"/>")));
			Step("IDtmParameter.GetParameters", () =>
			{
				// Kept as the base document that UserParameters edits in the next step.
				parameters = dtm.GetParameters("FDT");
				var p = new XmlParameters(parameters, null, "", "");
				Console.WriteLine("    tag '" + p.FDTTag + "', slave address '" + p.SlaveAddress + "'");
				return p.Validate();
			});
			Step("IDtmParameter.SetParameters (" + (parameterFile != null ? "document " + parameterFile : "tag " + tag + ", slave address " + address + ", IP " + ip + ":" + web.Port) + ")", () =>
			{
				// A parameter document named on the command line is sent as it is; otherwise the
				// current parameters get the tag, address and TCP/IP address of the arguments.
				string doc = parameterFile != null ? File.ReadAllText(parameterFile) : UserParameters(parameters, tag, address, ip, web.Port);
				bool ok = dtm.SetParameters("FDT", doc);
				// Read back to show what the DTM kept, rather than what was sent.
				var p = new XmlParameters(dtm.GetParameters("FDT"), null, "", "");
				Console.WriteLine("    now: tag '" + p.FDTTag + "', slave address '" + p.SlaveAddress + "', TCP/IP address " + p.GetParameter("var_ip_address") + ":" + p.GetParameter("var_ip_port"));
				return ok;
			});
			Step("IPersistStreamInit.Save", () =>
			{
				// The second argument is IPersistStreamInit's clear-dirty flag. The wait for
				// UnlockDataSet does not decide the step; only a non-empty stream does.
				dtm.Save(stream, true);
				frame.WaitFor("UnlockDataSet", Wait);
				Console.WriteLine("    " + stream.Data.Length + " bytes");
				return stream.Data.Length > 0;
			});
			Step("IPersistStreamInit.Load into a second instance", () =>
			{
				var second = new DDFDTFrameWorkMain();
				// Save leaves the position at the end of the data, so without this Load would read
				// nothing.
				stream.Data.Position = 0;
				second.Load(stream);
				bool ok = second.Environment(SystemTag + "_copy", frame) && second.Config(UserInformation);
				var p = new XmlParameters(second.GetParameters("FDT"), null, "", "");
				Console.WriteLine("    second instance: tag '" + p.FDTTag + "', slave address '" + p.SlaveAddress + "'");
				// The non-short-circuit & makes PrepareToRelease run even when Environment or
				// Config failed, so the second instance is always released. Because & binds
				// tighter than &&, the wait for PreparedToRelease runs only when all three calls
				// succeeded.
				return ok & second.PrepareToRelease() && frame.WaitFor("PreparedToRelease", Wait) != null;
			});
			Step("IDtm.SetCommunication(communication DTM stand-in) and going online", () =>
			{
				bool ok = dtm.SetCommunication(comm);
				// WaitFor drops every logged event up to its match, so the waits must follow the
				// order in which the DTM raises the events. A FunctionChanged logged before the
				// online event would be discarded here, and the later wait would run out. The &=
				// operator still evaluates each wait after an earlier failure.
				ok &= frame.WaitFor("OnlineStateChanged online", Wait) != null;
				// online initialization: the DTM fetches configuration.xml from the device's web server
				for (DateTime end = DateTime.Now.AddMilliseconds(Wait); DateTime.Now < end && Array.IndexOf(web.Requests, "GET " + DeviceWebServer.ConfigurationUri) < 0; System.Threading.Thread.Sleep(20)) Application.DoEvents();
				ok &= frame.WaitFor("FunctionChanged", Wait) != null;
				Console.WriteLine("    web server requests: " + string.Join(", ", web.Requests));
				Console.WriteLine("    HART transactions with the device: " + device.TransactionCount);
				// The step passes only if the configuration request reached the web server, not
				// just on the events.
				return ok && Array.IndexOf(web.Requests, "GET " + DeviceWebServer.ConfigurationUri) >= 0;
			});
			// Same engineering query as before going online, now after the device's configuration
			// was fetched.
			Step("IDtm.GetFunctions (online, from the device's configuration.xml)", () => ShowFunctions(dtm.GetFunctions("<FDT xmlns=\"x-schema:FDTOperationPhaseSchema.xml\" operationPhase=\"engineering\"/>")));
			Step("IDtmOnlineParameter.UploadRequest", () =>
				dtm.UploadRequest("upload1", "") && frame.WaitFor("UploadFinished", Wait) == "UploadFinished upload1 True");
			Step("IDtmOnlineParameter.DownloadRequest", () =>
			{
				// Counting downloads before and after proves that the device received data, not
				// only that the DTM reported success.
				int before = web.DownloadCount;
				bool ok = dtm.DownloadRequest("download1", "") && frame.WaitFor("DownloadFinished", Wait) == "DownloadFinished download1 True";
				Console.WriteLine("    downloads the device received: " + (web.DownloadCount - before));
				return ok && web.DownloadCount > before;
			});
			Step("IDtmDocumentation.GetDocumentation(function 2)", () =>
			{
				string doc = dtm.GetDocumentation(FunctionCall(2));
				Console.WriteLine("    " + Frame.Short(doc));
				if (string.IsNullOrEmpty(doc)) return false;
				XmlElement root = Load(doc).DocumentElement;
				Console.WriteLine("    title '" + root.GetAttribute("title") + "', " + root.SelectNodes("//*").Count + " elements, " + doc.Length + " characters");
				return root.NamespaceURI == "x-schema:DTMDocumentationSchema.xml";
			});
			Step("Open the GUI of function 2", () => ShowGui(dtm, 2));
			Step("Open the GUI of the About function (20002)", () => ShowGui(dtm, 20002));
			Step("Going offline: PrepareToReleaseCommunication, ReleaseCommunication", () =>
			{
				bool ok = dtm.PrepareToReleaseCommunication() && frame.WaitFor("PreparedToReleaseCommunication", Wait) != null;
				// The & makes ReleaseCommunication run even if the preparation or its wait failed,
				// so the connection is always released.
				return ok & dtm.ReleaseCommunication();
			});
			Step("IDtm.PrepareToRelease", () => dtm.PrepareToRelease() && frame.WaitFor("PreparedToRelease", Wait) != null);

			Console.WriteLine("HART transactions with the device: " + device.TransactionCount);
			// Stops the web server before the summary; the exit code depends only on the
			// failed-step count.
			web.Dispose();
			Console.WriteLine();
			Console.WriteLine(_failed == 0 ? "All " + _step + " steps worked." : _failed + " of " + _step + " steps failed.");
			return _failed == 0 ? 0 : 1;
		}

		/// <summary>
		/// Sent by Config to both instances: a planning engineer with administrator rights.
		/// </summary>
		const string UserInformation = "<FDT xmlns=\"x-schema:FDTUserInformationSchema.xml\"><FDTUserInformation userName=\"example\" userLevel=\"planningEngineer\" administrator=\"1\"/></FDT>";

		/// <summary>
		/// The full exception text is printed and counts as a failure, so one throwing step does
		/// not stop the sequence.
		/// </summary>
		static void Step(string title, Func<bool> run)
		{
			Console.WriteLine();
			Console.WriteLine("== " + ++_step + ". " + title);
			bool ok;
			try { ok = run(); }
			catch (Exception e) { Console.WriteLine("    " + e); ok = false; }
			Console.WriteLine(ok ? "    -> ok" : "    -> FAILED");
			if (!ok) _failed++;
		}

		static XmlDocument Load(string xml)
		{
			// With no resolver, parsing fetches nothing external; the x-schema namespaces stay
			// plain names.
			var doc = new XmlDocument { XmlResolver = null };
			doc.LoadXml(xml);
			return doc;
		}

		/// <summary>
		/// For example, FunctionCall(2) gives an FDTFunctionCall element with func:functionId="2"
		/// inside a DTMFunctionCallSchema document.
		/// </summary>
		static string FunctionCall(int functionId) => "<FDT xmlns=\"x-schema:DTMFunctionCallSchema.xml\" xmlns:func=\"x-schema:FDTFunctionCallSchema.xml\">"
			+ "<FDTFunctionCall func:functionId=\"" + functionId + "\"/></FDT>";

		static bool ShowFunctions(string functions)
		{
			int n = 0;
			// Every element with a functionId attribute counts, however deep it sits. The label
			// attribute is shown, or else the element's fdt:name.
			foreach (XmlElement f in Load(functions).SelectNodes("//*[@functionId]"))
			{
				n++;
				var status = (XmlElement)f.GetElementsByTagName("Status", f.NamespaceURI)[0];
				var appId = (XmlElement)f.GetElementsByTagName("ApplicationId", "x-schema:FDTApplicationIdSchema.xml")[0];
				Console.WriteLine("    " + f.LocalName + " " + f.GetAttribute("functionId") + " '" + (f.HasAttribute("label") ? f.GetAttribute("label") : f.GetAttribute("name", "x-schema:FDTDataTypesSchema.xml")) + "'"
					+ (appId != null ? " " + appId.GetAttribute("applicationId") : "") + (status?.GetAttribute("enabled") == "1" ? "" : " (disabled)") + (status?.GetAttribute("hidden") == "1" ? " (hidden)" : ""));
			}
			// An empty function list fails the step.
			return n > 0;
		}

		/// <summary>The DTM's parameter document with the user's tag, slave address and TCP/IP address.</summary>
		static string UserParameters(string parameters, string tag, string address, string ip, int port)
		{
			var p = new XmlParameters(parameters, null, "", "");
			p.FDTTag = tag;
			p.SlaveAddress = address;
			XmlDocument doc = p.XmlDocument;
			var bus = (XmlElement)doc.GetElementsByTagName("BusInformation", "x-schema:DTMParameterSchema.xml")[0];
			// The ip and port arguments are applied only to the first BusInformation, and only
			// when it has no TCPIPAddress yet; an existing address is kept. Without
			// BusInformation, no address is added.
			if (bus != null && bus.GetElementsByTagName("TCPIPAddress").Count == 0)
			{
				XmlElement user = doc.CreateElement("UserDefinedBus", "x-schema:DTMParameterSchema.xml"), tcp = doc.CreateElement("TCPIPAddress");
				tcp.SetAttribute("ipAddress", ip);
				tcp.SetAttribute("port", port.ToString());
				bus.AppendChild(user).AppendChild(tcp);
			}
			return doc.OuterXml;
		}

		/// <summary>
		/// Depth first: a control's text comes before its children's. Blank texts are skipped, but
		/// their children are still visited. "a\r\nb" yields "a | b".
		/// </summary>
		static System.Collections.Generic.IEnumerable<string> Texts(Control c)
		{
			foreach (Control child in c.Controls)
			{
				if (!string.IsNullOrWhiteSpace(child.Text)) yield return child.Text.Replace("\r", "").Replace("\n", " | ");
				foreach (string t in Texts(child)) yield return t;
			}
		}

		/// <summary>Opens the GUI of a function as the frame does: the container the DTM names, connected through the DTM's GUI connector; shown briefly, then closed.</summary>
		static bool ShowGui(DDFDTFrameWorkMain dtm, int functionId)
		{
			// The invoke ID names the GUI by its function, e.g. "gui2".
			string call = FunctionCall(functionId), invokeId = "gui" + functionId;
			string progId = dtm.GetActiveXProgId(call);
			Console.WriteLine("    GUI container the DTM names: ProgId '" + progId + "', GUID '" + dtm.GetActiveXGuid(call) + "' (the stand-in GuiContainer hosts it)");
			// An empty ProgId means the DTM names no container, so no form is created.
			if (progId == "") return false;
			// The using block disposes the form on every return path, the early error return
			// included.
			using (var form = new GuiContainer(dtm.GetGuiConnector(), invokeId, call))
			{
				// A non-null Error fails the step after it is printed.
				if (form.Error != null) { Console.WriteLine("    " + form.Error); return false; }
				form.Show();
				// Pumping messages for a second lets the form and its inner control handle their
				// messages while shown; Thread.Sleep alone would keep them from running.
				for (DateTime end = DateTime.Now.AddSeconds(1); DateTime.Now < end; System.Threading.Thread.Sleep(20)) Application.DoEvents();
				Console.WriteLine("    inner control " + form.ProgId + ": " + form.InnerControl.GetType().FullName + ", shown " + form.Visible
					+ (form.StatusText(0) != null ? ", status '" + form.StatusText(0) + "'" : ""));
				foreach (string text in Texts(form.InnerControl)) Console.WriteLine("    shows: " + text);
				form.Close();
				return true;
			}
		}
	}

	/// <summary>The COM stream the frame persists the DTM into.</summary>
	class ComStream : UCOMIStream
	{
		/// <summary>
		/// Everything Save writes stays in this MemoryStream until Load reads it after its position
		/// is reset.
		/// </summary>
		public readonly MemoryStream Data = new MemoryStream();

		public void Read(byte[] pv, int cb, IntPtr pcbRead) => Data.Read(pv, 0, cb);
		public void Write(byte[] pv, int cb, IntPtr pcbWritten) => Data.Write(pv, 0, cb);
		/// <summary>
		/// COM's seek origins 0, 1 and 2 (set, current, end) have the same values as SeekOrigin's
		/// Begin, Current and End, so the cast maps them directly.
		/// </summary>
		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) => Data.Seek(dlibMove, (SeekOrigin)dwOrigin);
		public void SetSize(long libNewSize) => Data.SetLength(libNewSize);
		public void CopyTo(UCOMIStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();
		/// <summary>
		/// Commit and Revert do nothing, and the region locks lock nothing; the data lives in
		/// memory only.
		/// </summary>
		public void Commit(int grfCommitFlags) { }
		public void Revert() { }
		public void LockRegion(long libOffset, long cb, int dwLockType) { }
		public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
		/// <summary>
		/// Only the size is filled in; the other STATSTG fields keep their defaults.
		/// </summary>
		public void Stat(out STATSTG pstatstg, int grfStatFlag) => pstatstg = new STATSTG { cbSize = Data.Length };
		public void Clone(out UCOMIStream ppstm) => throw new NotSupportedException();
	}
}
