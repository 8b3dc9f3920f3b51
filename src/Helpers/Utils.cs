/*
 * Shows short toast messages through Acr.UserDialogs, red for errors and green for success, each
 * lasting 3000 ms. Two overloads show a message given by the caller. The others read a localized
 * text from the shared resource file, in the culture captured when the Utils object is created.
 */
using Acr.UserDialogs;
using MultilingualSample.Droid.Helpers;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;

namespace navtaginstallv2.Helpers
{
    class Utils
    {
        /// <summary>
        /// Fixed colors used by every toast: dark red for errors, green for success.
        /// </summary>
        private static readonly System.Drawing.Color RedColor = System.Drawing.Color.FromArgb(163, 8, 8);
        private static readonly System.Drawing.Color GreenColor = System.Drawing.Color.FromArgb(9, 153, 93);
        private const string ResourceId = "navtaginstallv2.AppResources";

        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId,
            typeof(TranslateExtension).GetTypeInfo().Assembly));
        CultureInfo ci = Plugin.Multilingual.CrossMultilingual.Current.CurrentCultureInfo;
        /// <summary>
        /// Shows the "NoConnection" resource text.
        /// </summary>
        public void showToastError()
        {
            ToastConfig toastConfigError = new ToastConfig(resmgr.Value.GetString("NoConnection", ci));
            toastConfigError.SetDuration(3000);
            toastConfigError.SetBackgroundColor(RedColor);
            UserDialogs.Instance.Toast(toastConfigError);
        }
        public void showToastError(string message)
        {
            ToastConfig toastConfigError = new ToastConfig(message);
            toastConfigError.SetDuration(3000);
            toastConfigError.SetBackgroundColor(RedColor);
            UserDialogs.Instance.Toast(toastConfigError);
        }
        public void showToastSuccess(int number)
        {
            // The number follows the "Successfully" text directly with no added space, e.g. 3 is
            // appended as "3".
            ToastConfig toastConfigSuccess = new ToastConfig(resmgr.Value.GetString("Successfully", ci) + number.ToString());
            toastConfigSuccess.SetDuration(3000);
            toastConfigSuccess.SetBackgroundColor(GreenColor);
            UserDialogs.Instance.Toast(toastConfigSuccess);
        }
        public void showToastSuccess(string message)
        {
            ToastConfig toastConfigSuccess = new ToastConfig(message);
            toastConfigSuccess.SetDuration(3000);
            toastConfigSuccess.SetBackgroundColor(GreenColor);
            UserDialogs.Instance.Toast(toastConfigSuccess);
        }

    }
}
