// Stand-in for the ZXing.Net.Mobile.Forms package and the phone's camera: a moment after the page
// appears, the camera's frame (NAVTAG_CAMERA, a binary greyscale PGM image) is decoded with
// ZXing.Net and OnScanResult is raised once. With no frame or no code the page says so and stays.
// As it decodes one frame each time the page appears, setting IsScanning false leaves nothing to stop.
using System;
using System.IO;
using System.Text;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        readonly Label status = new Label();

        public ZXingScannerPage() => Content = status;

        public event Action<Result> OnScanResult;

        public bool IsScanning { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
            {
                var path = Environment.GetEnvironmentVariable("NAVTAG_CAMERA");
                if (!File.Exists(path)) status.Text = "no camera frame";
                else if (Decode(File.ReadAllBytes(path)) is Result result) OnScanResult?.Invoke(result);
                else status.Text = "no code found";
                return false;
            });
        }

        static Result Decode(byte[] pgm)
        {
            int pos = 0;
            string Next()
            {
                while (char.IsWhiteSpace((char)pgm[pos])) pos++;
                int start = pos;
                while (!char.IsWhiteSpace((char)pgm[pos])) pos++;
                return Encoding.ASCII.GetString(pgm, start, pos - start);
            }
            if (Next() != "P5") return null;
            int width = int.Parse(Next()), height = int.Parse(Next());
            Next();
            var pixels = new byte[width * height];
            Array.Copy(pgm, pos + 1, pixels, 0, pixels.Length);
            var source = new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
            return new BarcodeReaderGeneric().Decode(source);
        }
    }
}
