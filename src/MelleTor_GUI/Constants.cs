/*
 * Holds the installer's shared text as compile-time constants. These include message box and
 * dialog titles, user messages, format templates with {0} and {1} placeholders for string.Format,
 * file names, relative path fragments, registry subkey paths without a hive, and web addresses for
 * the download dialog. Because they are const, their values are inlined into each use when the
 * code is compiled. Several constants are built from others or repeat their text, so changing one
 * may call for matching changes elsewhere.
 */
using System;
using System.Linq;

namespace MelleTor
{
    /// <summary>
    /// With no access modifier, the class is internal and visible only inside this assembly. All
    /// members are accessed through the type name.
    /// </summary>
    class Constants
    {
        //
        // MessageBox
        //
        public const string UNEXPECTED_EXCEPTION = "An error occurred and {0} needs to close.\nRefer to "+LOG_FILE_NAME+" at {1} for error details.";
        /// <summary>
        /// This has the same text as WINDOW_TITLE but is a separate constant, so message boxes and
        /// the main window title can differ.
        /// </summary>
        public const string MESSAGEBOX_TITLE = "PSpice for TI";
        /// <summary>
        /// This text is shown when a second copy of the installer starts while one is already
        /// running.
        /// </summary>
        public const string INSTANCE_ALREADY_RUNNNING = "Another instance of this installation is in progress. Close or complete that instance, and then launch the installer.";
        /// <summary>
        /// UNEXPECTED_EXCEPTION joins this name into its text at compile time, so renaming the log
        /// file here also changes that message. Its {0} is the name of what must close, and {1} is
        /// the folder that holds the log.
        /// </summary>
        public const string LOG_FILE_NAME = "cdsPspiceTIlog.txt";

        //
        // Path
        //
        public const string LOCAL_REP_DEFAULT_PATH = "Cadence\\PspiceTIInstall\\";

        /// <summary>
        /// AuthWindow's constructor sets its Title from this value.
        /// </summary>
        public const string WINDOW_TITLE = "PSpice for TI";
        public const string LICENSE_DLG_TITLE = "License Agreement";
        public const string RELEASE_TITLE = "2020 Release";
        public const string BASIC_SETTINGS_TITLE = "Installation Settings";

        //GUID for PSpice for TI
        public const string GUID_MELLETOR = "{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}";

        /// <summary>
        /// The leading colon shows that a drive letter must be put in front. For example, "D" +
        /// this value gives a path rooted at D:\. DEFAULT_LOCATION_FOR_HOME_DIR below follows the
        /// same rule.
        /// </summary>
        public const string DEFAULT_LOCATION_FOR_INSTALLATION = ":\\Cadence\\PSpiceTI";
        public const string DEFAULT_LOCATION_FOR_HOME_DIR = ":\\cds_spb_home";

        /// <summary>
        /// The pieces are joined into one string at compile time. The embedded \n starts a new line
        /// before the sentence about keeping the current directory.
        /// </summary>
        public const string HOME_ENV_CHANGE_WARNING = "A working directory is already specified in your system." +
                                                      "Changing this will alter the value of the HOME variable, " +
                                                      "which might affect other applications that use " +
                                                      "this variable and existing configurations for SPB tools might become ineffective.\n" +
                                                      "Retain the working directory value if you do not want to change existing configurations.";

        //
        // Validation
        //
        public const string INVALID_INSTALLTION_DIRECTORY = "Invalid Installation directory path:";
        /// <summary>
        /// The trailing ": " lets the rejected path be appended directly after the label.
        /// </summary>
        public const string INVALID_HOME_DIRECTORY = "Invalid working directory: ";
        /// <summary>
        /// {0} receives the installation location. The two literal pieces become one sentence pair
        /// at compile time.
        /// </summary>
        public const string NO_WRITE_PERMISSION_ON_INSTALLTION_DIRECTORY = "Cannot install products because write permission not available for installation location {0}. " +
                                                  "Either ensure the location has write permission or specify a different location.";
        /// <summary>
        /// {0} receives the working directory path.
        /// </summary>
        public const string NO_WRITE_PERMISSION_ON_HOME_DIRECTORY = "Write permission not available for working directory {0}. " +
                                                    "Either ensure the location has write permission or specify a different location.";

        /// <summary>
        /// This message and the next one concern the HOME environment variable itself, not a
        /// directory the user typed, so they ask the user to fix the variable and rerun.
        /// </summary>
        public const string INVALID_HOME_ENV = "Cannot proceed with the installation as working directory set in HOME environment variable is invalid. Rerun the installation after setting a valid HOME environment variable.";
        public const string NO_WRITE_PERMISSION_ON_HOME_ENV = "Cannot proceed with the installation as working directory set in HOME environment variable does not have write permission. Either ensure the location set in HOME environment variable has write permission or specify a different location.";

        /// <summary>
        /// This template takes two arguments. For example, string.Format with "X" and 5 gives "The
        /// drive selected for installing X has less than the maximum of 5GB space required...". The
        /// silent variant on the next line drops the closing question because no user is there to
        /// answer it.
        /// </summary>
        public const string NOT_ENOUGH_SPACE_AVAILABLE_INSTALLATION_DIR = "The drive selected for installing {0} has less than the maximum of {1}GB space required to install the product. Do you want to continue?";
        public const string NOT_ENOUGH_SPACE_AVAILABLE_INSTALLATION_DIR_SILENT = "The drive selected for installing {0} has less than the maximum of {1}GB space required to install the product.";
        
        //
        // Miscellaneous
        //
        public const string INI_FILE_NAME = "silentinstall-TI.ini";

        //
        // Downloading
        //
        public const string DOWNLOADING_DLG_TITLE = "Downloading PSpice for TI";

        /// <summary>
        /// Headers, descriptions, link texts and addresses are numbered 1 to 3, and entries with
        /// the same number belong to the same panel.
        /// </summary>
        public const string DOWNLOADING_HEADER_1 = "Tutorial Videos";
        public const string DOWNLOADING_HEADER_2 = "Forums";
        public const string DOWNLOADING_HEADER_3 = "PSpice";

        /// <summary>
        /// Each description ends with \n, so any text placed after it begins on a new line.
        /// </summary>
        public const string DOWNLOADING_DESC_1 = "View the comprehensive library of PSpice for TI tutorial " +
                                                 "videos to explore the PSpice environment.\n";
        public const string DOWNLOADING_DESC_2 = "Learn from and share your knowledge with other PSpice for TI and PSpice users from around the globe.\n";

        public const string DOWNLOADING_DESC_3 = "PSpice - the preferred circuit simulation tool for " +
                                                 "electronic product development since its debut in 1984\n";

        /// <summary>
        /// These link captions pair with DOWNLOADING_DESC_URL_1 to 3 by their number.
        /// </summary>
        public const string DOWNLOADING_DESC_URL_TEXT_1 = "Watch Video Tutorials";
        public const string DOWNLOADING_DESC_URL_TEXT_2 = "Join the Community";
        public const string DOWNLOADING_DESC_URL_TEXT_3 = "Learn More About PSpice";

        public const string DOWNLOADING_DESC_URL_1 = "https://www.circuitsim.example/tutorial-videos";
        public const string DOWNLOADING_DESC_URL_2 = "https://www.circuitsim.example/forums";
        public const string DOWNLOADING_DESC_URL_3 = "https://www.circuitsim.example/";

        public const string CANCEL_DOWNLOADING_AND_EXIT = "Are you sure you want to cancel the PSpice for TI installer download?";
        public const string ERROR_OCCUR_WHILE_READING_XML_APPLICATION_EXIT = "Unable to start the installation because the required files cannot be read from the server. Try again later. In case the problem persists, contact your local IT Support.";
        /// <summary>
        /// This is the file name of the release notes document.
        /// </summary>
        public const string DETAILS_INFO_FILENAME = "Release_Notes.pdf";

        //Media Type
        public const string MEDIA_TYPE_BASE = "BASE";
        /// <summary>
        /// Media type and status are kept as literal tokens, so their exact spelling matters
        /// wherever they are compared.
        /// </summary>
        public const string MEDIA_TYPE_HOTFIX = "HOTFIX";
        public const string MEDIA_STATUS_END_OF_LIFE = "EOL";

        /// <summary>
        /// This folder name is the final part of LIB_PATH.
        /// </summary>
        public const string MELLETOR_TO_APPEND_TO_DOWNLOAD_LOCATION = "PSpiceTI";
        
        //
        // Installing
        //
        public const string INSTALLING_DLG_TITLE = "Installing PSpice for TI";
        /// <summary>
        /// The five texts differ only in their trailing " ." groups: none in 1, then one to four
        /// groups in 2 to 5.
        /// </summary>
        public const string PREPARING_INSTALLATION1 = "Preparing Installation. This might take a few minutes.";
        public const string PREPARING_INSTALLATION2 = "Preparing Installation. This might take a few minutes. .";
        public const string PREPARING_INSTALLATION3 = "Preparing Installation. This might take a few minutes. . .";
        public const string PREPARING_INSTALLATION4 = "Preparing Installation. This might take a few minutes. . . .";
        public const string PREPARING_INSTALLATION5 = "Preparing Installation. This might take a few minutes. . . . .";
        
        /// <summary>
        /// The uninstall progress texts follow the same pattern of zero to four trailing " ."
        /// groups.
        /// </summary>
        public const string PREPARING_UNINSTALLATION1 = "Preparing Uninstallation. This might take a few minutes.";
        public const string PREPARING_UNINSTALLATION2 = "Preparing Uninstallation. This might take a few minutes. .";
        public const string PREPARING_UNINSTALLATION3 = "Preparing Uninstallation. This might take a few minutes. . .";
        public const string PREPARING_UNINSTALLATION4 = "Preparing Uninstallation. This might take a few minutes. . . .";
        public const string PREPARING_UNINSTALLATION5 = "Preparing Uninstallation. This might take a few minutes. . . . .";

        /// <summary>
        /// {0} receives the product name.
        /// </summary>
        public const string CANCEL_AND_EXIT_INSTALLATION = "Are you sure you want to stop the {0} installation?";

        /// <summary>
        /// This is the file name of the setup executable.
        /// </summary>
        public const string INSTALLSHIELD_SETUP_EXE = "installsetup.exe";
        /// <summary>
        /// {0} receives the number of gigabytes the installation drive needs.
        /// </summary>
        public const string ABORTING_INSTLLATION_DUE_TO_SPACE = "Aborting Installation as it requires {0} GB on installation drive.";

        //Helper documents
        public const string INSTALLATION_HELP_DOC = "help.html";
        /// <summary>
        /// This file name matches the last segment of URL_FILE_WEB_PATH.
        /// </summary>
        public const string TI_URL_FILE_NAME = "TI_URLs.txt";
        public const string SYSTEM_REQ_DOC = "pcbsystemreqs.html";

        public const string INSTALLATION_FINISH_DLG_TITLE = "Setup Complete";
        
        /// <summary>
        /// In this template and the two below, {0} receives the product name.
        /// </summary>
        public const string INSTALLATION_FAILED = "{0} installation failed. Run installer again.";
        public const string UNINSTALLATION_SUCCESSFULL = "{0} was successfully uninstalled.";
        public const string UNINSTALLATION_FAILED = "{0} Uninstallation failed. Try again.";
        public const string CAN_NOT_LAUNCH_MELLETOR = "PSpice for TI cannot be launched. Some of the required files might be unreadable or missing. Try installing once again.";
        public const string CAN_NOT_LAUNCH_CLEANUP = "Unable to remove temporary installation files.";
        /// <summary>
        /// The path has a separator at both ends, so root + TOOLS_BIN + PSPICE_EXE joins without
        /// extra separators. For example, "D:\\Inst" gives "D:\\Inst\\tools\\bin\\" followed by the
        /// executable name.
        /// </summary>
        public const string TOOLS_BIN = "\\tools\\bin\\";
        public const string PSPICE_EXE = "Capture.exe";

        //
        // Uninstalling
        //
        public const string UNINSTALLING_DLG_TITLE = "Uninstalling PSpice for TI";
        public const string UNINSTALL_CONFIRMATION_MESSAGE = "Do you want to completely remove the selected application and all of its features?";
        
        //
        // Validation
        //
        public const string UNABLE_TO_LOCATE_HOME = "Unable to find working directory.";
        /// <summary>
        /// This text is used when a CDS_HOME value read in repair mode is invalid.
        /// </summary>
        public const string INVALID_DIR_CDS_HOME_COMPNTS_DAT = "Invalid value of CDS_HOME found in repair mode. Uninstall and reinstall the product to fix the problem.";



        // Error constants start from here
        public const string NON_ADMIN_USER = "PSpice for TI has been installed using an account that does not have administrator privileges. Run the Configure Install utility from the {0} location to access the products installed.";

        public const string INTERNET_NOT_AVAILABLE = "Cannot connect to server because there is no Internet connection. Check Internet connection of the system and run installer again.";

        public const string TI_PSPICE_BUNDLE_NAME = "TI_PSpice_174";

        /// <summary>
        /// The two texts that mention Yes and No expect a Yes/No prompt. The _SILENT variant on the
        /// next line leaves the choice out.
        /// </summary>
        public const string PENDING_REBOOT_MSG_BASE = "Installation has detected a pending reboot. It is highly recommended to reboot the system before continuing with the installation. Click Yes to reboot now or click No to continue with the installation.";
        public const string PENDING_REBOOT_MSG_BASE_SILENT = "Installation has detected a pending reboot. It is highly recommended to reboot the system before continuing with the installation.";

        public const string PENDING_REBOOT_MSG = "Installation has detected a pending reboot. It is highly recommended to reboot the system before continuing with the update installation. Click Yes to reboot now or click No to continue with the installation.";

        /// <summary>
        /// In this template and the next, {0} receives the product name.
        /// </summary>
        public const string REBOOT_MESSAGE = "The installation of {0} requires a reboot.  Verify the restart options and then click Finish.";
        public const string REBOOT_MESSAGE_UNINSTALLATION = "The uninstallation of {0} requires a reboot.  Verify the restart options and then click Finish.";

        /// <summary>
        /// This has the same text as LOCAL_REP_DEFAULT_PATH followed by
        /// MELLETOR_TO_APPEND_TO_DOWNLOAD_LOCATION, but it is written out in full, so editing
        /// either of those does not update it.
        /// </summary>
        public const string LIB_PATH = "Cadence\\PspiceTIInstall\\PSpiceTI";
        public const string LIB_DOWNLOAD_FAIL = "Library cannot be downloaded at this moment. Try again after some time.";
        /// <summary>
        /// These are subkey paths with no hive. Each begins with the text of TI_EMAIL_KEY_PARENT,
        /// and the _WITH_YEAR key differs from PSPICE_FOR_TI_KEY only by a trailing suffix.
        /// </summary>
        public const string TI_EMAIL_KEY_WITH_YEAR = "SOFTWARE\\Cadence Design Systems, Inc.\\PSpice for TI 2020";
        public const string TI_EMAIL_KEY_PARENT = "SOFTWARE\\Cadence Design Systems, Inc.";
        public const string PSPICE_FOR_TI_KEY = "SOFTWARE\\Cadence Design Systems, Inc.\\PSpice for TI";
        /// <summary>
        /// This key lies under PSPICE_FOR_TI_KEY. AuthWindow opens it under HKEY_CURRENT_USER and
        /// reads its "Email" value to prefill the sign-in form.
        /// </summary>
        public const string TI_EMAIL_KEY = "SOFTWARE\\Cadence Design Systems, Inc.\\PSpice for TI\\Installer\\Preferences";
        public const string LIC_DOWNLOAD_FAIL = "License file could not be downloaded. Run the installer again.";
        /// <summary>
        /// The trailing \n puts the error text that follows on its own line.
        /// </summary>
        public const string EXCEPTION_WHILE_DOWNLOADING = "Cannot download files because of following error: \n";
        /// <summary>
        /// This is the Windows RunOnce path. Entries written there are run once at the next logon
        /// and then removed.
        /// </summary>
        public const string RUNONCE_KEY_CURRENT_USER = "Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce";
        public const string TI_LIB_ZIP_NAME = "library.zip";
        /// <summary>
        /// This is the download address of the file named by TI_URL_FILE_NAME.
        /// </summary>
        public const string URL_FILE_WEB_PATH = "https://pcb.designtools.example/startPages/urls_data/TI_URLs.txt";
        public const string CLEAN_INSTALLATION = "The installed product could not be determined, and the system needs to be cleaned up. Click OK to clean up the system and proceed with installation or click Cancel to exit installation.";
        /// <summary>
        /// This is the silent-mode counterpart of CLEAN_INSTALLATION. It asks for a GUI run instead
        /// of offering OK and Cancel.
        /// </summary>
        public const string CLEAN_INSTALLATION_IN_GUI_MODE = "The installed products could not be determined, and the system needs to be cleaned up. Run the installer in GUI mode to perform the clean up.";

        /// <summary>
        /// The texts from here to ORLIBINSTALLERROR report how library setup ended after the main
        /// installation completed.
        /// </summary>
        public const string ORLIBDOWNLOAD_ERR_CANNOT_START = "Installation has completed but libraries could not be configured";
        public const string ORLIBDOWNLOAD_SUCCESS = "Library Installation completed successfully.";
        public const string ORLIBDOWNLOAD_DOWNLOADFAILED = "Installation has completed but libraries could not be downloaded.";
        public const string ORLIBDOWNLOAD_CONFIGFAILED = "Installation has completed but libraries could not be configured.";
        public const string ORLIBINSTALLERROR = "Installation has completed but libraries could not be configured. Run the installer again aur launch Capture to install the libraries.";
        /// <summary>
        /// {0} receives the new version string.
        /// </summary>
        public const string MSG_UPDATE_SUCCESS = "PSpice for TI has been successfully updated to version {0}. PSpice for TI Model libraries might be configured on first invocation of application.";
    }
}
