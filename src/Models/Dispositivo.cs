/*
 * One scanned device as listed: its name and address string.
 */
namespace navtaginstallv2.Models
{
    class Dispositivo
    {
        public string name { get; set; }
        public string mac { get; set; }
    }
}
