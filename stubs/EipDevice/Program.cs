// Starts the module stand-in: settings from eipdevice.conf beside the program, overridden by
// key=value arguments, e.g. name="EIP-2060 DIO module stand-in" input_size=26.
using System;
using System.IO;
using System.Threading;

namespace EipDevice
{
    static class Program
    {
        static void Main(string[] args)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eipdevice.conf");
            var settings = Device.ReadSettings(File.ReadAllLines(file));
            foreach (var pair in Device.ReadSettings(args))
                settings[pair.Key] = pair.Value;
            new Device(settings).Start();
            Console.WriteLine("Module stand-in \"" + settings["name"] + "\" listens on " + settings["address"] + " (TCP/UDP 44818, UDP 2222).");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
