/*
 * Plain data holder of eight string properties, among them mac, Latitude and Longitude.
 */
using System;

namespace navtaginstallv2.Models
{
    class DataSend
    {
        public string mac { get; set; }
        public string monteur { get; set; }
        public string kennzeichen { get; set; }
        public string mandantenname { get; set; }
        public string bemerkungen { get; set; }
        public string zeit { get; set; }
        public String Latitude { get; set; }
        public String Longitude { get; set; }
    }
}
