/*
 * Finds one Bluetooth LE device, connects to it over GATT and exchanges byte commands with it. A
 * scan runs a DeviceWatcher, which lists endpoints with their addresses, alongside an
 * advertisement watcher. A device is chosen either by manufacturer-data prefix plus name, or by
 * the tail of its address. Its id is encrypted and saved to a file, so a later Connect can reuse
 * it without scanning. Scan results reach the caller through the callback and the OnValueChanged
 * event, with the caller's id on success or 0 when nothing is found. Usual order: FindDevice or
 * FindDeviceByBTAddress (or an already saved file), then Connect, then SendCommand, then
 * Disconnect; the ConnectSendCommand variants do connect, send and cleanup in one call.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace BLEConnectLib
{
    public partial class BLEConnect
    {
        /// <summary>
        /// AQS filter passed to every DeviceWatcher created here; it restricts enumeration to
        /// endpoints with this protocol id.
        /// </summary>
        private readonly string _aqsAllBLEDevices = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";
        /// <summary>
        /// Requesting these properties makes DeviceInformation.Properties carry
        /// "System.Devices.Aep.DeviceAddress", which the matching code parses into a ulong to
        /// compare with advertisement addresses.
        /// </summary>
        private readonly string[] _requestedBLEProperties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.Bluetooth.Le.IsConnectable" };

        private DeviceWatcher watcher = null;
        private DeviceInformation _deviceDiscovered = null;
        private DeviceInformation _deviceSelectedInfo = null;
        /// <summary>
        /// Filled by the FindDevice watcher and read by ScanDevices and the matching code; nothing
        /// here clears it between scans.
        /// </summary>
        private List<DeviceInformation> _devicesList = new List<DeviceInformation>();
        /// <summary>
        /// Set by ConnectDevice from the chosen id; together with _devService and the two
        /// characteristics it forms the open GATT session used by the send methods.
        /// </summary>
        private BluetoothLEDevice _selectedDevice = null;
        private GattCharacteristic _characteristicRead = null;
        private GattCharacteristic _characteristicWrite = null;
        private GattDeviceService _devService = null;
        /// <summary>
        /// Holds the latest notification payload, written by Characteristic_ValueChanged and
        /// returned by SendCommandAsync; it is reset to an empty array before each write, so a send
        /// with no reply returns zero bytes.
        /// </summary>
        private byte[] _resultDataArray = null;
        /// <summary>
        /// Static, so every instance shares one signal: SendCommandAsync resets it before writing
        /// and waits on it, and the notification handler sets it.
        /// </summary>
        private static ManualResetEvent _notifyCompleteEvent = new ManualResetEvent(false);
        private BluetoothLEAdvertisementWatcher advertisementWatcher = null;
        /// <summary>
        /// Keeps the latest advertisement per Bluetooth address; CheckIfDeviceFound reads it on
        /// every new advertisement.
        /// </summary>
        private List<BluetoothLEAdvertisementReceivedEventArgs> _advertisementList = new List<BluetoothLEAdvertisementReceivedEventArgs>();
        /// <summary>
        /// Relative until setupFolderPath roots it under the common application data folder.
        /// </summary>
        private string _folderPath = @"Ixtelin\BTAudio";
        /// <summary>
        /// Stays this bare relative name until setupFolderPath replaces it with a full path ending
        /// in the PID.
        /// </summary>
        private string _filePath = "id.txt";
        private int _verboselog = 0;
        private Guid _guid_Service = new Guid("416d656c-2d52-617a-6572-424c4501f40a");
        private Guid _guid_Read = new Guid("416D0001-2D52-617A-6572-424C4501F40A");
        private Guid _guid_Write = new Guid("416D0000-2D52-617A-6572-424C4501F40A ");
        /// <summary>
        /// Expected leading bytes of an advertisement's first manufacturer-data section; the
        /// DeviceModel property can replace it with any length.
        /// </summary>
        private byte[] _model = { 0x08, 0x01 };
        private string _deviceName = "Ixtelin Stereo";
        private string _btAddress = "";
        private string _pid = "0000";
        private Func<int, int> _callback = null;
        private EventHandler<ValueChangeEventArgs> _onValueChanged = null;
        private int _callbackID = 1;
        /// <summary>
        /// Scan length in milliseconds for FindDeviceByBTAddress; TimerProc ends the scan when it
        /// expires.
        /// </summary>
        private int _scanTimeout = 4000;
        /// <summary>
        /// How long SendCommandAsync waits for a notification after a successful write.
        /// </summary>
        private static TimeSpan _timeout = TimeSpan.FromSeconds(1);
        /// <summary>
        /// One-shot timer created by StartTimer; the advertisement handler disposes it early once
        /// the device is matched.
        /// </summary>
        private Timer _timer = null;
        /// <summary>
        /// Custom accessors forward to _onValueChanged, which is raised with the same value passed
        /// to _callback.
        /// </summary>
        public event EventHandler<ValueChangeEventArgs> OnValueChanged { add { _onValueChanged += value; } remove { _onValueChanged -= value; } }

        public BLEConnect()
        {

        }

        /// <summary>
        /// Finalization runs CleanUp, so an instance dropped without Disconnect still reaches that
        /// teardown.
        /// </summary>
        ~BLEConnect()
        {
            CleanUp();
        }  

        /// <summary>
        /// The callback receives the id passed to FindDevice or FindDeviceByBTAddress when a device
        /// is chosen, or 0 when a scan ends without one; its return value is ignored.
        /// </summary>
        public void SetCallback(Func<int, int> callback)
        {
            _callback = callback;
        }

        public string ServiceGuid
        { 
            get
            {
                return _guid_Service.ToString();
            }

            set
            {
                // new Guid throws FormatException for a malformed string, and the previous GUID
                // stays in place; ConnectDevice compares against this value when choosing the
                // service.
                _guid_Service = new Guid(value);
            }
        }

        public string WriteGuid
        {
            get
            {
                // Guid.ToString() gives the lowercase hyphenated form, so the getter need not echo
                // the exact text that was set.
                return _guid_Write.ToString();
            }
            set
            {
                _guid_Write = new Guid(value);
            }
        }

        public string ReadGuid
        {
            get
            {
                return _guid_Read.ToString();
            }
            set
            {
                _guid_Read = new Guid(value);
            }
        }

        /// <summary>
        /// The getter hands out the internal array itself, while the setter copies the given bytes,
        /// so later edits to the caller's array do not change the match key.
        /// </summary>
        public byte[] DeviceModel
        {
            get
            {
                return _model;
            }
            set
            {
                // Resizing first lets the copy fit a value of any length, either shorter or longer
                // than the current model.
                Array.Resize(ref _model, value.Length);                
                Array.Copy(value, _model, value.Length);
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
            }
        }

        public string BTAddress
        {
            get
            {
                return _btAddress;
            }
            set
            {
                _btAddress = value;
            }
        }

        /// <summary>
        /// The PID names the saved id file, e.g. "1A2B" gives "1A2B.txt" under the data folder, so
        /// different PIDs keep separate saved devices.
        /// </summary>
        public string VirtualPID
        {
             get
             {
                 return _pid;
             }
             set
             {
                 _pid = value;
                 // Recomputing here makes a later Connect read the file for the new PID.
                 setupFolderPath();               
             }
        }

        public int VerboseLog
        {
            get
            {
                return _verboselog;
            }
            set
            {
                _verboselog = value;
                // Also sets LogWriter's static level, so the setting reaches every instance that
                // logs through it.
                LogWriter.verboselog = _verboselog;
            }
        }

        /// <summary>
        /// Builds _folderPath and _filePath from the PID; exceptions are only logged, which leaves
        /// the previous paths in place.
        /// </summary>
        private void setupFolderPath()
        {
            try
            {
                string filename = _pid + ".txt";

                // Safe to repeat: once _folderPath is rooted, Path.Combine returns that rooted
                // path unchanged instead of nesting it again.
                _folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _folderPath);

                _filePath = Path.Combine(_folderPath, filename);
            }
            catch (Exception e)
            {
                LogWriter.Log(e.Message);
            }
        }

        /// <summary>
        /// Starts a scan that picks a device by manufacturer data and name; the result arrives
        /// later through the callback or event, not as a return value.
        /// </summary>
        public void FindDevice(int id)
        {
            try
            {
                setupFolderPath();

                // Stored so the success report carries the caller's id; 0 is reserved for "not
                // found".
                _callbackID = id;

                //must cleanup first
                CleanUp();

                LoadBluetoothDevices();
            }
            catch (Exception e)
            {
                LogWriter.Log(e.Message);
            }
        }

        /// <summary>
        /// Starts a scan for the device whose address ends in BTAddress; unlike FindDevice it does
        /// not call setupFolderPath, so the file path depends on VirtualPID or an earlier
        /// FindDevice.
        /// </summary>
        public void FindDeviceByBTAddress(int id)
        {
            try
            {
                _callbackID = id;

                //must cleanup first
                CleanUp();

                LoadBluetoothDevicesByAddress();
            }
            catch (Exception e)
            {
                LogWriter.Log(e.Message);
            }
        }

        /// <summary>
        /// Two stages: the DeviceWatcher finds the endpoint whose id ends in BTAddress, then the
        /// advertisement watcher confirms that this device is advertising close by. The timer
        /// started at the end ends the scan after _scanTimeout ms if neither stage finishes.
        /// </summary>
        private void LoadBluetoothDevicesByAddress()
        {
            LogWriter.Log("LoadBluetoothDevicesByAddress");

            watcher = DeviceInformation.CreateWatcher(_aqsAllBLEDevices, _requestedBLEProperties, DeviceInformationKind.AssociationEndpoint);

            if (null != watcher)
            {
                watcher.Added += (DeviceWatcher sender, DeviceInformation devInfo) =>
                {
                    // Handlers from earlier watchers can still fire; comparing with the current
                    // field ignores them.
                    if (watcher == sender)
                    {
                        // Example: an id ending "00:11:22:33:44:55" loses its colons, its last six
                        // characters "334455" are kept and uppercased, and the result must equal
                        // BTAddress uppercased, so BTAddress holds the last three address bytes in
                        // hex.
                        string id = devInfo.Id.Replace(":", string.Empty);
                        id = id.Substring(id.Length - 6);
                        id = id.ToUpper();

                        if (_btAddress.ToUpper() == id)
                        {
                            _deviceDiscovered = devInfo;

                            if (DeviceWatcherStatus.Started == watcher.Status)
                            {
                                // Once the endpoint is known, there is no need to keep
                                // enumerating; the advertisement watcher now takes over.
                                watcher.Stop();
                            }
                        }
                    }
                };

                watcher.Updated += (DeviceWatcher _, DeviceInformationUpdate __) =>
                {
                };


                // The end of enumeration also stops the advertisement watcher, and reports 0 when
                // no endpoint matched; TimerProc can report 0 again later if nothing gets
                // selected.
                watcher.EnumerationCompleted += (DeviceWatcher sender, object arg) =>
                {
                    if (watcher == sender)
                    {
                        sender.Stop();
                    }

                    //we need to stop advertisement watcher if device watcher is stopped
                    if (null != advertisementWatcher && BluetoothLEAdvertisementWatcherStatus.Started == advertisementWatcher.Status)
                    {
                        advertisementWatcher.Stop();
                    }

                    if (null == _deviceDiscovered)
                    {
                        //call back to let calling know no device found
                        if (null != _callback)
                        {
                            _callback(0);
                        }

                        if (null != _onValueChanged)
                        {
                            _onValueChanged(this, new ValueChangeEventArgs(0));
                        }
                    }
                };
                       

                watcher.Stopped += (DeviceWatcher sender, Object arg) =>
                {
                    if (watcher == sender)
                    {
                        
                    }                   
                };

                watcher.Start();                
            }
            
            LogWriter.Log("scan setup");
            
            advertisementWatcher = new BluetoothLEAdvertisementWatcher();
            
            if (null != advertisementWatcher)
            {
                // Only advertisements received at -70 dBm or stronger count, and a device counts
                // as out of range after 2 seconds without one, so the match also requires the
                // device to be nearby.
                advertisementWatcher.SignalStrengthFilter.InRangeThresholdInDBm = -70;
                advertisementWatcher.SignalStrengthFilter.OutOfRangeTimeout = TimeSpan.FromMilliseconds(2000);

                advertisementWatcher.Received += (BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args) =>
                {
                    if (advertisementWatcher == sender)
                    {
                        if (null != _deviceDiscovered)
                        {
                            if (_deviceDiscovered.Properties.ContainsKey("System.Devices.Aep.DeviceAddress"))
                            {
                                // The endpoint's address text, e.g. "00:11:22:33:44:55", is parsed
                                // as hex into 0x001122334455, the same form as
                                // BluetoothLEAdvertisementReceivedEventArgs.BluetoothAddress.
                                ulong address = Convert.ToUInt64(_deviceDiscovered.Properties["System.Devices.Aep.DeviceAddress"].ToString().Replace(":", string.Empty), 16);

                                if (args.BluetoothAddress == address)
                                {
                                    if (null != _timer)
                                    {
                                        // Disposing the timer here stops TimerProc from reporting
                                        // 0 after a success.
                                        _timer.Dispose();
                                    }

                                    if (BluetoothLEAdvertisementWatcherStatus.Started == advertisementWatcher.Status)
                                    {
                                        advertisementWatcher.Stop();
                                    }

                                    _deviceSelectedInfo = _deviceDiscovered;
                                    // Clearing the discovered endpoint makes later advertisements
                                    // from the same address do nothing, so success is reported
                                    // once per scan.
                                    _deviceDiscovered = null;

                                    // Persisting the encrypted id lets ConnectAsync reconnect
                                    // later without a new scan.
                                    saveToFile(Encrypt(_deviceSelectedInfo.Id));

                                    if (null != _callback)
                                    {
                                        _callback(_callbackID);
                                    }

                                    if (null != _onValueChanged)
                                    {
                                        _onValueChanged(this, new ValueChangeEventArgs(_callbackID));
                                    }
                                }
                            }
                        }
                    }
                };

                advertisementWatcher.Stopped += (BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementWatcherStoppedEventArgs args) =>
                {
                    if (advertisementWatcher == sender)
                    {


                    }
                };


                advertisementWatcher.Start();
            }

            StartTimer(_scanTimeout);
        }

        /// <summary>
        /// Change(dueTime, 0) fires the callback once after dueTime ms; a period of 0 means it does
        /// not repeat.
        /// </summary>
        public void StartTimer(int dueTime)
        {
            // The single-argument Timer constructor passes the timer itself as the callback state,
            // which TimerProc relies on to dispose it.
            _timer = new Timer(new TimerCallback(TimerProc));

            if (null != _timer)
            {
                _timer.Change(dueTime, 0);
            }
        }

        /// <summary>
        /// Runs when the scan time expires: it stops both watchers and reports 0 only if no device
        /// was selected by then.
        /// </summary>
        private void TimerProc(object state)
        {
            ((Timer)state).Dispose();

            if (null != watcher && DeviceWatcherStatus.Started == watcher.Status)
            {
                watcher.Stop();
            }

            if (null != advertisementWatcher && BluetoothLEAdvertisementWatcherStatus.Started == advertisementWatcher.Status)
            {
                advertisementWatcher.Stop();
            }

            if (null == _deviceSelectedInfo)
            {
                //call back to let calling know no device found
                if (null != _callback)
                {
                    _callback(0);
                }

                if (null != _onValueChanged)
                {
                    _onValueChanged(this, new ValueChangeEventArgs(0));
                }
            }
        }
                                     
        /// <summary>
        /// Collects endpoints and advertisements in parallel; every advertisement triggers
        /// CheckIfDeviceFound, which selects the device once both lists hold a match. No timer is
        /// started here, so the end of DeviceWatcher enumeration is what reports a failed search.
        /// </summary>
        private void LoadBluetoothDevices()
        {
            LogWriter.Log("LoadBluetoothDevices");

            LogWriter.Log("scan watch setup");

            watcher = DeviceInformation.CreateWatcher(_aqsAllBLEDevices, _requestedBLEProperties, DeviceInformationKind.AssociationEndpoint);

            if (null != watcher)
            {
                watcher.Added += (DeviceWatcher sender, DeviceInformation devInfo) =>
                {
                    if (watcher == sender)
                    {
                        // Every endpoint is kept, named or not; ScanDevices filters later.
                        _devicesList.Add(devInfo);
                    }
                };

                watcher.Updated += (DeviceWatcher _, DeviceInformationUpdate __) =>
                {
                };


                watcher.EnumerationCompleted += (DeviceWatcher sender, object arg) =>
                {
                    if (watcher == sender)
                    {
                        sender.Stop();
                    }

                    //we need to stop advertisement watcher if device watcher is stopped
                    if (null != advertisementWatcher && BluetoothLEAdvertisementWatcherStatus.Started == advertisementWatcher.Status)
                    {
                        advertisementWatcher.Stop();
                    }

                    // Stops the advertisement watcher too, so no match can happen after
                    // enumeration ends; 0 is reported only if CheckIfDeviceFound picked nothing
                    // before.
                    if (null == _deviceSelectedInfo)
                    {
                        //call back to let calling know no device found
                        if (null != _callback)
                        {
                            _callback(0);
                        }

                        if (null != _onValueChanged)
                        {
                            _onValueChanged(this, new ValueChangeEventArgs(0));
                        }
                    }
                };


                watcher.Stopped += (DeviceWatcher sender, Object arg) =>
                {
                    if (watcher == sender)
                    {
                        
                    }
                };

                watcher.Start();
            }

            LogWriter.Log("scan start");

            advertisementWatcher = new BluetoothLEAdvertisementWatcher();

            if (null != advertisementWatcher)
            {
                // Unlike the by-address scan, no out-of-range timeout is set; only the -70 dBm
                // threshold applies.
                advertisementWatcher.SignalStrengthFilter.InRangeThresholdInDBm = -70;

                advertisementWatcher.Received += (BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args) =>
                {
                    if (advertisementWatcher == sender)
                    {
                        // Keeps one entry per address: a new address is appended, a known one has
                        // its entry replaced by the newer advertisement.
                        if (null == _advertisementList.FirstOrDefault(d => d.BluetoothAddress == args.BluetoothAddress))
                        {
                            _advertisementList.Add(args);
                        }
                        else
                        {
                            int index = _advertisementList.FindIndex(d => d.BluetoothAddress == args.BluetoothAddress);
                            if (-1 != index)
                            {
                                _advertisementList[index] = args;
                            }
                        }

                        CheckIfDeviceFound();

                    }
                };

                advertisementWatcher.Start();
            }
        }
        
        /// <summary>
        /// Returns the names of the endpoints seen by the last FindDevice scan, sorted, with
        /// unnamed ones dropped; two endpoints with the same name both appear.
        /// </summary>
        public List<string> ScanDevices()
        {
            return _devicesList.OrderBy(d => d.Name).Where(d => !string.IsNullOrEmpty(d.Name)).Select(d => d.Name).ToList();
        }

        /// <summary>
        /// Connects only if no GATT service is held yet; because ConnectDevice clears _devService
        /// on failure, calling Connect again retries.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (null == _devService)
                {
                    // Running the async work on the thread pool and blocking on Result keeps its
                    // awaits from needing the caller's synchronization context.
                    return Task.Run(async () => await ConnectAsync()).Result;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                LogWriter.Log(e.Message);

                return false;
            }
        }

        public void Disconnect()
        {
            CleanUp();
        }

        /// <summary>
        /// Matching takes two steps. Step one collects addresses of advertisements whose first
        /// manufacturer-data section starts with _model. Step two takes the first endpoint, by name
        /// order, whose name occurs inside _deviceName and whose address is in that set. On a match
        /// it saves the id, stops both watchers and reports success.
        /// </summary>
        private void CheckIfDeviceFound()
        {
            List<ulong> addresses = new List<ulong>();

            DeviceInformation target = null;

            //save any device that has manufacturer data that matches
            foreach (var item in _advertisementList.OrderBy(d => d.RawSignalStrengthInDBm).Where(d => d.Advertisement.ManufacturerData.Count > 0).Select(d => d).ToList())
            {
                // Only the first manufacturer-data section of each advertisement is checked.
                CryptographicBuffer.CopyToByteArray(item.Advertisement.ManufacturerData[0].Data, out byte[] manufacturerData);

                // Resizing truncates or zero-pads to the model length: with model {0x08,0x01},
                // data {0x08,0x01,0x33} becomes {0x08,0x01} and matches, while {0x08} becomes
                // {0x08,0x00} and does not.
                Array.Resize(ref manufacturerData, _model.Length);

                if (_model.SequenceEqual(manufacturerData))
                {
                    //found the model id
                    addresses.Add(item.BluetoothAddress);
                }
            }

            if (addresses.Count > 0)
            {
                // The test is _deviceName.Contains(d.Name), so an endpoint name that is the full
                // configured name or any part of it qualifies.
                foreach (var item in _devicesList.OrderBy(d => d.Name).Where(d => _deviceName.Contains(d.Name)).Select(d => d).ToList())
                {
                    if (item.Properties.ContainsKey("System.Devices.Aep.DeviceAddress"))
                    {
                        ulong address = Convert.ToUInt64(item.Properties["System.Devices.Aep.DeviceAddress"].ToString().Replace(":", string.Empty), 16);

                        if (addresses.Contains(address))
                        {
                            target = item;

                            _deviceSelectedInfo = target;

                            //save
                            saveToFile(Encrypt(target.Id));

                            if (null != watcher && DeviceWatcherStatus.Started == watcher.Status)
                            {
                                watcher.Stop();
                            }

                            if (null != advertisementWatcher && BluetoothLEAdvertisementWatcherStatus.Started == advertisementWatcher.Status)
                            {
                                advertisementWatcher.Stop();
                            }

                            if (null != _callback)
                            {
                                _callback(_callbackID);
                            }

                            if (null != _onValueChanged)
                            {
                                _onValueChanged(this, new ValueChangeEventArgs(_callbackID));
                            }

                            // Stops at the first matching endpoint so success is reported once for
                            // this advertisement.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blocks until the write completes and a notification arrives or the one-second wait ends;
        /// it returns an empty array when no reply came or no write characteristic is connected.
        /// </summary>
        public byte[] SendCommand(byte[] byteArrayIn)
        {
            return Task.Run(async () => await SendCommandAsync(byteArrayIn)).Result;
        }

        public void SendCommandWithoutReply(byte[] byteArrayIn)
        {
            // Fire-and-forget: the task is not awaited, so the caller gets no result and cannot
            // tell when the write finishes.
            Task.Run(async () => await SendCommandWithoutReplyAsync(byteArrayIn));
        }

        /// <summary>
        /// Opens a session, sends, and then runs CleanUp whether or not the connection succeeded,
        /// so each call stands alone.
        /// </summary>
        public byte[] ConnectSendCommand(byte[] byteArrayIn)
        {
            return Task.Run(async () => await ConnectSendCommandAsync(byteArrayIn)).Result;
        }

        private async Task<byte[]> ConnectSendCommandAsync(byte[] byteArrayIn)
        {
            var result = await ConnectAsync();

            // Stays empty when ConnectAsync fails, so the caller gets zero bytes rather than an
            // exception.
            byte[] resultData = new byte[0];

            if (result)
            {
                resultData = await SendCommandAsync(byteArrayIn);
            }

            CleanUp();

            if (resultData.Count() == 0)
            {
                LogWriter.Log("result data is 0");
            }

            return resultData;
        }

        public void ConnectSendCommandWithoutReply(byte[] byteArrayIn)
        {
            Task.Run(async () => await ConnectSendCommandWithoutReplyAsync(byteArrayIn));
        }

        /// <summary>
        /// Like ConnectSendCommandAsync, but it does not wait for a notification; the bool it
        /// produces is never seen by the public wrapper.
        /// </summary>
        private async Task<bool> ConnectSendCommandWithoutReplyAsync(byte[] byteArrayIn)
        {
            var result = await ConnectAsync();

            if (result)
            {
                result = await SendCommandWithoutReplyAsync(byteArrayIn);
            }

            CleanUp();

            return result;
        }

        /// <summary>
        /// Prefers the id saved by an earlier scan, so a connection can happen without scanning in
        /// this session. It falls back to the device selected during this instance's scan, and
        /// returns false when neither gives an id.
        /// </summary>
        private async Task<bool> ConnectAsync()
        {
            bool success = false;

            // Logs the library's file version before every connection attempt.
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            LogWriter.Log(version.FileVersion);

            string id = Decrypt(readFromFile());

            LogWriter.Log("id - " + id);
            
            if (string.IsNullOrEmpty(id))
            {
                if (null != _deviceSelectedInfo)
                {
                    id = _deviceSelectedInfo.Id;
                }
            }

           if (!string.IsNullOrEmpty(id))
            {
                success = await ConnectDevice(id);
            }

            return success;
        }

        //select the right device id
        private async Task<bool> ConnectAsyncBackup()
        {
            CleanUp();

            bool success = false;

            List<ulong> addresses = new List<ulong>();

            DeviceInformation target = null;

            //save any device that has manufacturer data that matches
            foreach (var item in _advertisementList.OrderBy(d => d.RawSignalStrengthInDBm).Where(d => d.Advertisement.ManufacturerData.Count > 0).Select(d => d).ToList())
            {
                CryptographicBuffer.CopyToByteArray(item.Advertisement.ManufacturerData[0].Data, out byte[] manufacturerData);

                Array.Resize(ref manufacturerData, _model.Length);

                if (_model.SequenceEqual(manufacturerData))
                {
                    //found the model id
                    addresses.Add(item.BluetoothAddress);
                }
            }

            if (addresses.Count > 0)
            {
                foreach (var item in _devicesList.OrderBy(d => d.Name).Where(d => _deviceName.Contains(d.Name)).Select(d => d).ToList())
                {
                    if (item.Properties.ContainsKey("System.Devices.Aep.DeviceAddress"))
                    {
                        ulong address = Convert.ToUInt64(item.Properties["System.Devices.Aep.DeviceAddress"].ToString().Replace(":", string.Empty), 16);

                        if (addresses.Contains(address))
                        {
                            target = item;

                            break;
                        }
                    }
                }

                // Assigned even when no endpoint matched, which clears any earlier selection.
                _deviceSelectedInfo = target;

                if (null != _deviceSelectedInfo)
                {
                    if (null != watcher && DeviceWatcherStatus.Started == watcher.Status)
                    {
                        watcher.Stop();
                    }

                    if (null != advertisementWatcher && BluetoothLEAdvertisementWatcherStatus.Started == advertisementWatcher.Status)
                    {
                        advertisementWatcher.Stop();
                    }

                    success = await ConnectDevice(_deviceSelectedInfo.Id);
                }
            }

            return success;
        }

        /// <summary>
        /// Opens the device from its id, finds the service with _guid_Service and, inside it, the
        /// read and write characteristics. It then subscribes to notifications on the read one.
        /// Success needs all of these steps; on any failure the service is released so the next
        /// Connect tries again.
        /// </summary>
        private async Task<bool> ConnectDevice(string id)
        {
            bool success = false;

            try
            {
                // Get Bluetooth LE device
                _selectedDevice = await BluetoothLEDevice.FromIdAsync(id);
                if (_selectedDevice != null)
                {
                    // Get Device services
                    GattDeviceServicesResult resultServices = await _selectedDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);

                    if (null != resultServices && resultServices.Status == GattCommunicationStatus.Success)
                    {
                        // The loop does not break after a match, so if several services carry the
                        // GUID, the last one stays in _devService.
                        for (int indexService = 0; indexService < resultServices.Services.Count; indexService++)
                        {
                            if (_guid_Service == resultServices.Services[indexService].Uuid)
                            {
                                _devService = resultServices.Services[indexService];

                                // Get Device Access
                                DeviceAccessStatus accessStatus = await _devService.RequestAccessAsync();
                                if (DeviceAccessStatus.Allowed == accessStatus)
                                {
                                    // Get all the child characteristics of a service, which is what we really want.
                                    GattCharacteristicsResult resultCharacteristics = await _devService.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);

                                    if (null != resultCharacteristics && resultCharacteristics.Status == GattCommunicationStatus.Success)
                                    {
                                        // Loop through each characteristic and match the one we need
                                        for (int indexChara = 0; indexChara < resultCharacteristics.Characteristics.Count; indexChara++)
                                        {
                                            GattCharacteristic characteristic = resultCharacteristics.Characteristics[indexChara];

                                            // The read characteristic must support Notify, because
                                            // replies arrive only through ValueChanged.
                                            if (characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
                                            {
                                                if (_guid_Read == characteristic.Uuid)
                                                {
                                                    _characteristicRead = characteristic;
                                                }
                                            }
                                            // The write characteristic may allow either write
                                            // mode; WriteValueWithResultAsync is used for both.
                                            if (characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Write) ||
                                                characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.WriteWithoutResponse))
                                            {
                                                if (_guid_Write == characteristic.Uuid)
                                                {
                                                    _characteristicWrite = characteristic;
                                                }
                                            }
                                        }

                                        if (null != _characteristicRead && null != _characteristicWrite)
                                        {
                                            // Writing Notify to the client configuration
                                            // descriptor tells the device to send notifications;
                                            // the handler is attached only after the device
                                            // accepts it.
                                            GattCommunicationStatus resultWriteDescriptor = await _characteristicRead.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                                            if (GattCommunicationStatus.Success == resultWriteDescriptor)
                                            {
                                                _characteristicRead.ValueChanged += Characteristic_ValueChanged;

                                                success = true;
                                            }
                                            else
                                            {
                                                LogWriter.Log("WriteClientCharacteristicConfigurationDescriptorAsync result - " + resultWriteDescriptor.ToString());
                                            }
                                        }
                                        else
                                        {
                                            if (null == _characteristicRead)
                                            {
                                                LogWriter.Log("_characteristicRead null");
                                            }

                                            if (null == _characteristicWrite)
                                            {
                                                LogWriter.Log("_characteristicWrite null");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (null == resultCharacteristics)
                                        {
                                            LogWriter.Log("GetCharacteristicsAsync null");
                                        }
                                        else
                                        {
                                            LogWriter.Log("GetCharacteristicsAsync result - " + resultCharacteristics.Status.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    LogWriter.Log("RequestAccessAsync accessStatus - " + accessStatus.ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        if (null == resultServices)
                        {
                            LogWriter.Log("GetGattServicesAsync null");
                        }
                        else
                        {
                            LogWriter.Log("GetGattServicesAsync result - " + resultServices.Status.ToString());
                        }
                    }

                    resultServices = null;
                }
                else
                {
                    LogWriter.Log("FromIdAsync failed");
                }
            }
            catch (Exception ex)
            {
                LogWriter.Log("Connect Device exception");
                LogWriter.Log(ex.Message);

                success = false;
            }

            // Releasing the service on failure keeps Connect from treating a half-opened session
            // as connected.
            if (!success && null != _devService)
            {
                _devService.Dispose();
                _devService = null;
            }

            return success;
        }

        /// <summary>
        /// Request-reply over GATT. The event is reset before the write, so a notification arriving
        /// before WaitOne is not lost. The write must succeed before waiting, and the reply is
        /// whatever the handler stored. If the wait times out, the empty array set at the start is
        /// returned.
        /// </summary>
        private async Task<byte[]> SendCommandAsync(byte[] byteArrayIn)
        {
            if (VerboseLog != 0)
            {
                LogWriter.Log(BitConverter.ToString(byteArrayIn).Replace("-", " "));
            }

            // Cleared before the write so a stale reply from an earlier command cannot be
            // returned.
            _resultDataArray = new byte[0];

            try
            {
                if (null != _characteristicWrite)
                {
                    var writeData = byteArrayIn.AsBuffer();

                    _notifyCompleteEvent.Reset();

                    var result = await _characteristicWrite.WriteValueWithResultAsync(writeData);

                    if (null != result && result.Status == GattCommunicationStatus.Success)
                    {
                        if (null != _notifyCompleteEvent)
                        {
                            _notifyCompleteEvent.WaitOne(_timeout);
                        }
                        
                        if (_verboselog != 0)
                        {
                            LogWriter.Log("_notifyCompleteEvent done");
                        }
                    }
                    else
                    {
                        if (null == result)
                        {
                            LogWriter.Log("WriteValueWithResultAsync null");
                        }
                        else
                        {
                            LogWriter.Log("WriteValueWithResultAsync status = " + result.Status.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Log("SendCommandAsync exception");
                LogWriter.Log(ex.Message);

                // Any exception during the write ends the session, so the next send needs a new
                // Connect.
                CleanUp();
            }

            if (VerboseLog != 0)
            {
                LogWriter.Log(BitConverter.ToString(_resultDataArray).Replace("-", " "));
            }

            return _resultDataArray;
        }

        /// <summary>
        /// Writes without waiting for a notification; true means only that the write call completed
        /// without throwing, since its status is not checked.
        /// </summary>
        private async Task<bool> SendCommandWithoutReplyAsync(byte[] byteArrayIn)
        {
            try
            {
                if (null != _characteristicWrite)
                {
                    _resultDataArray = new byte[0];

                    var writeData = byteArrayIn.AsBuffer();

                    await _characteristicWrite.WriteValueWithResultAsync(writeData);

                    return true;
                }
                else
                {
                    return false;
                }
            }            
            catch (Exception e)
            {
                LogWriter.Log(e.Message);

                CleanUp();

                return false;
            }
        }

        /// <summary>
        /// Runs on a GATT callback thread; it stores the payload and then wakes the waiting
        /// SendCommandAsync.
        /// </summary>
        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            if (_verboselog != 0)
            {
                LogWriter.Log("Characteristic_ValueChanged received");
            }

            // The buffer is copied before the event is set so the waiting sender reads the new
            // payload.
            CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out _resultDataArray);

            if (_notifyCompleteEvent != null)
            {
                _notifyCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Creates the folder if needed, writes the id, and opens its permissions; any failure is
        /// only logged, so a scan can still succeed without a saved id.
        /// </summary>
        private void saveToFile(string id)
        {
            try
            {
                Directory.CreateDirectory(_folderPath);

                File.WriteAllText(_filePath, id);

                GrantAccess(_filePath);
            }
            catch (Exception e)
            {
                LogWriter.Log(e.Message);
            }
        }

        /// <summary>
        /// Returns an empty string when the file is missing or cannot be read, so callers only need
        /// to test for empty.
        /// </summary>
        private string readFromFile()
        {
            string id = "";

            try
            {
                LogWriter.Log("looking for - " + _filePath);

                if (File.Exists(_filePath))
                {
                    id = File.ReadAllText(_filePath);
                }
                else
                {
                    LogWriter.Log(_filePath + " not found");
                }
            }
            catch (Exception e)
            {
                LogWriter.Log(e.Message);
            }

            return id;
        }

        /// <summary>
        /// Adds an allow rule giving the world SID full control; ContainerInherit and ObjectInherit
        /// with NoPropagateInherit make the rule reach only direct children, not deeper levels.
        /// </summary>
        private void GrantAccess(string fullPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);

            if (dInfo != null)
            {
                DirectorySecurity dSecurity = dInfo.GetAccessControl();

                if (dSecurity != null)
                {
                    dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));

                    dInfo.SetAccessControl(dSecurity);
                }
            }
        }
        private static readonly string PasswordHash = "<PASSWORD>";
        private static readonly string SaltKey = "<SALT_KEY>";
        private static readonly string VIKey = "<IV-PLACEHOLDER>";

        /// <summary>
        /// Encrypts UTF-8 text with Rijndael in CBC mode and returns Base64. Zero padding fills the
        /// last 16-byte block: a 17-byte id becomes 32 encrypted bytes, which is 44 Base64
        /// characters.
        /// </summary>
        public string Encrypt(string plainText)
        {
            // Get the bytes of the string
            var bytesToBeEncrypted = Encoding.UTF8.GetBytes(plainText);

            byte[] bytesEncrypted;

            using (var encryptor = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros })
            {
                // The 32-byte key is derived with PBKDF2 from the fixed password and salt, so
                // Encrypt and Decrypt obtain the same key.
                var pdb = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey));
                encryptor.Key = pdb.GetBytes(32);
                // The IV text must encode to 16 ASCII bytes, the block size, or assigning it
                // throws.
                encryptor.IV = Encoding.ASCII.GetBytes(VIKey);
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        // FlushFinalBlock writes the padded last block before the buffer is read
                        // out.
                        cs.FlushFinalBlock();
                        bytesEncrypted = ms.ToArray();
                        cs.Close();
                    }
                    ms.Close();
                }
            }

            return Convert.ToBase64String(bytesEncrypted);
        }

        /// <summary>
        /// Reverses Encrypt with padding set to None, because zero padding cannot be told apart
        /// from the text; trailing NUL characters are trimmed afterwards. As a result, text that
        /// itself ends in NULs loses them.
        /// </summary>
        public string Decrypt(string encryptedText)
        {            
            // Throws FormatException when the text is not valid Base64, for example a saved file
            // that was edited by hand.
            var bytesToBeDecrypted = Convert.FromBase64String(encryptedText);

            string result = "";

            using (var encryptor = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None })
            {
                var pdb = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey));
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = Encoding.ASCII.GetBytes(VIKey);
                using (var ms = new MemoryStream(bytesToBeDecrypted))
                {
                    using (var cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        // The plain text cannot be longer than the cipher bytes, so a buffer of
                        // that size holds the whole result.
                        Byte[] outarr = new Byte[bytesToBeDecrypted.Length];

                        int decryptcount = cs.Read(outarr, 0, outarr.Length);

                        ms.Close();
                        cs.Close();

                        result = Encoding.UTF8.GetString(outarr, 0, decryptcount).TrimEnd("\0".ToCharArray());
                    }
                    
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the decrypted device id stored in the file for the current PID, which is the
        /// DeviceInformation id saved after a scan.
        /// </summary>
        public string GetConnectedBTDeviceAddress()
        {
            return Decrypt(readFromFile());
        }

    }
}
