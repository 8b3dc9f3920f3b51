/*
 * Base class for the app tests. Its constructor clears the NAVTAG_ server, platform, BLE and
 * camera variables, points NAVTAG_DATA at a new temporary folder, and sends Console.Out to a
 * StringWriter; Dispose undoes both. Environment variables and Console.Out are shared by the whole
 * process, so tests run one at a time.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test runs the app on a fresh Host with its own properties folder and reads what it prints.</summary>
public abstract class PhoneTest : IDisposable
{
    protected readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    readonly string data = Directory.CreateTempSubdirectory().FullName;

    protected PhoneTest()
    {
        // Clearing these keeps one test's settings from leaking into the next; a subclass sets the
        // ones it needs after this constructor has run.
        foreach (var name in new[] { "NAVTAG_SERVER", "NAVTAG_PLATFORM", "NAVTAG_BLE", "NAVTAG_BLE_STATE", "NAVTAG_CAMERA" })
            Environment.SetEnvironmentVariable(name, null);
        Environment.SetEnvironmentVariable("NAVTAG_DATA", data);
        Console.SetOut(output);
    }

    protected string PropertiesPath => FilePath("properties.json");

    protected JObject Stored => JObject.Parse(File.ReadAllText(PropertiesPath));

    protected void Store(string json) => File.WriteAllText(PropertiesPath, json);

    protected static void Set(string name, string value) => Environment.SetEnvironmentVariable(name, value);

    protected string FilePath(string name) => Path.Combine(data, name);

    public void Dispose()
    {
        Console.SetOut(console);
        // Deleting recursively removes properties.json and any other file the app wrote into the
        // folder.
        Directory.Delete(data, true);
    }
}
