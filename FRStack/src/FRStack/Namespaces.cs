// Namespaces that the sources name only in using lines; nothing in them is used.
namespace FRStack.Utilities { }
namespace FRStack.Filters { }
namespace FRStackRadio { }
namespace AuthorizationServer.Models { }
namespace UiWpfFramework { }
