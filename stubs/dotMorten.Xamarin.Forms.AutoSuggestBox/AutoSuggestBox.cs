// Stand-in for the dotMorten.Xamarin.Forms.AutoSuggestBox package: an entry with a suggestion
// list under it, shown while the list is open and has items. Focus() and typing open it;
// choosing a suggestion puts it in the text and closes it.
using System;
using System.Collections;
using Xamarin.Forms;

namespace dotMorten.Xamarin.Forms
{
    public class AutoSuggestBoxTextChangedEventArgs : EventArgs { }

    public class AutoSuggestBox : ContentView
    {
        readonly Entry entry = new Entry();
        readonly ListView list = new ListView();
        bool open, setting;

        public AutoSuggestBox()
        {
            Content = new StackLayout { Children = { entry, list } };
            list.IsVisible = false;
            entry.TextChanged += (sender, args) =>
            {
                if (!setting) IsSuggestionListOpen = true;
                TextChanged?.Invoke(this, new AutoSuggestBoxTextChangedEventArgs());
            };
            list.ItemSelected += (sender, args) =>
            {
                if (args.SelectedItem == null) return;
                Text = args.SelectedItem.ToString();
                IsSuggestionListOpen = false;
                list.SelectedItem = null;
            };
        }

        public event EventHandler<AutoSuggestBoxTextChangedEventArgs> TextChanged;

        public string Text
        {
            get => entry.Text;
            set { setting = true; entry.Text = value; setting = false; }
        }

        public string PlaceholderText { get => entry.Placeholder; set => entry.Placeholder = value; }
        public Color TextColor { get => entry.TextColor; set => entry.TextColor = value; }
        public IList ItemsSource { get => (IList)list.ItemsSource; set { list.ItemsSource = value; Update(); } }
        public bool IsSuggestionListOpen { get => open; set { open = value; Update(); } }

        public new bool Focus()
        {
            IsSuggestionListOpen = true;
            return true;
        }

        void Update() => list.IsVisible = open && ItemsSource?.Count > 0;
    }
}
