namespace navtaginstallv2 {
    public partial class App : global::Xamarin.Forms.Application {
        public App() {
            InitializeComponent();
            // Runs after InitializeComponent, which loads the "Material.Configuration" resource
            // this key looks up.
            global::XF.Material.Forms.Material.Init(this, "Material.Configuration");
            // The navigation stack shows the page Title in a bar.
            MainPage = new global::Xamarin.Forms.NavigationPage(
                new global::navtaginstallv2.MainPage { Title = "Nav Tag Install V2" }
                );
        }

        protected override void OnStart() {
            // Handle when your app starts  
        }

        protected override void OnSleep() {
            // Handle when your app sleeps  
        }

        protected override void OnResume() {
            // Handle when your app resumes  
        }
    }
}
