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
            Assert.False(Utilities.CheckIfUserHasWritePermissions(Path.Combine(folder, "missing")));

            Directory.Delete(folder, true);
        }
    }
}
