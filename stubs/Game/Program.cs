// Stand-in for the game, which is not rebuilt here: run in <game>/bin/Win64_Shipping_Client, it loads each module
// of ../../Modules as its SubModule.xml says and calls OnSubModuleLoad, then OnInitialState when Enter opens the main menu.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using TaleWorlds.MountAndBlade;

List<MBSubModuleBase> subModules = new List<MBSubModuleBase>();
foreach (string module in Directory.GetDirectories("../../Modules"))
{
    if (!File.Exists(Path.Combine(module, "SubModule.xml")))
        continue;
    XmlDocument document = new XmlDocument();
    document.Load(Path.Combine(module, "SubModule.xml"));
    foreach (XmlElement entry in document.SelectNodes("/Module/SubModules/SubModule"))
    {
        Assembly assembly = Assembly.LoadFrom(Path.Combine(module, "bin/Win64_Shipping_Client", entry["DLLName"].GetAttribute("value")));
        MBSubModuleBase subModule = (MBSubModuleBase)assembly.CreateInstance(entry["SubModuleClassType"].GetAttribute("value"));
        typeof(MBSubModuleBase).GetMethod("OnSubModuleLoad", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(subModule, null);
        subModules.Add(subModule);
    }
}
Console.WriteLine("Press Enter to open the main menu.");
Console.ReadLine();
foreach (MBSubModuleBase subModule in subModules)
    subModule.OnInitialState();
Thread.Sleep(Timeout.Infinite);                          // The game runs until it is stopped
