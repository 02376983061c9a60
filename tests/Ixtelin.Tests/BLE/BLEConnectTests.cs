using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BLEConnectLib;
using WinRT.Simulation;
using Xunit;

namespace Ixtelin.Tests.BLE
{
    // The peripherals come from a file the test writes, named by BLE_PERIPHERALS (stubs/WinRT); the tests of this class
    // run one after another, so each one's file is the one in force.
    public class BLEConnectTests : IDisposable
    {
        /// <summary>
        /// The last six hex digits, a1b2c3, are what
        /// FindDeviceByBTAddress_MatchesTheLastSixHexDigits searches by.
        /// </summary>
        private const string Stereo = "5c:f3:70:a1:b2:c3";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "bletest-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is the VirtualPID of every connection in a test, so each test saves its device id
        /// in a file of its own (IdFile), which Dispose removes.
        /// </summary>
        private readonly string _pid = "bletest-" + Guid.NewGuid().ToString("N");
        private readonly List<BLEConnect> _connections = new List<BLEConnect>();

        public BLEConnectTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Every connection made through NewConnection is dropped here, so no test leaves one
            // open for the next.
            _connections.ForEach(c => c.Disconnect());
            Environment.SetEnvironmentVariable(SimulatedRadio.PeripheralsVariable, null);
            Directory.Delete(_dir, true);
            File.Delete(IdFile);
        }

        private string IdFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Ixtelin\BTAudio", _pid + ".txt");

        private static string Line(string name, string address, string model, int dbm, string service = "416d656c-2d52-617a-6572-424c4501f40a")
        {
            // The fields are separated by " | ": name, address, model, signal in dBm, service
            // UUID, then two more UUIDs. The tests change the service and replace the last UUID.
            return name + " | " + address + " | " + model + " | " + dbm + " | " + service + " | 416d0000-2d52-617a-6572-424c4501f40a | 416d0001-2d52-617a-6572-424c4501f40a";
        }

        private void Peripherals(params string[] lines)
        {
            // Each call writes a new file and points the variable at it, so a second call within a
            // test replaces the list.
            string file = Path.Combine(_dir, "peripherals-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, lines);
            Environment.SetEnvironmentVariable(SimulatedRadio.PeripheralsVariable, file);
        }

        private BLEConnect NewConnection()
        {
            BLEConnect ble = new BLEConnect { VirtualPID = _pid };
            _connections.Add(ble);
            return ble;
        }

        /// <summary>
        /// This runs a find method with the given id and waits up to 10 s for the callback. It
        /// returns the value the callback got. The callback itself returns 0.
        /// </summary>
        private static int Find(BLEConnect ble, Action<int> find, int id)
        {
            int result = -1;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                ble.SetCallback(r => { result = r; done.Set(); return 0; });
                find(id);
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(10)), "no callback");
            }
            return result;
        }

        [Fact]
        public void FindDevice_ByModelAndName_CallsBackWithCallersIdAndSavesTheId()
        {
            Peripherals(Line("Ixtelin Stereo", Stereo, "0801AA", -50), Line("Other Speaker", "5c:f3:70:11:22:33", "0901", -40));
            BLEConnect ble = NewConnection();
            int raised = -1;
            ManualResetEvent heard = new ManualResetEvent(false);
            ble.OnValueChanged += (s, e) => { raised = e.UpdatePacket; heard.Set(); };

            // The callback gets the caller's 42 back, not a count or an index.
            Assert.Equal(42, Find(ble, ble.FindDevice, 42));

            string id = SimulatedRadio.Peripherals[0].Id;
            // The event follows the callback.
            Assert.True(heard.WaitOne(TimeSpan.FromSeconds(10)));
            Assert.Equal(42, raised);
            Assert.True(File.Exists(IdFile));
            // The id file exists but does not hold the plain device id.
            Assert.NotEqual(id, File.ReadAllText(IdFile));
            Assert.Equal(id, ble.GetConnectedBTDeviceAddress());
            // Every peripheral heard is listed, in file order, not only the one that matched.
            Assert.Equal(new[] { "Ixtelin Stereo", "Other Speaker" }, ble.ScanDevices());
        }

        [Fact]
        public void FindDeviceByBTAddress_MatchesTheLastSixHexDigits()
        {
            Peripherals(Line("Speaker", "5c:f3:70:11:22:33", "0901", -40), Line("Ixtelin Stereo", Stereo, "0801", -50));
            BLEConnect ble = NewConnection();
            // Colons are not part of the match: "a1b2c3" is the tail of 5c:f3:70:a1:b2:c3, while
            // the first peripheral ends in 11:22:33.
            ble.BTAddress = "a1b2c3";

            Assert.Equal(5, Find(ble, ble.FindDeviceByBTAddress, 5));
            Assert.Equal(SimulatedRadio.Peripherals[1].Id, ble.GetConnectedBTDeviceAddress());
        }

        [Fact]
        public void FindDevice_NotFound_CallsBackZero_AlsoAfterAnEarlierSearchFound()
        {
            // right name, wrong model; right model, other name; right model and name but too weak to be heard
            Peripherals(Line("Ixtelin Stereo", "5c:f3:70:11:22:33", "0901", -40), Line("Speaker", "5c:f3:70:44:55:66", "0801", -40), Line("Ixtelin Stereo", Stereo, "0801", -90));
            BLEConnect ble = NewConnection();
            Assert.Equal(0, Find(ble, ble.FindDevice, 3));

            ble.DeviceName = "Speaker";
            // With the name changed, the second line (model 0801, -40 dBm) matches, so the
            // caller's 3 comes back.
            Assert.Equal(3, Find(ble, ble.FindDevice, 3));
            ble.DeviceName = "Nobody";
            // A search that finds nothing still calls back, with 0, after an earlier one had
            // found.
            Assert.Equal(0, Find(ble, ble.FindDevice, 3));
        }

        [Fact]
        public void ConnectAndSend_ReplyIsThePeripheralsAnswer_DisconnectDropsTheConnection()
        {
            Peripherals(Line("Ixtelin Stereo", Stereo, "0801", -50));
            BLEConnect ble = NewConnection();
            Assert.Equal(1, Find(ble, ble.FindDevice, 1));
            SimulatedPeripheral peripheral = SimulatedRadio.Peripherals[0];

            Assert.True(ble.Connect());
            // The simulated peripheral answers with the bytes written to it.
            Assert.Equal(new byte[] { 0x01, 0x02, 0xA0 }, ble.SendCommand(new byte[] { 0x01, 0x02, 0xA0 }));

            ble.SendCommandWithoutReply(new byte[] { 0x07 });
            // SendCommandWithoutReply does not wait for the write, so the test polls. The count is
            // 2: the command above plus this one.
            SpinWait.SpinUntil(() => peripheral.Written.Count == 2, TimeSpan.FromSeconds(5));
            Assert.Equal(new byte[] { 0x07 }, peripheral.Written.Last());

            ble.Disconnect();
            Assert.Empty(ble.SendCommand(new byte[] { 0x09 }));
            // After Disconnect, SendCommand returns empty and writes nothing, so the count stays
            // at 2.
            Assert.Equal(2, peripheral.Written.Count);

            // a new instance connects by the saved id alone
            BLEConnect again = NewConnection();
            Assert.Equal(new byte[] { 0x55 }, again.ConnectSendCommand(new byte[] { 0x55 }));
        }

        [Fact]
        public void Connect_FailsWhenTheDeviceLacksTheService()
        {
            Peripherals(Line("Ixtelin Stereo", Stereo, "0801", -50, "0000180f-0000-1000-8000-00805f9b34fb"));
            BLEConnect ble = NewConnection();
            Assert.Equal(1, Find(ble, ble.FindDevice, 1));

            Assert.False(ble.Connect());
            Assert.Empty(ble.SendCommand(new byte[] { 0x01 }));
        }

        [Fact]
        public void Connect_FailsAgainWhenTheServiceLacksItsReadCharacteristic_ConnectSendCommandSurvivesAFailingRadio()
        {
            Peripherals(Line("Ixtelin Stereo", Stereo, "0801", -50).Replace("416d0001", "416d0009"));
            BLEConnect ble = NewConnection();
            Assert.Equal(1, Find(ble, ble.FindDevice, 1));

            Assert.False(ble.Connect());
            // A second attempt fails as well; the first failure leaves nothing behind that would
            // let it pass.
            Assert.False(ble.Connect());

            // the radio's calls throw (the stand-in can't read its peripherals file)
            Peripherals("Ixtelin Stereo | " + Stereo);
            // ConnectSendCommand returns an empty array rather than letting the radio's exception
            // out.
            Assert.Empty(ble.ConnectSendCommand(new byte[] { 0x01 }));
        }

        [Fact]
        public void EncryptDecrypt_RoundTrip()
        {
            BLEConnect ble = new BLEConnect();
            // The id has the same form as the ids the simulated radio gives.
            string id = "BluetoothLE#BluetoothLE00:1a:7d:da:71:01-" + Stereo;

            string encrypted = ble.Encrypt(id);

            Assert.NotEqual(id, encrypted);
            Assert.Equal(id, ble.Decrypt(encrypted));
        }
    }
}
