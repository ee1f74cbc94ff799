/*
 * Code-behind of the configurator's XAML view, which only loads its markup.
 */
namespace Plugin.App.Wpf.Views
{
    public partial class ServeStickerConfiguratorView
    {
        public ServeStickerConfiguratorView()
        {
            InitializeComponent();
        }
    }
}
