// Namespaces the framework files import but take nothing from; declared empty so that those using lines resolve.
namespace ZenbeFen.Base { }
namespace ZenbeFen.Configuration { }
namespace ZenbeFen.DefinitionLoader { }
namespace ZenbeFen.Tester { }
namespace ZenbeFen.Calculation { }
namespace ZenbeFen.ApplicationDataInterface { }
namespace ZenbeFen.Zip { }
namespace ZenbeFen.DataPlainFactory { }
namespace DynamicArray { }
namespace CWBaseDefinitions { }
