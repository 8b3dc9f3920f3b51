// Stand-in for the Plugin.BLE package and the phone's Bluetooth radio. The radio is off when
// NAVTAG_BLE_STATE is "Off"; the devices in range are NAVTAG_BLE, "name=address;name=address".
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum BluetoothState { On, Off }

    public enum ScanMode { LowLatency }

    public class Device
    {
        public string Name { get; set; }
        /// <summary>The platform's device; as on Android, its ToString() is the address.</summary>
        public object NativeDevice { get; set; }
    }

    public class Adapter
    {
        public ScanMode ScanMode { get; set; }
        public bool IsScanning { get; private set; }
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;

        /// <summary>Reports each device in range once, in order.</summary>
        public async Task StartScanningForDevicesAsync()
        {
            IsScanning = true;
            foreach (var entry in (Environment.GetEnvironmentVariable("NAVTAG_BLE") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                await Task.Yield();
                var parts = entry.Split('=');
                var device = new Device { Name = parts[0] == "" ? null : parts[0], NativeDevice = parts[1] };
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            IsScanning = false;
        }
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public Device Device { get; set; }
    }
}

namespace Plugin.BLE
{
    public class CrossBluetoothLE
    {
        public static CrossBluetoothLE Current { get; } = new CrossBluetoothLE();
        public BluetoothState State => Environment.GetEnvironmentVariable("NAVTAG_BLE_STATE") == "Off" ? BluetoothState.Off : BluetoothState.On;
        public Adapter Adapter { get; } = new Adapter();
    }
}
