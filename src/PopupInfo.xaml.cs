using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;

namespace navtaginstallv2
{
    /// <summary>
    /// Shows the app's name and version above the form; its button closes it.
    /// </summary>
    public partial class PopupInfo : PopupPage
    {
        public PopupInfo()
        {
            InitializeComponent();
            lblVersion.Text = "Version " + typeof(PopupInfo).Assembly.GetName().Version.ToString(3);
        }

        private async void BtnClose_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
