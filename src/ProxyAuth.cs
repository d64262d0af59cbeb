/*
 * Runs a sign-in window that collects a proxy user name and password and checks them with a HEAD
 * request through the default system proxy. On success it publishes them in GlobalVariables, saves
 * them to the credential store and closes. A masked and a plain-text password control swap
 * visibility; the password is kept only in the visible one, and AuthenticateProxy reads from that
 * one. Key-up handlers keep the sign-in button and help text in step with the fields and show a
 * Caps Lock tooltip. In silent installation the window stays minimized, and the process exits if
 * no proxy user name or password was supplied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Net;
using System.Diagnostics;
using System.Windows.Interop;
using System.Threading;
using System.Net.NetworkInformation;

namespace MelleTor
{
    public partial class ProxyAuth : Window
    {
        /// <summary>
        /// Shared between ValidateProxyCredentials, which sets it on every return path, and
        /// AuthenticateProxy, which shows it after a failed check.
        /// </summary>
        static string strProxyErrMessage = string.Empty;
        public ProxyAuth()
        {
            InitializeComponent();
            Title = "PSpice for Example Corp";
            this.MouseDown += Window_MouseDown;
            // The button stays disabled until a key-up handler sees a user name and a password in
            // either control.
            DisableOkBtn();
            if (GlobalVariables.bSilentInstallation)
            {
                // Paired with the line below, this keeps the window minimized for the whole silent
                // run.
                this.StateChanged += new EventHandler(Window_StateChanged);
                this.WindowState = System.Windows.WindowState.Minimized;

                if (string.IsNullOrEmpty(GlobalVariables.strProxyUser))
                {
                    Logger.WriteToLog("Silent installation Error: Proxy Username is either null or empty");
                    // The process ends here with exit code 1, so the window never appears when a
                    // silent run lacks a user name or password.
                    Environment.Exit(1);
                    System.Windows.Application.Current.Shutdown();
                }
                if (string.IsNullOrEmpty(GlobalVariables.strProxyPass))
                {
                    Logger.WriteToLog("Silent installation Error: Proxy password is either null or empty");
                    Environment.Exit(1);
                    System.Windows.Application.Current.Shutdown();
                }
                // Only the user name is prefilled. The password stays in GlobalVariables, and no
                // sign-in is started here.
                UserNameEntryBox.Text = GlobalVariables.strProxyUser;
            }
        }
        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Any attempt to restore or maximize the window is undone at once.
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove needs the left button held down, hence the button check; it lets a
                // left-press drag the window from any point.
                DragMove();
            }
        }

        private void Hyperlink_RequestNavigateSysReq(object sender, RequestNavigateEventArgs e)
        {
            Utilities.LaunchSystemRequirement();
        }

        private void Hyperlink_RequestNavigateInstHelp(object sender, RequestNavigateEventArgs e)
        {
            Utilities.LaunchInstallationHelp();
        }

        private void ShowPwdButton_Click(object sender, RoutedEventArgs e)
        {
            // The text is copied into the masked box before the swap, and the plain box is then
            // cleared, so the password lives in only one control at a time.
            PasswordEntryBox.Password = PasswordEntryTextBox.Text;
            PasswordEntryBox.Visibility = Visibility.Visible;
            PasswordEntryTextBox.Visibility = Visibility.Collapsed;
            HidePwdBtn.Visibility = Visibility.Visible;
            ShowPwdBtn.Visibility = Visibility.Collapsed;
            PasswordEntryTextBox.Text = "";
        }

        private void HidePwdButton_Click(object sender, RoutedEventArgs e)
        {
            // This is the reverse swap, with the same clearing of the hidden control.
            PasswordEntryTextBox.Text = PasswordEntryBox.Password;
            PasswordEntryBox.Visibility = Visibility.Collapsed;
            PasswordEntryTextBox.Visibility = Visibility.Visible;
            ShowPwdBtn.Visibility = Visibility.Visible;
            HidePwdBtn.Visibility = Visibility.Collapsed;
            PasswordEntryBox.Password = "";
        }

        private void PasswordEntryBox_FocusOut(object sender, RoutedEventArgs e)
        {
            // Closes and drops the Caps Lock tooltip so that the next focus or key-up with Caps
            // Lock on builds a new one.
            var tooltip = PasswordEntryBox.ToolTip as ToolTip;
            if (tooltip != null)
            {
                tooltip.IsOpen = false;
            }
            PasswordEntryBox.ToolTip = null;
        }
        private void EnableOkBtn()
        {
            ProxySignInBtn.IsEnabled = true;
        }
        private void DisableOkBtn()
        {
            ProxySignInBtn.IsEnabled = false;
        }
        private void EnableDisableOkBtn()
        {
            // The password can sit in either control, so the button is disabled only when the user
            // name is empty or both password controls are empty.
            if (UserNameEntryBox.Text.Length == 0 ||
                (PasswordEntryBox.Password.Length == 0 && PasswordEntryTextBox.Text.Length == 0))
            {
                DisableOkBtn();
                return;
            }

            ProxySignInBtn.IsEnabled = true;
            EnableOkBtn();
        }
        private void PasswordEntryBox_FocusIn(object sender, RoutedEventArgs e)
        {
            if ((Keyboard.GetKeyStates(Key.CapsLock) & KeyStates.Toggled) == KeyStates.Toggled)
            {
                // A tooltip is built only when none is attached, so repeated focus events don't
                // stack new tooltips.
                if (PasswordEntryBox.ToolTip == null)
                {
                    ToolTip capsLockTooltip = new ToolTip();

                    capsLockTooltip.Content = "Caps Lock is on";
                    capsLockTooltip.PlacementTarget = sender as UIElement;
                    capsLockTooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                    PasswordEntryBox.ToolTip = capsLockTooltip;
                    capsLockTooltip.IsOpen = true;
                }
            }
        }

        private void PasswordEntryBox_KeyUp(object sender, KeyEventArgs e)
        {
            if ((Keyboard.GetKeyStates(Key.CapsLock) & KeyStates.Toggled) == KeyStates.Toggled)
            {
                // This matches the focus-in check: only one Caps Lock tooltip is attached at a
                // time.
                if (PasswordEntryBox.ToolTip == null)
                {
                    ToolTip capsLockTooltip = new ToolTip();

                    capsLockTooltip.Content = "Caps Lock is on";
                    capsLockTooltip.PlacementTarget = sender as UIElement;
                    capsLockTooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                    PasswordEntryBox.ToolTip = capsLockTooltip;
                    capsLockTooltip.IsOpen = true;
                }
            }
            else
            {
                // When Caps Lock is off, any tooltip is closed and detached, so the next Caps Lock
                // press shows a fresh one.
                var tooltip = PasswordEntryBox.ToolTip as ToolTip;
                if (tooltip != null)
                {
                    tooltip.IsOpen = false;
                }
                PasswordEntryBox.ToolTip = null;
            }
            // Runs after every password key-up so the button and help text follow each change.
            EnableDisableOkBtn();
            DisableHelpText();
        }

        private void DisableHelpText()
        {
            // The help text shows only while both password controls are empty.
            if (PasswordEntryBox.Password.Length == 0 && PasswordEntryTextBox.Text.Length == 0)
            {
                PWDHelpText.Visibility = Visibility.Visible;
                return;
            }
            PWDHelpText.Visibility = Visibility.Hidden;
        }

        private void UserNameEntryBox_KeyUp(object sender, KeyEventArgs e)
        {
            EnableDisableOkBtn();
        }

        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            // This ends the whole process with exit code 0, not just this window.
            Environment.Exit(0);
            System.Windows.Application.Current.Shutdown();
        }

        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void Window_loaded(object sender, RoutedEventArgs e)
        {
            UserNameEntryBox.Focus();
        }
        private void ProxySignInBtn_Click(object sender, RoutedEventArgs e)
        {
            AuthenticateProxy();
        }

        private void AuthenticateProxy()
        {
            authStatusStripLbl.Content = string.Empty;
            string strUsername = string.Empty;
            string strPassword = string.Empty;
            strUsername = UserNameEntryBox.Text;
            // The password is read from whichever control is visible, because the hidden one is
            // cleared on each swap.
            if (PasswordEntryBox.Visibility == Visibility.Visible)
            {
                strPassword = PasswordEntryBox.Password;
            }
            else if (PasswordEntryTextBox.Visibility == Visibility.Visible)
            {
                strPassword = PasswordEntryTextBox.Text;
            }

            // On failure the window stays open, and the label shows the message that the
            // validation left in strProxyErrMessage.
            if (false == ValidateProxyCredentials(GlobalVariables.strProxyTestUrl, strUsername, strPassword))
            {
                authStatusStripLbl.Content = strProxyErrMessage;
                return;
            }
            
            GlobalVariables.strProxyUser = strUsername;
            GlobalVariables.strProxyPass = strPassword;

            // The checkbox only sets the global flag; the credential store below is written on
            // every successful sign-in either way.
            if (RememberProxy.IsChecked == true)
            {
                GlobalVariables.SaveProxyCredentials = true;
            }
            else
            {
                GlobalVariables.SaveProxyCredentials = false;
            }

            try
            {
                // The old entry is deleted first so that the write replaces it. Neither call
                // reports failure here: the delete result is ignored, and a failed write is only
                // logged.
                CredentialManager.DeleteCredentials("MELLETORPROXY");
                CredentialManager.AddDomainUserCredential("MELLETORPROXY", GlobalVariables.strProxyUser, GlobalVariables.strProxyPass);
                Utilities.HandleProxyIPCredentials();

            }
            catch (Exception ex)
            {
                // An exception while saving is logged, and the window still closes as after a
                // successful save.
                Logger.WriteToLog("Exception occured while saving credentials.");
                Logger.WriteToLog(ex.Message);
                Logger.WriteToLog(ex.StackTrace);
            }

            // Close runs on the application dispatcher's thread, and Invoke waits for it to
            // finish.
            System.Windows.Application.Current.Dispatcher.Invoke(new ThreadStart(delegate
            {
                Close();
            }), null);
        }

        public static bool ValidateProxyCredentials(string url, string username, string password)
        {
            Logger.WriteToLog("Validating proxy credentials");

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = WebRequest.DefaultWebProxy; 

            // If either field is empty, the logged-on user's default credentials are sent to both
            // the target and the proxy instead of the entered pair.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {

                request.Credentials = CredentialCache.DefaultCredentials;
                request.Proxy.Credentials= CredentialCache.DefaultCredentials;
            }
            else
            {

                request.Credentials = new NetworkCredential(username, password);
                // The same entered pair is used for the target server and for the proxy.
                request.Proxy.Credentials= new NetworkCredential(username, password);
            }

            // The timeout is 15 seconds. HEAD asks for headers only, which is enough to learn the
            // status code.
            request.Timeout = 15000;
            request.Method = "HEAD";

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // Only 200 counts as success. Any other status that doesn't throw leaves the
                    // using block and falls through to the generic message at the end.
                    if (response.StatusCode== HttpStatusCode.OK)
                    {
                        strProxyErrMessage = string.Empty;
                        return true;
                    }

                }
            }
            catch (WebException e)
            {
                Logger.WriteToLog(e.Message);
                // A WebException with no response, such as a timeout or a failed connection, skips
                // this block and ends at the generic message below.
                if (e.Response != null)
                {
                    using (WebResponse response = e.Response)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)response;
                        Logger.WriteToLog("Response error : " + httpResponse.StatusCode.ToString());
                        // A 407 status means the proxy rejected the credentials; any other error
                        // status gets the connect message instead.
                        if (httpResponse.StatusCode==HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            Logger.WriteToLog("Proxy authentication required");
                            strProxyErrMessage = "Unable to communicate with proxy server using entered credentials";
                            return false;
                        }
                        else
                        {
                            Logger.WriteToLog("Unable to connect using proxy server");
                            strProxyErrMessage = "Unable to connect to proxy server";
                            return false;
                        }
                    }
                }
            }
            // Reached for a non-200 status that didn't throw, or for a WebException without a
            // response. Exceptions of other types are not caught and reach AuthenticateProxy.
            strProxyErrMessage = "Unable to connect using proxy server";
            return false;
        }
    }
}
