using Plugin.Multilingual;
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MultilingualSample.Droid.Helpers
{
    /// <summary>
    /// Gives the text of the key Text from AppResources, in the current culture, for XAML's
    /// {translator:Translate Text=...}.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        private const string ResourceId = "navtaginstallv2.AppResources";

        private static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId,
            typeof(TranslateExtension).GetTypeInfo().Assembly));

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return resmgr.Value.GetString(Text, CrossMultilingual.Current.CurrentCultureInfo);
        }
    }
}
