// Namespaces of the outside libraries that the code imports but takes no type from; they are not those libraries.
namespace LORRIVEX.Comms.Devices { }
namespace LORRIVEX.Comms.Devices.Access.UserCommands { }
namespace LORRIVEX.Comms.Devices.AdapterImplementation_V_0_6.Common { }
namespace LORRIVEX.Comms.Devices.DeviceConfiguration { }
namespace LORRIVEX.Comms.Devices.DeviceScanner { }
namespace LORRIVEX.Comms.Devices.FunLine.Dialogs { }
namespace LORRIVEX.Comms.Devices.FunLine.Status { }
namespace LORRIVEX.Comms.Devices.G7 { }
namespace LORRIVEX.Comms.Devices.G7.Commands.LorrivexWriterCommands { }
namespace LORRIVEX.Comms.Utils { }
namespace LORRIVEX.Utils { }
namespace LORRIVEX.Utils.ConfigManager2 { }
