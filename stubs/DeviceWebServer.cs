// Stand-in for the CSPxx device's own web server, which the DTM (DDFDTFrameWorkComm/Main) and the
// device driver (CMethod) reach over HTTP: its configuration.xml, the online GUI page, the print
// (packed documentation) page, and the up/download of the device's parameter data with its status pages.
// An HttpListener on http://127.0.0.1:<port>/; the parameter data is the server's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// Simulates the device over an HttpListener on loopback: the constructor fixes the port
    /// (probing a free one for 0), and Start launches a background thread that hands each request
    /// to the thread pool, where Serve logs it and answers under one lock. The busy state advances
    /// only when a request arrives, in UpdatePhase once its duration has passed. GET
    /// status_download.xml while idle snapshots Data and enters Preparing for PreparationTime;
    /// afterwards upload.dat returns that snapshot once and goes back to idle, and at any other
    /// time it answers 409. POST download.dat while idle takes the multipart field "data", replaces
    /// Data, counts it and enters Processing for ProcessingTime. UploadBreaksAfter cuts the upload
    /// body short and aborts the response.
    /// </summary>
    public class DeviceWebServer : IDisposable
    {
        public const string ConfigurationUri = "configuration.xml", GuiUri = "index.html", DiagnosisUri = "diagnosis.html",
            PrintUri = "print.xml", StatusUri = "status.xml", PrepareUri = "status_download.xml",
            UploadUri = "upload.dat", DownloadUri = "download.dat";

        /// <summary>The device configuration as the device serves it (no XML declaration: the DTM parses it as a fragment).</summary>
        public const string DefaultConfiguration =
            "<Configuration xmlns=\"http://www.zenbefen.biz/2009/DeviceConfiguration\"><Functions>" +
            "<StandardFunction FDTApplicationId=\"fdtOnlineParameterize\" name=\"Online parameterization\" functionId=\"2\" guiURI=\"" + GuiUri +
            "\" printURI=\"" + PrintUri + "\" resizable=\"true\" help=\"Device web pages\"><Status enabled=\"true\"/></StandardFunction>" +
            "<Function label=\"Diagnosis\" name=\"Diagnosis\" functionId=\"0x100\" guiURI=\"" + DiagnosisUri + "\" resizable=\"false\">" +
            "<Status enabled=\"true\" checked=\"false\" hidden=\"false\" separator=\"true\"/></Function></Functions>" +
            "<DataExchange uploadURI=\"" + UploadUri + "\" downloadURI=\"" + DownloadUri + "\"/></Configuration>";

        enum Phase { Idle, Preparing, Ready, Processing }

        readonly HttpListener _listener = new HttpListener();
        readonly object _lock = new object();
        readonly List<string> _requests = new List<string>();
        Thread _thread;
        Phase _phase = Phase.Idle;
        DateTime _until, _since;
        byte[] _data, _prepared;

        /// <param name="port">0: a free port is chosen.</param>
        public DeviceWebServer(int port = 0, byte[] data = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _data = data ?? Encoding.ASCII.GetBytes("CSPxx parameter set");
            _listener.Prefixes.Add(UrlBase);
        }

        public int Port { get; }
        public string UrlBase => "http://127.0.0.1:" + Port + "/";
        /// <summary>Served as configuration.xml; null: not found.</summary>
        public string Configuration { get; set; } = DefaultConfiguration;
        public string Tag { get; set; } = "CSPxx";
        public string Location { get; set; } = "";
        /// <summary>How long the upload preparation and the processing of a download keep the device busy.</summary>
        public TimeSpan PreparationTime { get; set; }
        public TimeSpan ProcessingTime { get; set; }
        public int DownloadCount { get; private set; }
        /// <summary>Bytes of the upload data that the device sends before its connection breaks; -1: all of them.</summary>
        public int UploadBreaksAfter { get; set; } = -1;
        /// <summary>The device's parameter data: served by the upload URI, replaced by a download.</summary>
        public byte[] Data { get { lock (_lock) return _data; } set { lock (_lock) _data = value; } }
        /// <summary>"METHOD path" of every request so far.</summary>
        public string[] Requests { get { lock (_lock) return _requests.ToArray(); } }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "DeviceWebServer" };
            _thread.Start();
        }

        public void Stop() { if (_listener.IsListening) _listener.Stop(); }

        public void Dispose() { Stop(); _listener.Close(); }

        void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath.TrimStart('/');
            int code = 200;
            string type = "text/xml";
            byte[] body;
            lock (_lock)
            {
                _requests.Add(req.HttpMethod + " " + path);
                UpdatePhase();
                if (req.HttpMethod == "POST" && path == DownloadUri)
                {
                    byte[] data = _phase == Phase.Idle ? FormField(req, "data") : null;
                    if (data != null)
                    {
                        _data = data;
                        DownloadCount++;
                        Enter(Phase.Processing, ProcessingTime);
                    }
                    code = data != null ? 200 : _phase == Phase.Idle ? 400 : 409;
                    body = Text(code == 200 ? "OK" : code == 400 ? "field data missing" : "device busy");
                    type = "text/plain";
                }
                else if (req.HttpMethod != "GET")
                    body = Text("method not allowed", out code, 405);
                else if (path == StatusUri)
                    body = Text(StatusXml());
                else if (path == PrepareUri)
                {
                    if (_phase == Phase.Idle)
                    {
                        _prepared = _data;
                        Enter(Phase.Preparing, PreparationTime);
                        UpdatePhase();
                    }
                    body = Text(StatusXml());
                }
                else if (path == UploadUri)
                {
                    body = _phase == Phase.Ready ? _prepared : Text("upload not prepared", out code, 409);
                    type = "application/octet-stream";
                    if (code == 200) _phase = Phase.Idle;
                }
                else if (path == ConfigurationUri && Configuration != null)
                    body = Text(Configuration);
                else if (path == PrintUri)
                    body = Text(Documentation());
                else if (path == GuiUri || path == DiagnosisUri)
                {
                    body = Text("<html><head><title>" + Tag + "</title></head><body><h1>" + Tag + (path == GuiUri ? " online parameterization" : " diagnosis") +
                        "</h1><p>Parameter data: " + _data.Length + " byte</p></body></html>");
                    type = "text/html";
                }
                else
                    body = Text("not found", out code, 404);
            }
            try
            {
                var resp = ctx.Response;
                resp.StatusCode = code;
                resp.ContentType = type;
                resp.KeepAlive = false;
                resp.ContentLength64 = body.Length;
                int sent = path == UploadUri && code == 200 && UploadBreaksAfter >= 0 ? Math.Min(UploadBreaksAfter, body.Length) : body.Length;
                resp.OutputStream.Write(body, 0, sent);
                if (sent < body.Length) resp.Abort(); else resp.Close();
            }
            catch (Exception) { }
        }

        static byte[] Text(string s) => Encoding.UTF8.GetBytes(s);

        static byte[] Text(string s, out int code, int value) { code = value; return Text(s); }

        void Enter(Phase phase, TimeSpan duration) { _phase = phase; _since = DateTime.Now; _until = _since + duration; }

        void UpdatePhase()
        {
            if (DateTime.Now < _until) return;
            if (_phase == Phase.Preparing) _phase = Phase.Ready;
            else if (_phase == Phase.Processing) _phase = Phase.Idle;
        }

        /// <summary>code 0 idle, 1 upload data ready, 2 busy (preparing an upload or processing a download).</summary>
        string StatusXml()
        {
            if (_phase == Phase.Idle) return "<Status code=\"0\"/>";
            double total = (_until - _since).TotalMilliseconds;
            int progress = _phase == Phase.Ready || total <= 0 ? 100 : Math.Min(99, (int)((DateTime.Now - _since).TotalMilliseconds * 100 / total));
            return "<Status code=\"" + (_phase == Phase.Ready ? 1 : 2) + "\"><DataExchangeStatus progress=\"" + progress + "\"/></Status>";
        }

        /// <summary>The packed documentation (CM44DocumentationSchema.xsd) of the device's current data.</summary>
        string Documentation()
        {
            var s = new StringBuilder("<FDT title=\"" + Esc(Tag) + "\"><VersionInformation name=\"CSPxx\" vendor=\"ZenbeFen\" version=\"1.0\" date=\"2019-03-14\"/>" +
                "<Config ValueLabel=\"Value \" MatrixSeparator=\".\"/><T n=\"" + Esc(Tag) + "\">");
            s.Append("<P n=\"Device tag\">" + Esc(Tag) + "</P><P n=\"Parameter data size\" u=\"byte\">" + _data.Length + "</P>");
            s.Append(Location.Length == 0 ? "<P n=\"Location\"/>" : "<P n=\"Location\">" + Esc(Location) + "</P>");
            if (_data.Length > 0)
            {
                var items = new StringBuilder();
                foreach (byte b in _data) items.Append("<I>" + b.ToString("X2") + "</I>");
                s.Append("<T n=\"Parameter data\"><V u=\"hex\">" + items + "</V></T>");
                s.Append("<T n=\"Parameter data, 8 per row\"><M w=\"8\" u=\"hex\">" + items + "</M></T>");
                s.Append("<DT>" + BitConverter.ToString(_data).Replace("-", "") + "</DT>");
            }
            return s.Append("</T></FDT>").ToString();
        }

        static string Esc(string s) => System.Security.SecurityElement.Escape(s);

        /// <summary>The content of the multipart/form-data field <paramref name="name"/>, or null.</summary>
        static byte[] FormField(HttpListenerRequest req, string name)
        {
            string ct = req.ContentType ?? "";
            int i = ct.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (i < 0) return null;
            byte[] delim = Encoding.ASCII.GetBytes("--" + ct.Substring(i + 9).Trim('"', ' '));
            var ms = new MemoryStream();
            req.InputStream.CopyTo(ms);
            byte[] body = ms.ToArray();
            for (int p = IndexOf(body, delim, 0); p >= 0;)
            {
                int start = p + delim.Length + 2, next = IndexOf(body, delim, start);
                if (next < 0) break;
                int head = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (head >= 0 && head < next && Encoding.ASCII.GetString(body, start, head - start).Contains("name=\"" + name + "\""))
                {
                    byte[] value = new byte[next - 2 - (head + 4)];
                    Array.Copy(body, head + 4, value, 0, value.Length);
                    return value;
                }
                p = next;
            }
            return null;
        }

        static int IndexOf(byte[] a, byte[] b, int from)
        {
            for (int i = from; i <= a.Length - b.Length; i++)
            {
                int j = 0;
                while (j < b.Length && a[i + j] == b[j]) j++;
                if (j == b.Length) return i;
            }
            return -1;
        }
    }
}
