using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace QuadaRo.Updates.UI.PatchDownloader
{
    /// <summary>
    /// Interaction logic for CancelConfirm.xaml
    /// </summary>
    public partial class CancelConfirm : Window
    {
        public CancelConfirm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult closes this window and makes ShowDialog return true; it throws if
        /// the window wasn't shown modally.
        /// </summary>
        private void ContinueDownload_Button_Click(object sender, RoutedEventArgs e)
        {
            //A CheckFinalStatus() is called once the patch
            //download success/failure is claimed by the bits service
            DialogResult = true;
        }
    }
}
