using System.IO;
using Xunit;

namespace MelleTor.Tests
{
    public class InstallTests
    {
        /// <summary>
        /// Writes a shell script that exits with the given code. Without the execute bit the tool
        /// could not be launched. SetUnixFileMode throws on Windows.
        /// </summary>
        private static string WriteLibraryTool(int exitCode)
        {
            string tool = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(tool, "#!/bin/sh\nexit " + exitCode + "\n");
            File.SetUnixFileMode(tool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return tool;
        }

        [Fact]
        public void LaunchLibConfigExe_ReportsWhetherTheLibrariesWereConfigured()
        {
            string succeeding = WriteLibraryTool(0);
            string failing = WriteLibraryTool(2);

            // The result message is a shared global, so each check has to follow its own call
            // directly.
            Assert.True(Utilities.LaunchLibConfigExe(succeeding, "-mode full_install"));
            Assert.Equal("Library Installation completed successfully.", GlobalVariables.strOrLibraryRunErrorMessage);

            Assert.False(Utilities.LaunchLibConfigExe(failing, "-mode full_install"));
            Assert.StartsWith("Installation has completed but libraries could not be configured.", GlobalVariables.strOrLibraryRunErrorMessage);

            File.Delete(succeeding);
            File.Delete(failing);
        }
    }
}
