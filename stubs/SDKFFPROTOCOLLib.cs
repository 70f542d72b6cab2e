// Stand-in for the DD-SDK Foundation Fieldbus H1 protocol type library (SDKFFPROTOCOLLib): 003 names it in a using
// directive and uses nothing of it.
namespace SDKFFPROTOCOLLib { }
