/*
 * Shows the license text loaded from an embedded resource and gates the Next button on the
 * accept/reject radio buttons. Next opens the basic settings dialog and closes this window, while
 * the close button ends the whole process.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;

namespace MelleTor
{
    public partial class LicenseAgreementDlg : Window
    {
        private static string[] resourceNames = null;

        public LicenseAgreementDlg()
        {
            InitializeComponent();
            // Reject starts selected, so the user must actively choose accept to enable Next.
            RejectLicenseRadioBtn.IsChecked = true;
            this.Title = "PSpice for Northwind";
            // The name must match the embedded resource's manifest name, which is the default
            // namespace followed by the folder and file name.
            LicenseAgreementText.CustomText = GetTextFileContent("MelleTor.Resources.license.txt");
            TitleText.Text = "License Agreement";
            this.MouseDown += new MouseButtonEventHandler(Window_MouseDown);
        }

        private static string GetTextFileContent(string FileName)
        {
            string contents = string.Empty;
            resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();

            try
            {
                // A missing resource gives a null stream, which makes the StreamReader constructor
                // throw. The exception is logged and an empty string is returned.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FileName))
                using (StreamReader reader = new StreamReader(stream))
                {
                    contents = reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("GetTextFileContent: " + ex.Message);
            }

            return contents;
        }

        /// <summary>
        /// This is responsible for making the whole UI draggable
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// This is responsible for activating the Next button on window when user has accepted license terms.
        /// </summary>
        private void AcceptButtonClicked(object sender, RoutedEventArgs e)
        {
            // Each radio handler changes the Next button only when its state actually differs.
            if (!LicenceAgreementNextBtn.IsEnabled)
            {
                LicenceAgreementNextBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// This is responsible for deactivating the Next button on window when user has rejected license terms.
        /// </summary>
        private void RejectButtonClicked(object sender, RoutedEventArgs e)
        {
            if (LicenceAgreementNextBtn.IsEnabled)
            {
                LicenceAgreementNextBtn.IsEnabled = false;
            }
        }

        /// <summary>
        /// On Close button on the license agreement window.
        /// This exits the application.
        /// </summary>
        private void Close_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            // Exits immediately with code 0, so no later dialog is shown.
            Application.Current.Shutdown();
            Environment.Exit(0);
        }

        private void Hyperlink_RequestNavigateInstHelp(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Utilities.LaunchInstallationHelp();
        }

        private void Hyperlink_RequestNavigateSysReq(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Utilities.LaunchSystemRequirement();
        }

        private void LicenceAgreementNextBtn_Click(object sender, RoutedEventArgs e)
        {
            // The settings dialog is opened before this window closes.
            Utilities.LaunchBasicSettingsDlg();
            this.Close();
        }

        private void Minimize_MouseLeftButtonClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
