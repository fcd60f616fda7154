// Stand-in for the firmware flasher that the download dialog starts, an outside program this
// machine lacks. It checks its arguments (-i IP -m MAC "file") and the file, then prints and
// appends to eflash.log beside itself what it would program where. It programs nothing.
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace eflash
{
    static class Program
    {
        static int Main(string[] args)
        {
            // Started as "folder\eflash.exe", Mono reads the backslash as part of the name, so the
            // folder is taken from the program file with either separator.
            string self = typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar);
            string log = Path.Combine(Path.GetDirectoryName(self), "eflash.log");
            string line = Check(args);
            Console.WriteLine(line);
            File.AppendAllText(log, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + line + Environment.NewLine);
            return line.StartsWith("error") ? 1 : 0;
        }

        private static string Check(string[] args)
        {
            IPAddress ip;
            if (args.Length != 5 || args[0] != "-i" || args[2] != "-m")
                return "error: usage: eflash -i IP -m MAC file";
            if (args[1].Split('.').Length != 4 || !IPAddress.TryParse(args[1], out ip))
                return "error: not an IP address: " + args[1];
            string[] mac = args[3].Split('.');
            if (mac.Length != 6 || mac.Any(b => b.Length == 0 || b.Length > 2 || !b.All(Uri.IsHexDigit)))
                return "error: not a MAC address: " + args[3];
            if (!File.Exists(args[4]))
                return "error: no such file: " + args[4];
            return "would program " + args[4] + " (" + new FileInfo(args[4]).Length + " bytes) into the module at "
                + args[1] + ", MAC " + string.Join("-", mac.Select(b => b.ToUpper().PadLeft(2, '0')));
        }
    }
}
