// Libraries of the maker that the transaction manager files name in using directives; nothing of them is used.
namespace ZenbeFen.Configuration { }
namespace ZenbeFen.DefinitionLoader { }
namespace ZenbeFen.Tester { }
namespace ZenbeFen.Calculation { }
namespace ZenbeFen.ApplicationDataInterface { }
namespace ZenbeFen.Zip { }
