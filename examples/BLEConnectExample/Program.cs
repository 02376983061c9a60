using System;
using System.Linq;
using System.Threading;
using BLEConnectLib;

namespace BLEConnectExample
{
    // The caller's part of BLEConnectLib: find a device (by model and name, or by address), connect, send, print the reply.
    // Usage: BLEConnectExample [--model HEX] [--name NAME] [--address LAST6HEX] [--pid PID] [--send HEX]
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string model = "0801";
            string name = "Ixtelin Stereo";
            string address = null;
            string pid = "0000";
            string send = "0102A0";

            // Each option takes its value from the next argument; a last option without one is
            // ignored.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--model": model = args[i + 1]; break;
                    case "--name": name = args[i + 1]; break;
                    case "--address": address = args[i + 1]; break;
                    case "--pid": pid = args[i + 1]; break;
                    case "--send": send = args[i + 1]; break;
                    // Exit code 2 for a bad option, and 1 when no device is found or the
                    // connection fails.
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            BLEConnect ble = new BLEConnect();
            ble.VirtualPID = pid;
            ble.DeviceModel = FromHex(model);
            ble.DeviceName = name;

            int found = -1;
            ManualResetEvent done = new ManualResetEvent(false);
            // The callback sets the event, so Main waits on it below instead of polling.
            ble.SetCallback(id => { found = id; done.Set(); return 0; });

            const int callerId = 7;
            if (null != address)
            {
                ble.BTAddress = address;
                Console.WriteLine("finding address " + address);
                ble.FindDeviceByBTAddress(callerId);
            }
            else
            {
                Console.WriteLine("finding model " + model + " named \"" + name + "\"");
                ble.FindDevice(callerId);
            }

            // Gives up after 15 seconds; a callback id of 0 also counts as no device.
            if (!done.WaitOne(TimeSpan.FromSeconds(15)) || 0 == found)
            {
                Console.WriteLine("no device found");
                return 1;
            }

            Console.WriteLine("found device: callback " + found + ", id " + ble.GetConnectedBTDeviceAddress());
            Console.WriteLine("devices seen: " + string.Join(", ", ble.ScanDevices()));

            if (!ble.Connect())
            {
                Console.WriteLine("connect failed");
                return 1;
            }

            byte[] command = FromHex(send);
            Console.WriteLine("sent " + BitConverter.ToString(command) + ", reply " + BitConverter.ToString(ble.SendCommand(command)));

            ble.SendCommandWithoutReply(command);
            Console.WriteLine("sent without reply " + BitConverter.ToString(command));
            // Gives the unanswered command 200 ms before the link is closed.
            Thread.Sleep(200);

            ble.Disconnect();
            Console.WriteLine("disconnected");
            return 0;
        }

        private static byte[] FromHex(string hex)
        {
            // Two hex digits per byte: "0801" gives 08 01. An odd last digit is dropped, and
            // non-hex text throws FormatException.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
