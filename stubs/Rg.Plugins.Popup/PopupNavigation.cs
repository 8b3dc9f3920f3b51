// Stand-in for the Rg.Plugins.Popup package: popup pages are kept on a stack above the current
// page, where the Host shows them.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage { }
}

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();
        public IReadOnlyList<PopupPage> PopupStack => stack;

        public Task PushAsync(PopupPage page)
        {
            stack.Add(page);
            return Task.CompletedTask;
        }

        public Task PopAsync()
        {
            stack.RemoveAt(stack.Count - 1);
            return Task.CompletedTask;
        }
    }
}
