// Stand-in for the maker's ActiveX GUI container (CWGUICONTAINER.*, e.g. CWGUICONTAINER.GalroNiaGUIContainer), which a
// frame hosts for a DTM function: it asks the DTM's ICWGUIConnector for the inner control, creates and hosts it, and
// shows what the DTM tells it through ICWGUIInformer (status parts, state, lock) and ICWGUILicense (licence banner).
// COM activation by ProgId/GUID does not exist on Mono: the inner control is the loaded managed Control type whose
// [ProgId] or [Guid] matches (or, without [ProgId], whose full name is the ProgId, as COM registration defaults it).
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CWBASEINTERFACESLib;

namespace Stubs
{
    public class GuiContainer : Form, ICWGUIInformer, ICWGUILicense
    {
        readonly ICWGUIConnector _connector;
        readonly string _invokeId;
        readonly bool _initialized;
        readonly StatusStrip _statusStrip = new StatusStrip();
        readonly ToolStripStatusLabel _lockLabel = new ToolStripStatusLabel { Visible = false, Text = "Locked" };
        readonly Label _banner = new Label { Dock = DockStyle.Top, Visible = false };

        public GuiContainer(ICWGUIConnector connector, string invokeId, string functionCall)
        {
            _connector = connector;
            _invokeId = invokeId;
            Text = "GUI container " + invokeId;
            _statusStrip.Items.Add(_lockLabel);
            Controls.Add(_banner);
            Controls.Add(_statusStrip);
            _initialized = connector.OnInit(invokeId, functionCall);
            if (!_initialized)
            {
                Error = "The DTM does not handle this function call";
                return;
            }
            ProgId = connector.GetInnerControlGUID(invokeId, functionCall);
            Type type = ProgId == null ? null : FindControlType(ProgId);
            if (type == null)
            {
                Error = "No control for '" + ProgId + "'";
                connector.OnError(invokeId, Error);
                return;
            }
            InnerControl = (Control)Activator.CreateInstance(type);
            ClientSize = new Size(InnerControl.Width, InnerControl.Height + _statusStrip.Height);
            InnerControl.Dock = DockStyle.Fill;
            Controls.Add(InnerControl);
            InnerControl.BringToFront();
            connector.OnInnerControlCreated(invokeId, InnerControl);
            connector.SetGuiInformer(invokeId, this);
        }

        public string ProgId { get; }
        public Control InnerControl { get; }
        public string Error { get; }
        public int State { get; private set; }
        public bool Locked { get; private set; }
        public string LicenseText => _banner.Visible ? _banner.Text : null;

        /// <summary>The text of status part <paramref name="part"/> (an FDT_STATUS_FIELD), or null.</summary>
        public string StatusText(int part) => _statusStrip.Items["part" + part]?.Text;

        public static Type FindControlType(string progIdOrGuid)
        {
            string id = progIdOrGuid.Trim('{', '}');
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                catch (Exception) { continue; }
                foreach (Type t in types)
                {
                    if (!typeof(Control).IsAssignableFrom(t) || t.IsAbstract) continue;
                    var progId = t.GetCustomAttribute<ProgIdAttribute>();
                    var guid = t.GetCustomAttribute<GuidAttribute>();
                    if (string.Equals(progId?.Value ?? t.FullName, id, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(guid?.Value, id, StringComparison.OrdinalIgnoreCase))
                        return t;
                }
            }
            return null;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (_initialized) _connector.OnPrepareToRelease(_invokeId);
            base.OnFormClosed(e);
        }

        void Ui(Action a)
        {
            if (IsHandleCreated && InvokeRequired) BeginInvoke(a);
            else a();
        }

        public void SetStatusPart(int part, int icon, string text) => Ui(() =>
        {
            ToolStripItem label = _statusStrip.Items["part" + part];
            if (label == null)
            {
                label = new ToolStripStatusLabel { Name = "part" + part };
                _statusStrip.Items.Add(label);
            }
            label.Text = text;
            label.ToolTipText = ((FDT_STATUS_ICON)icon).ToString();
        });

        public void OnStateChanged(int state) => Ui(() => State = state);

        public void SetLock(bool locked) => Ui(() =>
        {
            Locked = locked;
            _lockLabel.Visible = locked;
            if (InnerControl != null) InnerControl.Enabled = !locked;
        });

        public void SetCustomLock(byte red, byte green, byte blue, string imagePath, bool transparent) => Ui(() =>
        {
            _lockLabel.BackColor = Color.FromArgb(red, green, blue);
            _lockLabel.Image = File.Exists(imagePath) ? Image.FromFile(imagePath) : null;
        });

        public void SetLicenseStatus(bool show, int height, bool useExternBitmap, string imagePath, int textXPos, string text,
            byte fgRed, byte fgGreen, byte fgBlue, byte bgRed, byte bgGreen, byte bgBlue,
            string fontName, int fontHeight, bool bold, bool italic) => Ui(() =>
        {
            _banner.Visible = show;
            _banner.Height = height;
            _banner.Text = text;
            _banner.Padding = new Padding(textXPos, 0, 0, 0);
            _banner.ForeColor = Color.FromArgb(fgRed, fgGreen, fgBlue);
            _banner.BackColor = Color.FromArgb(bgRed, bgGreen, bgBlue);
            _banner.Image = useExternBitmap && File.Exists(imagePath) ? Image.FromFile(imagePath) : null;
            _banner.ImageAlign = ContentAlignment.MiddleLeft;
            if (fontHeight > 0)
                _banner.Font = new Font(fontName ?? Font.FontFamily.Name, fontHeight, (bold ? FontStyle.Bold : 0) | (italic ? FontStyle.Italic : 0), GraphicsUnit.Pixel);
        });
    }
}
