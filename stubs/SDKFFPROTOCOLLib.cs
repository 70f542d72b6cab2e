// Stands in for the FF protocol type library (SDKFFPROTOCOLLib): 003 imports it but uses none of its types.
namespace SDKFFPROTOCOLLib { }
