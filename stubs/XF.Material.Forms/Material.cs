// Stand-in for the XF.Material.Forms package: the configuration types that App.xaml sets, Init
// that takes the configuration from the app's resources, and the text field of MainPage.xaml.
using System;
using Xamarin.Forms;
using XF.Material.Forms.Resources;

namespace XF.Material.Forms.Resources
{
    public class MaterialColorConfiguration
    {
        public Color Background { get; set; }
        public Color Error { get; set; }
        public Color OnBackground { get; set; }
        public Color OnError { get; set; }
        public Color OnPrimary { get; set; }
        public Color OnSecondary { get; set; }
        public Color OnSurface { get; set; }
        public Color Primary { get; set; }
        public Color PrimaryVariant { get; set; }
        public Color Secondary { get; set; }
        public Color SecondaryVariant { get; set; }
        public Color Surface { get; set; }
    }

    public class MaterialConfiguration
    {
        public MaterialColorConfiguration ColorConfiguration { get; set; }
    }
}

namespace XF.Material.Forms
{
    public static class Material
    {
        public static void Init(Application app, string key)
        {
            // Init here only checks that the key holds a MaterialConfiguration, and none of its
            // colors are applied to the app.
            if (!app.Resources.TryGetValue(key, out var value) || !(value is MaterialConfiguration))
            {
                throw new ArgumentException("No MaterialConfiguration under the resource key " + key);
            }
        }
    }
}

namespace XF.Material.Forms.UI
{
    public enum MaterialTextFieldInputType { Plain }

    /// <summary>An entry whose TextChanged has the field itself as sender.</summary>
    public class MaterialTextField : ContentView
    {
        readonly Entry entry = new Entry();

        public MaterialTextField()
        {
            Content = entry;
            entry.TextChanged += (sender, args) => TextChanged?.Invoke(this, args);
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public string Text { get => entry.Text; set => entry.Text = value; }
        public string Placeholder { get => entry.Placeholder; set => entry.Placeholder = value; }
        public Color TextColor { get => entry.TextColor; set => entry.TextColor = value; }
        public Color PlaceholderColor { get => entry.PlaceholderColor; set => entry.PlaceholderColor = value; }
        /// <summary>
        /// These three are only stored and nothing reads them, so they change neither the look nor
        /// the input of the field here.
        /// </summary>
        public MaterialTextFieldInputType InputType { get; set; }
        public bool FloatingPlaceholderEnabled { get; set; }
        public bool AlwaysShowUnderline { get; set; }
    }
}
