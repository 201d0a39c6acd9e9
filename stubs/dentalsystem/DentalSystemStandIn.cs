// Stand-in for what an installed 3Shape Dental System leaves on a machine, as CyroLio's and
// BrireRen's Get3ShapeConf read it: the registry value SOFTWARE\3Shape\DentalUpgrade
// DentalControlPanelDir (in Mono's registry) and a ControlPanelCustomization.xml in that folder
// naming the order folder and the manufacturing data folder.
// DentalSystemStandIn CONTROLPANELDIR ORDERDIR [MANUFACTURINGDIR]
using System;
using System.IO;
using Microsoft.Win32;

static class DentalSystemStandIn
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("DentalSystemStandIn CONTROLPANELDIR ORDERDIR [MANUFACTURINGDIR]");
            return 1;
        }
        string panel = Path.GetFullPath(args[0]).TrimEnd('/') + "/";
        Directory.CreateDirectory(panel);
        File.WriteAllText(panel + "ControlPanelCustomization.xml",
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ControlPanelCustomization>\n <Object name=\"MainObject\">\n" +
            "  <Object name=\"OrderDirectory\"><Property name=\"Folder\" value=\"" + args[1] + "\"/></Object>\n" +
            "  <Object name=\"ManufacturingDataDirectory\"><Property name=\"Folder\" value=\"" + (args.Length > 2 ? args[2] : args[1]) + "\"/></Object>\n" +
            " </Object>\n</ControlPanelCustomization>\n");
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\3Shape\DentalUpgrade"))
            key.SetValue("DentalControlPanelDir", panel);
        Console.WriteLine("DentalControlPanelDir = " + panel);
        return 0;
    }
}
