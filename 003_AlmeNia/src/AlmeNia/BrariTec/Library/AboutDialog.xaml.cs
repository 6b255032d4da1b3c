/*
 * Shows an about window that loads an RTF text from the resources, displays the entry assembly's
 * version and, when the license check succeeds, the license key and a deactivate button. The
 * license manager is created and queried once in the constructor, and its reply is kept in
 * licenseStatus so the deactivate handler can pass the token back to it. Holding left Ctrl while
 * clicking OK swaps the title text with another resource string and back instead of closing.
 * Closing the window always notifies the options view model.
 */
using AlmeNia.LicenseMgr;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlmeNia.BrariTec.Library
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        /// <summary>
        /// Created once per dialog and reused by the deactivate handler, so both calls go through
        /// the same manager instance.
        /// </summary>
        private ILicensing licenseMgr;
        /// <summary>
        /// Starts as the reply from the validity check and is replaced by the deactivation reply,
        /// whose Success then decides whether the app exits.
        /// </summary>
        private LicenseReply licenseStatus;

        /// <summary>
        /// Holds the original title while the alternate text is shown; null or empty means the
        /// original title is on screen.
        /// </summary>
        private string saveText;
        /// <summary>
        /// Set and cleared only by left Ctrl events on the OK button, so right Ctrl or a press
        /// while another control has focus is not seen.
        /// </summary>
        private bool controlKeyDown;

        public AboutDialog()
        {
            InitializeComponent();
            this.licenseMgr = new DigitalLicenseMgr();
            licenseStatus = licenseMgr.IsLicenseValid();
            // The RTF resource is a string, so it is encoded to UTF-8 bytes and wrapped in a
            // stream because the selection loader only reads from a stream.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(Properties.Resources.EULA));
            richTextBox.Selection.Load(stream, System.Windows.DataFormats.Rtf);

            string version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            LabelVersion.Content = version;

            // Without a valid license, the button and key label keep whatever state the XAML gives
            // them.
            if (licenseStatus.Success)
            {
                DeactivateButton.Visibility = Visibility.Visible;
                LabelKey.Content = licenseStatus.LicenseKey;
            }
            this.Closed += AboutDialog_Closed;
        }

        private void AboutDialog_Closed(object sender, EventArgs e)
        {
            Locator.OptViewModel.AboutDlgClosed();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (controlKeyDown)
            {
                // Each Ctrl+click toggles: the first saves the title and shows the alternate text,
                // the second restores the title and clears saveText.
                if (string.IsNullOrEmpty(saveText))
                {
                    saveText = TitleText.Text;
                    TitleText.Text = Properties.Resources.EASTER_EGG;
                }
                else
                {
                    TitleText.Text = saveText;
                    saveText = null;
                }
            }
            else
            {
                this.Close();
            }
        }

        private void DeactivateButton_Click(object sender, RoutedEventArgs e)
        {
            ResetConfirmation resetConfirmation = new ResetConfirmation(this, Properties.Resources.DEACTIVATE,
                                                    Properties.Resources.DEACTIVATE_LICENSE, Properties.Resources.DEACTIVATE_SUB);
            resetConfirmation.ShowDialog();
            if (resetConfirmation.ShouldReset)
            {
                // Uses the token from the earlier reply, then overwrites licenseStatus with the
                // deactivation result.
                licenseStatus = licenseMgr.DectivateLicense(licenseStatus.Token);
                if (licenseStatus.Success)
                {
                    // The stored key and token are removed only after the deactivation succeeds,
                    // and then the whole process exits with code 0.
                    licenseMgr.RemoveKeyAndToken();
                    this.Close();
                    Environment.Exit(0);
                }
                else
                {
                    // On failure the dialog stays open and the license data is left in place.
                    MessageBox.Show(Properties.Resources.COULD_NOT_DEACTIVATE);
                }
            }
        }

        private void OKButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl)
            {
                controlKeyDown = true;
            }
        }

        private void OKButton_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl)
            {
                controlKeyDown = false;
            }
        }
    }

}
