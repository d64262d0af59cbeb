/*
 * Handles sign-in for the installer: it reads an email and a password or access key, registers the
 * installation, requests a license, saves the email and then opens the next dialog through
 * Utilities. In interactive use, key handlers turn the sign-in button on and off, and a show/hide
 * toggle keeps the password in exactly one of two controls, the masked box or the plain text box.
 * In silent mode the constructor does all the work with no user input. It takes the email and
 * access key from GlobalVariables, keeps the window minimized, and ends the process on any failure
 * after logging the reason. Window_Loaded fills in an email stored in the registry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Win32;
using System.Diagnostics;

namespace MelleTor
{
    /// <summary>
    /// Interaction logic for AuthWindow.xaml
    /// </summary>
    public partial class AuthWindow : Window
    {
        #region Constructors
        /// <summary>
        /// In silent mode, authentication runs here inside the constructor, before the window has
        /// loaded. Any missing parameter or failed step writes to the log and ends the process,
        /// because no user is present to correct it.
        /// </summary>
        public AuthWindow()
        {
            InitializeComponent();
            Title = Constants.WINDOW_TITLE;
            this.MouseDown += Window_MouseDown;
            // Sign-in starts disabled; EnableDisableOkBtn enables it only after keystrokes leave
            // both the email and a password field non-empty.
            this.DisableOkBtn();
            if (GlobalVariables.bSilentInstallation)
            {
                // Every state change is forced back to Minimized, so a silent run cannot be
                // restored into an interactive window.
                StateChanged += Window_StateChanged;
                WindowState = WindowState.Minimized;

                if (String.IsNullOrEmpty(GlobalVariables.strUserEmail))
                {
                    Logger.WriteToLog("Silent installation Error: Email parameter is either null or empty");
                    Environment.Exit(0);
                    Application.Current.Shutdown();
                }

                if (String.IsNullOrEmpty(GlobalVariables.strAccessKey))
                {
                    Logger.WriteToLog("Silent installation Error: Access key parameter is either null or empty");
                    Environment.Exit(0);
                    Application.Current.Shutdown();
                }

                // The email is copied into the user name box because AuthenticateUser saves that
                // box's text, so silent and interactive runs store the email the same way.
                UserNameEntryBox.Text = GlobalVariables.strUserEmail;
                AuthenticateUser();
            }
        }
        #endregion

        private void Window_StateChanged(object sender, EventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string strExistingEmailId = String.Empty;
            Utilities.RemoveYearFromTIRegistry();
            // OpenSubKey returns null when the key does not exist. In that case, and when the
            // stored email is empty, focus goes to the email box. When an email is found, it is
            // filled in and focus moves straight to the password.
            RegistryKey installKey = Registry.CurrentUser.OpenSubKey(Constants.TI_EMAIL_KEY);
            if (installKey != null)
            {
                // The "" default keeps ToString from failing when the key exists but has no Email
                // value.
                strExistingEmailId = installKey.GetValue("Email", "").ToString();
                if (!string.IsNullOrEmpty(strExistingEmailId))
                {
                    UserNameEntryBox.Text = strExistingEmailId;
                    PasswordEntryBox.Focus();
                }
                else
                {
                    UserNameEntryBox.Focus();
                }
            }
            else
            {
                UserNameEntryBox.Focus();
            }

        }

        /// <summary>
        /// Left-button presses anywhere on the window start DragMove, which lets the user drag the
        /// window.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void AuthSignInBtn_Click(object sender, RoutedEventArgs e)
        {
            AuthenticateUser();
        }

        /// <summary>
        /// Registration comes first, then the license request, and the license is asked for only
        /// after registration succeeds. The email is saved only after both steps return
        /// AUTH_SUCCESS. Silent mode passes the access key instead of the typed password.
        /// </summary>
        private void AuthenticateUser()
        {
            // Clearing the status strip first means a retry does not show the error from the
            // previous attempt.
            authStatusStripLbl.Content = string.Empty;
            string userPass = string.Empty;
            // Only the visible password control holds the text, because the show/hide handlers
            // empty the hidden one. Reading the other control would give an empty string.
            if (PasswordEntryBox.Visibility == System.Windows.Visibility.Visible)
            {
                userPass = PasswordEntryBox.Password;
            }
            else if (PasswordEntryTextBox.Visibility == System.Windows.Visibility.Visible)
            {
                userPass = PasswordEntryTextBox.Text;
            }

            cdsVblErrCode cdsVblResult;
            if (GlobalVariables.bSilentInstallation)
            {
                cdsVblResult = Utilities.RegisterInstallation(GlobalVariables.strAccessKey);
            }
            else
            {
                cdsVblResult = Utilities.RegisterInstallation(userPass);
            }

            // On an interactive failure, the error text is shown and the window stays open so the
            // user can retry. On a silent failure, the process ends.
            if (cdsVblResult != cdsVblErrCode.AUTH_SUCCESS)
            {
                //failed
                if (GlobalVariables.bSilentInstallation)
                {
                    Logger.WriteToLog("Silent installation Error: " + Utilities.GetErrorMessage(cdsVblResult));
                    Environment.Exit(0);
                    Application.Current.Shutdown();
                }
                else
                {
                    authStatusStripLbl.Content = Utilities.GetErrorMessage(cdsVblResult);
                    return;
                }
            }

            cdsVblResult = Utilities.RequestLicense();

            if (cdsVblResult != cdsVblErrCode.AUTH_SUCCESS)
            {
                //failed
                if (GlobalVariables.bSilentInstallation)
                {
                    Logger.WriteToLog("Silent installation Error: " + Utilities.GetErrorMessage(cdsVblResult));
                    Environment.Exit(0);
                    Application.Current.Shutdown();
                }
                else
                {
                    authStatusStripLbl.Content = Utilities.GetErrorMessage(cdsVblResult);
                    return;
                }
            }

            // The user name box text is saved as typed; nothing here checks that it is a
            // well-formed email.
            Utilities.SaveUserPreferences(UserNameEntryBox.Text);

            // A silent run goes to the basic settings dialog. An interactive run shows the license
            // agreement first.
            if (GlobalVariables.bSilentInstallation)
            {
                Utilities.LaunchBasicSettingsDlg();
            }
            else
            {
                Utilities.LaunchLicenseAgreementDlg();
            }
            // The window closes only after the next dialog has been launched.
            this.Close();
        }

        /// <summary>
        /// Cancel ends the whole process, not just this window.
        /// </summary>
        private void AuthCancelBtnClickCB(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
            Application.Current.Shutdown();
        }

        private void UserNameEntryBox_KeyUp(object sender, KeyEventArgs e)
        {
            this.EnableDisableOkBtn();
        }

        private void PasswordEntryBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Caps Lock counts as on when the Toggled bit of its key state is set.
            bool bIsCapslockOn = (Keyboard.GetKeyStates(Key.Capital) & KeyStates.Toggled) == KeyStates.Toggled;
            if (bIsCapslockOn)
            {
                // The ToolTip property also serves as the "already shown" flag, so repeated
                // keystrokes with Caps Lock on do not create a stack of tooltips.
                if (PasswordEntryBox.ToolTip == null)
                {
                    //Create the ToolTip for the control  
                    ToolTip toolTip = new ToolTip();
                    toolTip.Content = "Caps Lock is on";
                    toolTip.PlacementTarget = sender as UIElement;
                    toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;

                    //Store the ToolTip in the ToolTip property of PasswordEntryBox  
                    PasswordEntryBox.ToolTip = toolTip;
                    toolTip.IsOpen = true;
                }
            }
            else
            {
                //Close it if the Tooptip is available and if Caps Lock is off  
                var toolTip = PasswordEntryBox.ToolTip as ToolTip;
                if (toolTip != null)
                    toolTip.IsOpen = false;

                // Clearing the property lets the next keystroke with Caps Lock on build a new
                // tooltip.
                PasswordEntryBox.ToolTip = null;
            }
            // Every key release in the password box re-checks the sign-in button and the help
            // text, so both follow the current contents.
            this.EnableDisableOkBtn();
            this.DisableHelpText();
        }

        /// <summary>
        /// Leaving the password box hides the Caps Lock tooltip and resets the flag, the same way
        /// turning Caps Lock off does.
        /// </summary>
        private void PasswordEntryBox_FocusOut(object sender, RoutedEventArgs e)
        {
            var toolTip = PasswordEntryBox.ToolTip as ToolTip;
            if (toolTip != null)
                toolTip.IsOpen = false;

            PasswordEntryBox.ToolTip = null;
        }

        /// <summary>
        /// The button is enabled when the email is non-empty and either password control is
        /// non-empty. For example, email "a" and an empty masked box with the plain box holding "x"
        /// enables it; an empty email always disables it.
        /// </summary>
        private void EnableDisableOkBtn()
        {
            if (UserNameEntryBox.Text.Length == 0 || (PasswordEntryBox.Password.Length == 0 && PasswordEntryTextBox.Text.Length == 0))
            {
                this.DisableOkBtn();
            }
            else
            {
                this.AuthSignInBtn.IsEnabled = true;
                this.EnableOkBtn();
            }
        }

        private void DisableHelpText()
        {
            // The help text shows only while both password controls are empty and hides as soon as
            // either one has text.
            if (PasswordEntryBox.Password.Length == 0 && PasswordEntryTextBox.Text.Length == 0)
            {
                this.PWDHelpText.Visibility = Visibility.Visible;
            }
            else
            {
                this.PWDHelpText.Visibility = Visibility.Hidden;
            }
        }
        private void EnableOkBtn()
        {
            this.AuthSignInBtn.IsEnabled = true;
        }

        private void DisableOkBtn()
        {
            this.AuthSignInBtn.IsEnabled = false;
        }

        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            // The window's close control ends the process, like Cancel.
            Environment.Exit(0);
            Application.Current.Shutdown();
        }

        private void Hyperlink_RequestNavigateInstHelp(object sender, RequestNavigateEventArgs e)
        {
            Utilities.LaunchInstallationHelp();
        }

        private void Hyperlink_RequestNavigateSysReq(object sender, RequestNavigateEventArgs e)
        {
            Utilities.LaunchSystemRequirement();
        }

        /// <summary>
        /// The masked text is copied into the plain box, the controls swap visibility, and the
        /// masked box is then emptied, so only the visible control holds the password.
        /// </summary>
        private void HidePwdButton_Click(object sender, RoutedEventArgs e)
        {
            this.PasswordEntryTextBox.Text = this.PasswordEntryBox.Password;
            this.PasswordEntryBox.Visibility = Visibility.Hidden;
            this.PasswordEntryTextBox.Visibility = Visibility.Visible;
            this.ShowPwdBtn.Visibility = Visibility.Visible;
            this.HidePwdBtn.Visibility = Visibility.Hidden;
            this.PasswordEntryBox.Password = "";
        }

        /// <summary>
        /// This is the reverse swap. Plain text goes back into the masked box and the plain box is
        /// emptied.
        /// </summary>
        private void ShowPwdButton_Click(object sender, RoutedEventArgs e)
        {
            this.PasswordEntryBox.Password = this.PasswordEntryTextBox.Text;
            this.PasswordEntryBox.Visibility = Visibility.Visible;
            this.PasswordEntryTextBox.Visibility = Visibility.Hidden;
            this.HidePwdBtn.Visibility = Visibility.Visible;
            this.ShowPwdBtn.Visibility = Visibility.Hidden;
            this.PasswordEntryTextBox.Text = "";
        }

        /// <summary>
        /// Gaining focus only shows the tooltip when Caps Lock is on. Hiding it is left to the
        /// key-up and focus-out handlers.
        /// </summary>
        void PasswordEntryBox_FocusIn(object sender, RoutedEventArgs e)
        {
            bool bIsCapslockOn = (Keyboard.GetKeyStates(Key.Capital) & KeyStates.Toggled) == KeyStates.Toggled;
            if (bIsCapslockOn)
            {
                if (PasswordEntryBox.ToolTip == null)
                {
                    //Create the ToolTip for the control  
                    ToolTip toolTip = new ToolTip();
                    toolTip.Content = "Caps Lock is on";
                    toolTip.PlacementTarget = sender as UIElement;
                    toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;

                    //Store the ToolTip in the ToolTip property of PasswordEntryBox  
                    PasswordEntryBox.ToolTip = toolTip;
                    toolTip.IsOpen = true;
                }
            }
        }
        private void Hyperlink_RequestNavigateTroubleLoggingIn(object sender, RequestNavigateEventArgs e)
        {
            // The page opens through Process.Start with the default handler for the address. A
            // failure is written to the log rather than shown to the user.
            try
            {
                var ps = new ProcessStartInfo("https://my.chipvendor.example");
                Process.Start(ps);
            }
            catch (Exception ex)
            {
                Logger.WriteToLog(ex.Message);
            }
            finally
            {
                // Handled is set in finally so the hyperlink's own navigation is suppressed
                // whether or not the launch succeeded.
                e.Handled = true;
            }
        }
    }
}
