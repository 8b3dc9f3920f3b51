// Stand-in for the install server. Listens on the loopback URL it is given, the address path of
// MainPage on http://127.0.0.1:PORT/, and checks each posted record: accepted ones are appended
// to records.txt in the working folder and printed, with the answer "OK"; else "Error: REASON".
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Server
{
    public static class InstallServer
    {
        public static void Main(string[] args) => Run(args[0]).Wait();

        public static async Task Run(string url)
        {
            if (!new Uri(url).IsLoopback) throw new ArgumentException("Loopback addresses only: " + url);
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("listening on " + url);
            while (true)
            {
                var context = await listener.GetContextAsync();
                var form = HttpUtility.ParseQueryString(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                var answer = Check(form);
                if (answer == "OK")
                {
                    var record = string.Join("\t", form.AllKeys.Select(key => key + "=" + form[key]));
                    File.AppendAllText("records.txt", record + "\n");
                    Console.WriteLine(record);
                }
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer));
                context.Response.Close();
            }
        }

        static string Check(NameValueCollection form)
        {
            var mac = (form["mac"] ?? "").Replace(":", "").Replace("-", "");
            if (mac.Length != 12 || !mac.All(Uri.IsHexDigit)) return "Error: the MAC must be 12 hex digits";
            var empty = new[] { "monteur", "kennzeichen", "mandantenname", "zeit" }.FirstOrDefault(key => string.IsNullOrEmpty(form[key]));
            return empty == null ? "OK" : "Error: " + empty + " is empty";
        }
    }
}
