// Stand-in for the aximp wrapper of Internet Explorer's WebBrowser ActiveX (AxSHDocVw), which
// neither Linux nor NuGet has: a plain WinForms control that shows the address it is told to
// navigate to.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxSHDocVw
{
    public class AxWebBrowser : Label, ISupportInitialize
    {
        public AxHost.State OcxState { get; set; }

        public string LocationURL { get { return Text; } }

        public void Navigate(string url) { Text = url; }

        public void BeginInit() { }

        public void EndInit() { }
    }
}
