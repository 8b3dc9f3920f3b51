// Stand-in for the phone's Xamarin.Forms platform and screen: creates the real App, sends
// Appearing to each page it shows, answers alerts, takes the typed commands and prints the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Plugin.Permissions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class Phone
    {
        readonly Platform platform;
        Page shown;

        static Phone()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"alert: {alert.Title}: {alert.Message} [{alert.Accept ?? alert.Cancel}]");
                // Each alert is answered at once, with Accept when it has one and with Cancel
                // otherwise, where a phone would wait for the user's tap.
                alert.SetResult(alert.Accept != null);
            });
        }

        public Phone()
        {
            platform = new Platform(Environment.GetEnvironmentVariable("NAVTAG_PLATFORM") ?? "Android");
            Device.PlatformServices = platform;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(platform);
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile());
            CrossPermissions.Current = new CrossPermissions();
            App = new navtaginstallv2.App();
        }

        public navtaginstallv2.App App { get; }

        /// <summary>The page on top: a popup above the navigation page's current page.</summary>
        public Page Top => (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? ((NavigationPage)App.MainPage).CurrentPage;

        /// <summary>Carries out one command, waits for all it set going and gives the screen.</summary>
        public string Do(string command)
        {
            var words = command.Split(new[] { ' ' }, 3);
            var name = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "tap":
                    var item = Top.ToolbarItems.FirstOrDefault(t => t.Text == name);
                    if (item != null && item.IsEnabled) ((IMenuItemController)item).Activate();
                    else if (Find<Button>(name) is Button button && button.IsEnabled) button.SendClicked();
                    else if (Find<ImageButton>(name) is ImageButton image && image.IsEnabled) image.SendClicked();
                    break;
                case "type":
                    Find<Entry>(name)?.Text = words.Length > 2 ? words[2] : "";
                    break;
                case "pick":
                    if (Find<ListView>(name) is ListView list) list.SelectedItem = list.ItemsSource.Cast<object>().ElementAtOrDefault(int.Parse(words[2]));
                    break;
                case "back":
                    if (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync();
                    else App.MainPage.SendBackButtonPressed();
                    break;
            }
            platform.Run();
            while (Top != shown)
            {
                shown?.SendDisappearing();
                (shown = Top).SendAppearing();
                platform.Run();
            }
            return Screen();
        }

        T Find<T>(string name) where T : Element =>
            Walk(Top).Where(e => e.Name == name).Select(e => e.Element).OfType<T>().FirstOrDefault();

        /// <summary>The visible elements in page order, each with its x:Name or that of the named view it is in.</summary>
        static IEnumerable<(string Name, Element Element)> Walk(Element root)
        {
            var fields = root.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
            IEnumerable<(string Name, Element Element)> Visit(Element element, string name)
            {
                name = fields.FirstOrDefault(f => f.GetValue(root) == element)?.Name ?? name;
                yield return (name, element);
                if (element is ListView) yield break;
                foreach (var child in ((IElementController)element).LogicalChildren)
                    if (!(child is VisualElement visual) || visual.IsVisible)
                        foreach (var inner in Visit(child, name)) yield return inner;
            }
            return Visit(root, null);
        }

        string Screen()
        {
            var page = Top;
            var screen = new StringBuilder($"== {page.Title} ==\n");
            if (page.ToolbarItems.Count > 0) screen.AppendLine("menu: " + string.Join(" | ", page.ToolbarItems.Select(t => t.Text)));
            foreach (var (name, element) in Walk(page))
            {
                var named = name == null ? "" : " " + name;
                var off = element is VisualElement { IsEnabled: false } ? " (disabled)" : "";
                switch (element)
                {
                    case Label label: screen.AppendLine($"label{named}: {label.Text}"); break;
                    case Button button: screen.AppendLine($"button{named}: {button.Text}{off}"); break;
                    case ImageButton image: screen.AppendLine($"button{named}: {(image.Source as FileImageSource)?.File}{off}"); break;
                    case Entry entry: screen.AppendLine($"entry{named}: {entry.Text} [{entry.Placeholder}]"); break;
                    case ListView list:
                        screen.AppendLine($"list{named}:");
                        var index = 0;
                        foreach (var row in list.ItemsSource ?? new object[0]) screen.AppendLine($"  {index++}: {Row(list, row)}");
                        break;
                }
            }
            return screen.ToString();
        }

        /// <summary>An item as its cell's labels show it.</summary>
        string Row(ListView list, object row)
        {
            if (list.ItemTemplate == null) return row.ToString();
            var cell = (ViewCell)list.ItemTemplate.CreateContent();
            cell.BindingContext = row;
            return string.Join(" | ", Walk(cell.View).Select(e => e.Element).OfType<Label>().Select(l => l.Text));
        }
    }
}
