using System.IO;
using Xunit;

namespace MelleTor.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void LicenseText_IsThereWithALink()
        {
            // Embedded resource names start with the assembly's root namespace and folder, as in
            // "MelleTor.Resources.license.txt".
            Assert.Contains(" @$https://", Utilities.GetFileContent("MelleTor.Resources.license.txt"));
        }

        [Fact]
        public void RegFiles_RemoveTheProductKeys()
        {
            // The split uses CRLF. A file saved with LF endings comes back as one line and fails
            // the header check.
            string[] uninstallTI = Utilities.GetFileContent("MelleTor.Resources.UninstallTI.reg").Split("\r\n");
            string[] email = Utilities.GetFileContent("MelleTor.Resources.Email.reg").Split("\r\n");

            Assert.Equal("Windows Registry Editor Version 5.00", uninstallTI[0]);
            // The leading "-" in a .reg key deletes that key on import.
            Assert.Contains(@"[-HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}]", uninstallTI);
            Assert.Contains(@"[-HKEY_CURRENT_USER\Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{A74FAFD7-6510-4067-95FD-1F90BEF78B8F}]", uninstallTI);
            Assert.Equal("Windows Registry Editor Version 5.00", email[0]);
            Assert.Contains(@"[-HKEY_CURRENT_USER\SOFTWARE\Cadence Design Systems, Inc.\PSpice for TI\Installer\Preferences]", email);
        }

        [Fact]
        public void Manifest_HoldsTheImageHelpPagesAndCdsVbl()
        {
            var assembly = typeof(Utilities).Assembly;
            string[] resources = assembly.GetManifestResourceNames();

            // Only a part of the image's name is matched, so its full resource name can change.
            Assert.Contains(resources, name => name.Contains("bbrd"));
            Assert.Contains("MelleTor.Resources.help.html", resources);
            Assert.Contains("MelleTor.Resources.pcbsystemreqs.html", resources);
            using (Stream dll = assembly.GetManifestResourceStream("MelleTor.Resources.cdsVbl.dll"))
            {
                // "MZ" is the DOS/PE header signature, so the embedded DLL starts like a real
                // executable image.
                Assert.Equal(new byte[] { (byte)'M', (byte)'Z' }, new[] { (byte)dll.ReadByte(), (byte)dll.ReadByte() });
            }
        }
    }
}
