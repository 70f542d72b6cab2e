// Stand-in for the maker's GUI-container COM type library (CWBASEINTERFACESLib): the interfaces
// through which an ActiveX GUI container and the DTM talk, and the status-bar enums of the container.
namespace CWBASEINTERFACESLib
{
    public enum FDT_STATUS_FIELD
    {
        FDT_MESSAGE = 0,
        FDT_COMMUNICATION = 1,
        FDT_ONLINE_OFFLINE_STATE = 2
    }

    public enum FDT_STATUS_ICON
    {
        FDT_CONN_CONNECTING = 0,
        FDT_CONN_CONNECTED = 1,
        FDT_CONN_DISCONNECTING = 2,
        FDT_CONN_DISCONNECTED = 3,
        FDT_ONLINE_OFFLINE_OFFLINE = 4,
        FDT_ONLINE_OFFLINE_ONLINE = 5,
        FDT_COM_OFFLINE = 6
    }

    public interface ICWGUIInformer
    {
        void SetStatusPart(int part, int icon, string text);
        void OnStateChanged(int state);
        void SetLock(bool locked);
        void SetCustomLock(byte red, byte green, byte blue, string imagePath, bool transparent);
    }

    public interface ICWGUILicense
    {
        void SetLicenseStatus(bool show, int height, bool useExternBitmap, string imagePath, int textXPos, string text,
            byte fgRed, byte fgGreen, byte fgBlue, byte bgRed, byte bgGreen, byte bgBlue,
            string fontName, int fontHeight, bool bold, bool italic);
    }

    public interface ICWGUIConnector
    {
        bool OnInit(string invokeId, string functionCall);
        string GetInnerControlGUID(string invokeId, string functionCall);
        void OnInnerControlCreated(string invokeId, object innerControl);
        bool OnPrepareToRelease(string invokeId);
        void OnError(string invokeId, string error);
        void SetGuiInformer(string invokeId, ICWGUIInformer informer);
    }

    public interface ICWGUIConnector2 : ICWGUIConnector { }

    public interface ICWGUIConnProvider { ICWGUIConnector GetGuiConnector(); }
}
