/*
 * Drives a Phone through taps and picks, with the camera frame and the Bluetooth devices in range
 * set in NAVTAG_ variables, and checks the screen text and the toasts written to output. The
 * camera tests show a code's MAC reaching the form and a blank frame keeping the scanner open. The
 * Bluetooth tests show that the first Scanner tap only asks for location, that devices are
 * filtered and deduplicated by name, and how picking one fills the MAC on Android and on iOS.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Host;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xunit;
using ZXing;
using ZXing.QrCode;

public class DeviceTests : PhoneTest
{
    /// <summary>
    /// Five entries, of which the scan test expects only the first Navtag2-1 and navtag2-2 to be
    /// listed: Other, the nameless one and the second Navtag2-1 with another address are dropped.
    /// </summary>
    const string Devices = "Navtag2-1=AA:BB:CC:DD:EE:01;Other=11:22:33:44:55:66;=77:77:77:77:77:77;navtag2-2=<hidden>;Navtag2-1=AA:BB:CC:DD:EE:03";

    /// <summary>Writes the camera's frame, a PGM image holding the QR code, or blank for null.</summary>
    string Frame(string code)
    {
        var matrix = new QRCodeWriter().encode(code ?? "-", BarcodeFormat.QR_CODE, 120, 120);
        var pgm = new MemoryStream();
        pgm.Write(Encoding.ASCII.GetBytes($"P5\n{matrix.Width} {matrix.Height}\n255\n"));
        for (var y = 0; y < matrix.Height; y++)
            for (var x = 0; x < matrix.Width; x++) pgm.WriteByte(code != null && matrix[x, y] ? (byte)0 : (byte)255);
        File.WriteAllBytes(FilePath("frame.pgm"), pgm.ToArray());
        return FilePath("frame.pgm");
    }

    [Fact]
    public async Task BarcodeAsksForTheCameraAndPutsTheCodeWithoutColonsInTheMac()
    {
        Set("NAVTAG_CAMERA", Frame("AA:BB:CC:DD:EE:FF"));
        var screen = new Phone().Do("tap btnBarcode");
        Assert.Equal(PermissionStatus.Granted, await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>());
        Assert.StartsWith("== Nav Tag Install V2 ==\n", screen);
        Assert.Contains("entry txtMac: AABBCCDDEEFF [MAC address]\n", screen);
    }

    [Fact]
    public void ScannerStaysOpenOnAFrameWithoutCodeAndScansAgainWithTheCameraAllowed()
    {
        Set("NAVTAG_CAMERA", Frame(null));
        var phone = new Phone();
        // The scanner page has no title, and its status label is named after the page's private
        // field status.
        Assert.Equal("==  ==\nlabel status: no code found\n", phone.Do("tap btnBarcode"));
        Assert.Contains("entry txtMac:  [MAC address]\n", phone.Do("back"));

        Set("NAVTAG_CAMERA", Frame("11:22:33:44:55:66"));
        // The camera permission granted on the first tap stays in this Phone's store, so this tap
        // scans straight away.
        Assert.Contains("entry txtMac: 112233445566 [MAC address]\n", phone.Do("tap btnBarcode"));
    }

    [Fact]
    public void ScanAsksForLocationFirstThenListsNavtagDevicesOncePerName()
    {
        Set("NAVTAG_BLE", Devices);
        var phone = new Phone();
        phone.Do("tap btnBluettoth");
        Assert.EndsWith("list lstDevices:\n", phone.Do("tap btnScan"));
        Assert.DoesNotContain("toast", output.ToString());
        // Only the second tap scans and toasts, and each row shows the device's name and address.
        Assert.EndsWith("list lstDevices:\n  0: Navtag2-1 | AA:BB:CC:DD:EE:01\n  1: navtag2-2 | <hidden>\n", phone.Do("tap btnScan"));
        Assert.Contains("toast: Searching for devices...\n", output.ToString());
    }

    /// <summary>Opens the device list and taps Scanner twice: once for the permission, once to scan.</summary>
    static Phone Scanned(string devices)
    {
        Set("NAVTAG_BLE", devices);
        var phone = new Phone();
        phone.Do("tap btnBluettoth");
        phone.Do("tap btnScan");
        phone.Do("tap btnScan");
        return phone;
    }

    [Fact]
    public void ScanWithBluetoothOffShowsTheErrorAndEmptiesTheList()
    {
        var phone = Scanned(Devices);
        Set("NAVTAG_BLE_STATE", "Off");
        Assert.EndsWith("list lstDevices:\n", phone.Do("tap btnScan"));
        Assert.EndsWith("toast: Bluetooth is off. Please turn it on.\n", output.ToString());
    }

    [Fact]
    public void PickingADeviceOpensAFreshFormWithItsAddressAsMac()
    {
        var phone = Scanned(Devices);
        var screen = phone.Do("pick lstDevices 0");
        Assert.StartsWith("== Nav Tag Install V2 ==\nmenu: Info | Delete\n", screen);
        Assert.Contains("entry txtMac: AABBCCDDEE01 [MAC address]\n", screen);

        phone.Do("tap btnBluettoth");
        phone.Do("tap btnScan");
        // The permission is still held, so one Scanner tap fills the list, and navtag2-2's
        // address, which is not a MAC, leaves the field empty.
        Assert.Contains("entry txtMac:  [MAC address]\n", phone.Do("pick lstDevices 1"));
    }

    [Fact]
    public void OnIosThePickedMacComesFromTheName()
    {
        Set("NAVTAG_PLATFORM", "iOS");
        var phone = Scanned("Navtag2-255=a;navtag2-16=b;Navtag2-x=c");
        // On iOS the MAC is D1F018 followed by the name's number as two hex digits: 255 gives FF
        // and 16 gives 10, while x, which is no number, gives an empty field.
        Assert.Contains("entry txtMac: D1F018FF [MAC address]\n", phone.Do("pick lstDevices 0"));
        foreach (var (index, mac) in new[] { (1, "D1F01810"), (2, "") })
        {
            phone.Do("tap btnBluettoth");
            phone.Do("tap btnScan");
            Assert.Contains($"entry txtMac: {mac} [MAC address]\n", phone.Do($"pick lstDevices {index}"));
        }
    }
}
