// Stand-in for the agent's driver installer (belvofen-install-driver32.exe and -64.exe), an outside
// program that can't be had here. Run as "/i <inf>" or "/u <inf>", it reads the service, start type,
// driver file and UpperFilters entry from the INF and adds or removes them on this machine: in the
// Mono registry (MONO_REGISTRY_PATH) and as files in the current folder. It loads no driver.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

static class DriverInstaller
{
    static int Main(string[] args)
    {
        if (args.Length != 2 || (args[0] != "/i" && args[0] != "/u"))
        {
            Console.Error.WriteLine("usage: /i <inf> | /u <inf>");
            return 2;
        }
        string inf = FindInf(args[1]);
        if (inf == null)
        {
            Console.Error.WriteLine("INF not found: " + args[1]);
            return 1;
        }
        string text = File.ReadAllText(inf);
        string service = Regex.Match(text, @"AddService\s*=\s*([^,\s]+)").Groups[1].Value;
        string start = Regex.Match(text, @"StartType\s*=\s*(\d+)").Groups[1].Value;
        string binary = Regex.Match(text, @"ServiceBinary\s*=\s*%12%\\(\S+)").Groups[1].Value;
        Match addReg = Regex.Match(text, @"HKLM\s*,\s*([^,]+?)\s*,\s*([^,]+?)\s*,\s*0x00010008\s*,\s*(\S+)");
        if (service == "" || start == "" || binary == "" || !addReg.Success)
        {
            Console.Error.WriteLine("INF lacks AddService, StartType, ServiceBinary or AddReg: " + inf);
            return 1;
        }
        string driver = @"C:\WINDOWS\system32\drivers\" + binary;
        string source = inf.Substring(0, Math.Max(inf.LastIndexOf('\\'), inf.LastIndexOf('/')) + 1) + binary;
        string servicesKey = @"SYSTEM\CurrentControlSet\Services\" + service;
        string valueName = addReg.Groups[2].Value, entry = addReg.Groups[3].Value;

        if (args[0] == "/i")
        {
            if (!File.Exists(source))
            {
                Console.Error.WriteLine("driver file not found: " + source);
                return 1;
            }
            RegistryKey filters = Registry.LocalMachine.CreateSubKey(addReg.Groups[1].Value);
            string[] values = filters.GetValue(valueName) as string[] ?? new string[0];
            if (!values.Contains(entry))
                filters.SetValue(valueName, values.Concat(new[] { entry }).ToArray(), RegistryValueKind.MultiString);
            filters.Close();
            RegistryKey key = Registry.LocalMachine.CreateSubKey(servicesKey);
            key.SetValue("Start", int.Parse(start), RegistryValueKind.DWord);
            key.Close();
            File.Copy(source, driver, true);
        }
        else
        {
            RegistryKey filters = Registry.LocalMachine.OpenSubKey(addReg.Groups[1].Value, true);
            string[] values = filters == null ? null : filters.GetValue(valueName) as string[];
            if (values != null && values.Contains(entry))
                filters.SetValue(valueName, values.Where(v => v != entry).ToArray(), RegistryValueKind.MultiString);
            if (filters != null)
                filters.Close();
            Registry.LocalMachine.DeleteSubKeyTree(servicesKey, false);
            File.Delete(driver);
        }
        return 0;
    }

    // The argument as given, else the file in the current folder whose name equals it without its
    // backslashes (Mono's process start drops those of an unquoted argument), compared without case.
    static string FindInf(string name)
    {
        if (File.Exists(name))
            return name;
        string bare = name.Replace(@"\", "");
        return Directory.GetFiles(".").Select(Path.GetFileName)
            .FirstOrDefault(f => string.Equals(f.Replace(@"\", ""), bare, StringComparison.OrdinalIgnoreCase));
    }
}
