/*
 * Main installer window that acts as the view for MainPresenter and walks the user through start,
 * version check, update or download, and exit with a single button. The constructor takes a
 * presenter from the shared container and attaches itself. Clicking Start swaps the button's
 * handler to OK and starts the version check. The presenter's result callbacks hide the progress
 * bar and re-enable the button. On an update or download failure, they also rewire the button so
 * it just closes the application.
 */
using System.Windows;
using System.Windows.Controls;
using Autofac;
using Installer.Core.Contracts;

namespace Installer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMainView
    {
        public MainWindow()
        {
            _presenter = GetContainer().Resolve<MainPresenter>();
            // Attach runs before InitializeComponent, so the named controls do not exist yet at
            // this point.
            _presenter.Attach(this, null);
            InitializeComponent();
            btnOK.Content = "Start";
            // Removing a handler that was never attached does nothing, so this only guarantees
            // that Start is the button's sole handler from this class.
            btnOK.Click -= OK_Button_Click;
            btnOK.Click += Start_Button_Click;
            lblCurrentStatus.Text = "Press Start";
            btnOK.IsEnabled = true;
        }

        private MainPresenter _presenter;

        public IContainer GetContainer()
        {
            return App.Container;
        }

        /// <summary>
        /// Appended to every result message, because each callback leaves the button enabled for
        /// the user to continue.
        /// </summary>
        readonly string pressOk = " Press OK to continue.";

        public void CheckNewVersions(bool success, string info)
        {
            // Both branches leave OK wired to OK_Button_Click, so either outcome lets the user go
            // on to run the application; only the message differs.
            if (success)
            {
                lblCurrentStatus.Text = "You have last version." + pressOk;
                spForProgressBar.Visibility = Visibility.Collapsed;
                btnOK.IsEnabled = true;
            }
            else
            {
                lblCurrentStatus.Text = info + pressOk;
                spForProgressBar.Visibility = Visibility.Collapsed;
                btnOK.IsEnabled = true;
            }
        }

        public void UpdatingApp()
        {
            lblCurrentStatus.Text = "Update application...";
        }
        public void DownloadingApp()
        {
            lblCurrentStatus.Text = "Download application...";
        }

        public void UpdateApplication(bool success, string info)
        {
            if (success)
            {
                lblCurrentStatus.Text = info + pressOk;
                spForProgressBar.Visibility = Visibility.Collapsed;
                btnOK.IsEnabled = true;
            }
            else
            {
                lblCurrentStatus.Text = info + pressOk;
                spForProgressBar.Visibility = Visibility.Collapsed;
                // On failure, OK stops running the application and simply exits. On success, the
                // existing OK_Button_Click handler stays in place.
                btnOK.Click -= OK_Button_Click;
                btnOK.Click += OK_Button_Close_Click;
                btnOK.IsEnabled = true;
            }
        }

        public void DownloadApplication(bool success, string info)
        {
            if (success)
            {
                lblCurrentStatus.Text = info + pressOk;
                spForProgressBar.Visibility = Visibility.Collapsed;
                btnOK.IsEnabled = true;
            }
            else
            {
                lblCurrentStatus.Text = info + pressOk;
                btnOK.Click -= OK_Button_Click;
                btnOK.Click += OK_Button_Close_Click;
                spForProgressBar.Visibility = Visibility.Collapsed;
                btnOK.IsEnabled = true;
            }
        }

        private async void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first so a second click cannot start another run while RunAppAsync is
            // awaited; shutdown follows once it completes.
            btnOK.IsEnabled = false;
            await _presenter.RunAppAsync();
            System.Windows.Application.Current.Shutdown();
        }
        private void OK_Button_Close_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }
        private void Start_Button_Click(object sender, RoutedEventArgs e)
        {
            lblCurrentStatus.Text = "Checking Application version...";
            btnOK.Content = "OK";
            // The handler is swapped so the next click goes to OK_Button_Click; the button stays
            // disabled until a result callback re-enables it.
            btnOK.Click -= Start_Button_Click;
            btnOK.Click += OK_Button_Click;
            btnOK.IsEnabled = false;
            spForProgressBar.Visibility = Visibility.Visible;
            // Not awaited, so the click handler returns at once and the outcome arrives through
            // the view's callbacks.
            _presenter.CheckLocalAppAsync();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Closing the window ends the whole application.
            System.Windows.Application.Current.Shutdown();
        }
    }

}
