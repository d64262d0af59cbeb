using System.IO;
using System.Linq;
using Xunit;

namespace MelleTor.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void LicenseText_IsThereWithALink()
        {
            Assert.Contains(" @$https://", Utilities.GetFileContent("MelleTor.Resources.license.txt"));
        }

        [Theory]
        [InlineData("MelleTor.Resources.UninstallTI.reg", @"[-HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}]")]
        [InlineData("MelleTor.Resources.UninstallTI.reg", @"[-HKEY_CURRENT_USER\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}]")]
        [InlineData("MelleTor.Resources.Email.reg", @"[-HKEY_CURRENT_USER\SOFTWARE\Cadence Design Systems, Inc.\PSpice for TI\Installer\Preferences]")]
        public void RegFiles_RemoveTheProductKeys(string regFile, string removedKey)
        {
            string content = Utilities.GetFileContent(regFile);

            Assert.StartsWith("Windows Registry Editor Version 5.00", content);
            Assert.Contains(removedKey, content.Split("\r\n"));
        }

        [Fact]
        public void Manifest_HoldsTheImageHelpPagesAndCdsVbl()
        {
            var assembly = typeof(Utilities).Assembly;
            string[] resources = assembly.GetManifestResourceNames();

            Assert.Contains(resources, name => name.Contains("bbrd"));
            Assert.Contains("MelleTor.Resources.help.html", resources);
            Assert.Contains("MelleTor.Resources.pcbsystemreqs.html", resources);
            using (Stream dll = assembly.GetManifestResourceStream("MelleTor.Resources.cdsVbl.dll"))
            {
                Assert.Equal(new byte[] { (byte)'M', (byte)'Z' }, new[] { (byte)dll.ReadByte(), (byte)dll.ReadByte() });
            }
        }
    }
}
