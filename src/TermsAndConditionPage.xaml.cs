/*
 * Code-behind for a XAML page whose markup compiles at build time; missing-doc-comment warnings
 * are silenced.
 */
#pragma warning disable 1591

namespace PririDor {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionPage : global::Xamarin.Forms.ContentPage {
        
        public TermsAndConditionPage() {
            // Builds the controls declared in the page's XAML.
            this.InitializeComponent();
        }
    }
}
