using System;
using System.IO;
using Xunit;

namespace MelleTor.Tests
{
    // Environment variables are process-wide: every test that sets them stays in this class.
    public class StartTests : IDisposable
    {
        private readonly string urlFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Resets the shared globals before every test, so no test sees URLs left by another. The
        /// URL file path points at a temp file that does not exist yet.
        /// </summary>
        public StartTests()
        {
            GlobalVariables.URL_FILE_DRIVE_PATH = urlFile;
            GlobalVariables.DownloadServerPath = string.Empty;
            GlobalVariables.MelleTorChwsURL = string.Empty;
        }

        public void Dispose()
        {
            File.Delete(urlFile);
            // Setting a variable to null removes it from the process, so later tests fall back to
            // the defaults again.
            Environment.SetEnvironmentVariable("Cad_PSpice_TI_Regr_Srvr", null);
            Environment.SetEnvironmentVariable("TI_PSpice_Chws_URL", null);
            Environment.SetEnvironmentVariable("APPDATA", null);
        }

        [Fact]
        public void Logger_WritesIntoTheFolderOfTheUrlAndHelpFiles()
        {
            string appData = Directory.CreateTempSubdirectory().FullName;
            // The log location is derived from APPDATA, so redirecting it keeps the log inside a
            // temp folder.
            Environment.SetEnvironmentVariable("APPDATA", appData);

            Logger.WriteToLog("Initializing");

            // On Linux backslashes are not separators, so this names a single folder with
            // backslashes in its name.
            string log = Path.Combine(Path.Combine(appData, @"Cadence\PspiceTIInstall\"), "cdsPspiceTIlog.txt");
            Assert.Contains("Initializing", File.ReadAllText(log));
        }

        [Fact]
        public void SetDownloadingURLS_TakesTheServersFromTheSettings()
        {
            // No URL file exists here, so the values can only come from these environment
            // variables.
            Environment.SetEnvironmentVariable("Cad_PSpice_TI_Regr_Srvr", "http://127.0.0.1:8000/");
            Environment.SetEnvironmentVariable("TI_PSpice_Chws_URL", "http://127.0.0.1:8001/chws");

            Utilities.SetDownloadingURLS();

            Assert.Equal("http://127.0.0.1:8000/", GlobalVariables.DownloadServerPath);
            Assert.Equal("http://127.0.0.1:8001/chws", GlobalVariables.MelleTorChwsURL);
        }

        [Fact]
        public void SetDownloadingURLS_FallsBackToTheDefaultsWithoutSettingsOrUrlFile()
        {
            // With no environment variables and no URL file, both URLs must come from the built-in
            // defaults.
            Utilities.SetDownloadingURLS();

            Assert.Equal("https://dl.partner-site.example/installer/", GlobalVariables.DownloadServerPath);
            Assert.Equal("https://licensing.vendor-portal.example/chws/b2c/v1", GlobalVariables.MelleTorChwsURL);
        }
    
        [Fact]
        public void ReadURLFile_ReadsTheValueOfTheKey()
        {
            File.WriteAllLines(urlFile, new[] { "{", "\"Licensing_URL\" : \"http://127.0.0.1:8001/chws\",", "\"Installer_BasePath\" : \"http://127.0.0.1:8000/\"", "}" });
            string value = string.Empty;

            // Returns false when the file was read. The value is whatever stands after the key,
            // without quotes.
            Assert.False(Utilities.ReadURLFile(urlFile, "Installer_BasePath", ref value));
            Assert.Equal("http://127.0.0.1:8000/", value);
        }

        [Fact]
        public void ReadURLFile_LeavesTheValueAloneWhenTheKeyIsAbsent()
        {
            File.WriteAllText(urlFile, "\"Licensing_URL\" : \"http://127.0.0.1:8001/chws\"");
            string value = "unchanged";

            Assert.False(Utilities.ReadURLFile(urlFile, "Installer_BasePath", ref value));
            Assert.Equal("unchanged", value);
        }

        [Fact]
        public void ReadURLFile_ReportsAnErrorForAMissingFile()
        {
            string value = "unchanged";

            // The URL file is never written in this test. A missing file returns true and leaves
            // the value untouched.
            Assert.True(Utilities.ReadURLFile(urlFile, "Installer_BasePath", ref value));
            Assert.Equal("unchanged", value);
        }
    }
}
