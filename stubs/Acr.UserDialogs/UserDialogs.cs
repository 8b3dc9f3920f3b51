// Stand-in for the Acr.UserDialogs package: there is no phone screen here, so toasts and the
// loading dialog are printed to the Host's screen.
using System;

namespace Acr.UserDialogs
{
    public class ToastConfig
    {
        public ToastConfig(string message) => Message = message;
        public string Message { get; }
        public void SetDuration(int millis) { }
        public void SetBackgroundColor(System.Drawing.Color color) { }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();
        public void Toast(ToastConfig config) => Console.WriteLine("toast: " + config.Message);
        public void ShowLoading(string title) => Console.WriteLine("loading: " + title);
        public void HideLoading() => Console.WriteLine("loading: hidden");
    }
}
