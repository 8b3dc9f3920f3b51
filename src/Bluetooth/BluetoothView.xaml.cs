/*
 * Scans for Bluetooth LE devices and lets the user pick one to continue with. The scan button
 * checks location permission and the adapter state. It then subscribes to discovery events and
 * fills an observable list bound to the list view. Selecting an entry derives an address string
 * from that device and replaces the application's root page with MainPage, passing that address.
 * Messages come from the shared resource file in the culture read when the page is built, and are
 * shown as Utils toasts.
 */
using MultilingualSample.Droid.Helpers;
using Plugin.BLE;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace navtaginstallv2.Bluetooth
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothView : ContentPage
    {
        /// <summary>
        /// Bound as the list view's source in the constructor, so adding to or clearing it updates
        /// the screen directly.
        /// </summary>
        private ObservableCollection<Models.Dispositivo> deviceList;
        Helpers.Utils utils;
        private const string ResourceId = "navtaginstallv2.AppResources";

        /// <summary>
        /// Created on first use only; resources are looked up in the assembly that holds
        /// TranslateExtension.
        /// </summary>
        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId,
            typeof(TranslateExtension).GetTypeInfo().Assembly));
        /// <summary>
        /// Read once when the page is constructed, so later culture changes do not reach this
        /// page's messages.
        /// </summary>
        CultureInfo ci = Plugin.Multilingual.CrossMultilingual.Current.CurrentCultureInfo;

        public BluetoothView()
        {
            InitializeComponent();
            utils = new Helpers.Utils();
            deviceList = new ObservableCollection<Models.Dispositivo>();
            lstDevices.ItemsSource = deviceList;
        }

        private async void BtnScan_Clicked(object sender, EventArgs e)
        {
            var ble = CrossBluetoothLE.Current;
            var adapter = CrossBluetoothLE.Current.Adapter;
            var state = ble.State;

            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                // Without granted permission the method only asks for it and returns; the user
                // must tap again to scan.
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
                    return;
                }
                else
                {
                    if (state == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off)
                    {
                        // Empties the list when Bluetooth is off, so no stale devices stay on
                        // screen.
                        deviceList.Clear();
                        utils.showToastError(resmgr.Value.GetString("statusBle", ci));
                    }
                    else
                    {
                        utils.showToastSuccess(resmgr.Value.GetString("searchDevices", ci));
                        adapter.ScanMode = Plugin.BLE.Abstractions.Contracts.ScanMode.LowLatency;
                        adapter.DeviceDiscovered += (s, a) =>
                        {
                            Models.Dispositivo device = new Models.Dispositivo();
                            device.name = a.Device.Name;

                            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                            {
                                // On Android the native device's string form is kept as the
                                // address; other platforms store an empty one.
                                device.mac = a.Device.NativeDevice.ToString();
                            }
                            else
                            {
                                device.mac = "";
                            }

                            if (!this.deviceList.Contains(device) && (a.Device.NativeDevice).ToString() != "")
                            {
                                if (device.name == "" || device.name == null)
                                {
                                    device.name = "Unknown";
                                }

                                // Entries are told apart by name: a later device with an already
                                // listed name is dropped, even with a different address.
                                var devicesExist = deviceList.Where((l) => l.name == device.name).FirstOrDefault();
                                if (devicesExist == null)
                                {
                                    // Only names containing "Navtag2" or "navtag2" are listed;
                                    // other capitalisations such as "NAVTAG2", and "Unknown"
                                    // devices, never appear.
                                    if (device.name.Contains("Navtag2") || device.name.Contains("navtag2"))
                                    {
                                        deviceList.Add(device);

                                    }
                                }
                            }

                        };

                        // A running scan is left alone; otherwise the list is emptied and a new
                        // scan is awaited.
                        if (!ble.Adapter.IsScanning)
                        {
                            this.deviceList.Clear();
                            await adapter.StartScanningForDevicesAsync();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception from the permission check or the scan is shown as a red toast with
                // its message.
                utils.showToastError(ex.Message);
            }
        }

        private void LstDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var device = (Models.Dispositivo)((ListView)sender).SelectedItem;

            string macAddress = "";
            if (device.mac != null)
            {
                // Colons are removed, e.g. "AA:BB:CC" becomes "AABBCC".
                macAddress = device.mac.Replace(":", "");
            }
            
            if (macAddress.Contains("<"))
            {
                macAddress = "";
            }

            // On iOS, where no address was stored, one is built from the device name instead.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                if (Regex.IsMatch(device.name, @"\bNavtag2\b", RegexOptions.IgnoreCase))
                {
                    string[] valor = device.name.Split('-');
                    // A part after '-' that is not a whole number gives no address.
                    if (valor.Length > 1 && int.TryParse(valor[1], out int val))
                    {
                        // Example: "Navtag2-255" gives 255, hex "FF", address "D1F018FF".
                        string hex = val.ToString("X");
                        macAddress = "D1F018" + hex.ToUpper();
                    }
                }
            }


            // Replaces the whole root page, so this page is not kept on a back stack.
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new MainPage(macAddress) { Title = "Nav Tag Install V2"});
        }
    }
}
