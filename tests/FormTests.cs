/*
 * Starts a Phone on the form and checks its text: the translated labels and placeholders, the
 * plate field that turns upper case, the name and client suggestions built from stored history,
 * the Info popup, and Delete. The JSON given to Store holds names and clients as lists with each
 * item ending in |. The two history buttons are enabled only when such a list is stored.
 */
using Host;
using Xunit;

public class FormTests : PhoneTest
{
    [Fact]
    public void StartShowsTheTranslatedFormWithMoreButtonsOnlyForStoredHistory()
    {
        var screen = new Phone().Do("show");
        Assert.StartsWith("== Nav Tag Install V2 ==\nmenu: Info | Delete\nlabel: Navtag\n", screen);
        Assert.Contains("entry txtMac:  [MAC address]\n", screen);
        Assert.Contains("label: Vehicle\nentry txtMark:  [Licence plate]\n", screen);
        Assert.Contains("button btnMoreNames: more.png (disabled)\n", screen);
        Assert.Contains("button btnMoreClients: more.png (disabled)\n", screen);
        Assert.EndsWith("button btnSend: Send\n", screen);

        Store("{\"names\":\"A|B|A|\",\"clients\":\"C|\"}");
        var phone = new Phone();
        Assert.Contains("button btnMoreClients: more.png\n", phone.Do("show"));
        // A|B|A| lists A and B once each. The entry and the list both carry the name txtNames
        // because Walk names the parts of a named view after that view.
        Assert.Contains("entry txtNames:  [Name]\nlist txtNames:\n  0: A\n  1: B\nbutton btnMoreNames: more.png\n", phone.Do("tap btnMoreNames"));
    }

    [Fact]
    public void PlateTurnsUpperCase()
    {
        Assert.Contains("entry txtMark: AB12CD [Licence plate]\n", new Phone().Do("type txtMark ab12cd"));
    }

    [Fact]
    public void SuggestionsOfferStoredNamesAndClientsAndPickingFillsTheBox()
    {
        Store("{\"names\":\"Hans|\",\"clients\":\"Acme|Beta|\"}");
        var phone = new Phone();
        // Typing opens the suggestion list, and picking an item puts it in the text and closes the
        // list, so the button follows the entry directly.
        Assert.Contains("entry txtNames: H [Name]\nlist txtNames:\n  0: Hans\nbutton", phone.Do("type txtNames H"));
        Assert.Contains("entry txtNames: Hans [Name]\nbutton", phone.Do("pick txtNames 0"));
        Assert.Contains("list txtClient:\n  0: Acme\n  1: Beta\nbutton", phone.Do("tap btnMoreClients"));
        Assert.Contains("entry txtClient: Beta [Client name]\nbutton", phone.Do("pick txtClient 1"));
    }

    [Fact]
    public void InfoShowsAboveTheFormAndItsButtonClosesIt()
    {
        var phone = new Phone();
        // The version is the assembly's version cut to its first three parts.
        Assert.Equal("== Info ==\nlabel: Nav Tag Install V2\nlabel lblVersion: Version 2.0.0\nbutton btnClose: OK\n", phone.Do("tap Info"));
        Assert.StartsWith("== Nav Tag Install V2 ==\n", phone.Do("tap btnClose"));
    }

    [Fact]
    public void DeleteEmptiesQueueNamesAndClientsForGood()
    {
        // data_send holds a JSON array inside a string value.
        Store("{\"names\":\"Hans|\",\"clients\":\"Acme|\",\"data_send\":\"[{\\\"mac\\\":\\\"AABBCCDDEEFF\\\"}]\"}");
        var screen = new Phone().Do("tap Delete");
        Assert.Contains("toast: History deleted.\n", output.ToString());
        Assert.Contains("button btnMoreNames: more.png (disabled)\n", screen);
        Assert.Contains("button btnMoreClients: more.png (disabled)\n", screen);

        // A new Phone loads the stored properties again, which shows that Delete emptied them for
        // good and not just on screen.
        screen = new Phone().Do("show");
        Assert.Contains("button btnMoreNames: more.png (disabled)\n", screen);
        foreach (var key in new[] { "data_send", "names", "clients" }) Assert.Equal("", (string)Stored[key]);
    }
}
