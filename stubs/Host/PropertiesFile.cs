// Stand-in for the phone's store of Application.Properties: a JSON file in the folder NAVTAG_DATA
// (unset: the working folder), kept between runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace Host
{
    public class PropertiesFile : IDeserializer
    {
        readonly string path = Path.Combine(Environment.GetEnvironmentVariable("NAVTAG_DATA") ?? "", "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(
            File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : null);

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}
