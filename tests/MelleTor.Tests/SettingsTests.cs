using System.IO;
using Xunit;

namespace MelleTor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void CheckIfUserHasWritePermissions_IsTrueOnlyForAWritableFolder()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;

            Assert.True(Utilities.CheckIfUserHasWritePermissions(folder));
            // A folder that does not exist counts as not writable.
            Assert.False(Utilities.CheckIfUserHasWritePermissions(Path.Combine(folder, "missing")));

            Directory.Delete(folder, true);
        }

        [Fact]
        public void CheckIfMediaExists_SetsTheMediaSizeInMBForTheSpaceCheck()
        {
            string media = Directory.CreateTempSubdirectory().FullName;
            // 3 * 1024 * 1024 bytes must read as 3.0, so one MB here is 2^20 bytes.
            File.WriteAllBytes(Path.Combine(media, "data1.cab"), new byte[3 * 1024 * 1024]);
            // The installer's path is the folder + "\installsetup.exe": on Linux, a file beside the folder.
            File.WriteAllBytes(media + "\\installsetup.exe", new byte[0]);

            Assert.True(Utilities.CheckIfMediaExists(media));
            Assert.Equal(3.0, GlobalVariables.MediaSize);

            // The installer file lies outside the folder, so the recursive delete below does not
            // remove it.
            File.Delete(media + "\\installsetup.exe");
            Directory.Delete(media, true);
        }
    }
}
