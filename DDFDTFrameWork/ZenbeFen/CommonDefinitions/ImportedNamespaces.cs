// Namespaces DDFDTFrameWorkMain imports but takes nothing from; declared empty so that those using lines resolve.
namespace ZenbeFen.CommonDefinitions { }
namespace Variables { }
