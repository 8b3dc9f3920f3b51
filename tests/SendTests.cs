/*
 * These tests run the app against a real install server on a free loopback port, which
 * ServerFixture starts once for the class. Each test sets NAVTAG_SERVER to that server, fills the
 * form through Phone.Do commands and taps btnSend. It then checks records.txt, the console lines,
 * and the data_send queue in properties.json.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Host;
using Newtonsoft.Json.Linq;
using Server;
using Xunit;

/// <summary>The install server stand-in, on a free loopback port for the tests of this class.</summary>
public class ServerFixture
{
    public readonly string Url = $"http://127.0.0.1:{FreePort()}/kga.NavTagInstall/";

    public ServerFixture()
    {
        // Removing the old file means each Contains check on records.txt only sees records from
        // this test class.
        File.Delete("records.txt");
        // With no context captured, the server's awaits continue on the thread pool rather than on
        // the test runner's context; Run is started and not awaited.
        SynchronizationContext.SetSynchronizationContext(null);
        _ = InstallServer.Run(Url);
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused port, which is read back and then released.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

public class SendTests : PhoneTest, IClassFixture<ServerFixture>
{
    readonly ServerFixture server;

    public SendTests(ServerFixture server)
    {
        this.server = server;
        Set("NAVTAG_SERVER", server.Url);
    }

    static Phone Form(string mac, string plate)
    {
        var phone = new Phone();
        foreach (var command in new[] { "type txtMac " + mac, "type txtNames Hans", "type txtMark " + plate, "type txtClient Acme", "type txtRemarks front" })
            phone.Do(command);
        return phone;
    }

    /// <summary>
    /// data_send holds the unsent records as a JSON array in a string, and is "" once all have been
    /// sent.
    /// </summary>
    JArray Queued => JArray.Parse((string)Stored["data_send"]);

    [Fact]
    public void SendPostsTheRecordClearsTheFormAndOffersNameAndClient()
    {
        var phone = Form("AA:BB:CC:DD:EE:FF", "ab12cd");
        var screen = phone.Do("tap btnSend");
        // "zeit=2" matches only the first digit of the year, so the test passes whatever the
        // current time is; the plate arrives uppercased.
        Assert.Contains("mac=AA:BB:CC:DD:EE:FF\tmonteur=Hans\tkennzeichen=AB12CD\tmandantenname=Acme\tbemerkungen=front\tzeit=2", File.ReadAllText("records.txt"));
        Assert.StartsWith("loading: Sending...\n", output.ToString());
        // On success, the toast comes before the loading indicator is hidden.
        Assert.EndsWith("toast: Records sent: 1\nloading: hidden\n", output.ToString());
        Assert.Contains("entry txtMac:  [MAC address]\n", screen);
        Assert.Contains("entry txtMark:  [Licence plate]\n", screen);
        Assert.Contains("entry txtRemarks:  [Remarks]\n", screen);
        Assert.Equal("", (string)Stored["data_send"]);
        Assert.Contains("list txtNames:\n  0: Hans\n", phone.Do("tap btnMoreNames"));
        Assert.Contains("list txtClient:\n  0: Acme\n", phone.Do("tap btnMoreClients"));
    }

    [Fact]
    public void InvalidFieldsShowTheirErrorsAndNothingIsPosted()
    {
        // The MAC has 11 characters, one below the minimum of 12, and the plate has only one.
        var phone = Form("AABBCCDDEEF", "a");
        phone.Do("type txtNames H");
        var screen = phone.Do("tap btnSend");
        Assert.Contains("label ErrorMac: Enter a MAC address of 12 to 17 characters.\n", screen);
        Assert.Contains("label ErrorNames: Enter the fitter's name, at least 2 characters.\n", screen);
        Assert.Contains("label ErrorMark: Enter the licence plate, at least 2 characters.\n", screen);
        // Client "Acme" is valid, so its label is shown but empty.
        Assert.Contains("label ErrorClient: \n", screen);
        Assert.Equal("loading: Sending...\nloading: hidden\n", output.ToString());
        // Nothing was queued, so the properties file was never written.
        Assert.False(File.Exists(PropertiesPath));

        phone.Do("type txtClient A");
        Assert.Contains("label ErrorClient: Enter the client's name, at least 2 characters.\n", phone.Do("tap btnSend"));
    }

    [Fact]
    public void RefusedRecordsStayQueuedOncePerMacWhileTheOthersGo()
    {
        // The 12 Zs pass the length check, but the server refuses the record.
        var phone = Form("ZZZZZZZZZZZZ", "ab12cd");
        phone.Do("tap btnSend");
        Assert.Contains("toast: No connection to the server.\n", output.ToString());
        // A refused record keeps the MAC in the form, so only the plate has to be retyped.
        Assert.Contains("entry txtMac: ZZZZZZZZZZZZ [MAC address]\n", phone.Do("type txtMark xy99"));

        phone.Do("tap btnSend");
        // The second send replaces the queued record for the same MAC instead of adding another,
        // so the queue holds one record with plate XY99.
        Assert.Equal("XY99", (string)Assert.Single(Queued)["kennzeichen"]);

        phone.Do("type txtMac AA:BB:CC:DD:EE:01");
        phone.Do("tap btnSend");
        Assert.Contains("mac=AA:BB:CC:DD:EE:01\t", File.ReadAllText("records.txt"));
        Assert.Equal("ZZZZZZZZZZZZ", (string)Assert.Single(Queued)["mac"]);
        // Each of the three sends hides the loading indicator once.
        Assert.Equal(3, output.ToString().Split("loading: hidden\n").Length - 1);
    }

    [Fact]
    public void WithoutConnectionTheErrorShowsAndTheRecordGoesWithTheNextSend()
    {
        // Nothing listens on this fresh port, so the connection is refused.
        Set("NAVTAG_SERVER", $"http://127.0.0.1:{ServerFixture.FreePort()}/kga.NavTagInstall/");
        var phone = Form("AA:BB:CC:DD:EE:02", "cd34ef");
        phone.Do("tap btnSend");
        Assert.Matches("^loading: Sending...\nloading: hidden\ntoast: Connection refused", output.ToString());
        Assert.Equal("AA:BB:CC:DD:EE:02", (string)Assert.Single(Queued)["mac"]);
        var queued = Queued;
        // Backdating the queued record shows that it is sent later with its stored time, not with
        // the time of the next send.
        queued[0]["zeit"] = "2020/01/02 03:04:05";
        var stored = Stored;
        stored["data_send"] = queued.ToString();
        Store(stored.ToString());

        Set("NAVTAG_SERVER", server.Url);
        Form("AA:BB:CC:DD:EE:03", "cd34ef").Do("tap btnSend");
        // The queued record and the new one go out together.
        Assert.Contains("toast: Records sent: 2\n", output.ToString());
        var records = File.ReadAllText("records.txt");
        Assert.Contains("mac=AA:BB:CC:DD:EE:02\tmonteur=Hans\tkennzeichen=CD34EF\tmandantenname=Acme\tbemerkungen=front\tzeit=2020/01/02 03:04:05\t", records);
        Assert.Contains("mac=AA:BB:CC:DD:EE:03\t", records);
    }
}
