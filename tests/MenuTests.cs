/*
 * Checks the main menu: Help then About opens an AboutBox beside the form, and File then Exit
 * closes every open form. Both tests reset the registry first, so the form starts with no agent.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MelvoDor.Tests
{
    public class MenuTests
    {
        [Fact]
        public void HelpAboutShowsProductNameAndVersion()
        {
            Host.ResetRegistry();
            using (Manual_Driver_Install form = Host.Start())
            {
                Host.Click(form, "helpToolStripMenuItem1", "aboutToolStripMenuItem1");
                // Single fails unless exactly one AboutBox is open. The box is still open after
                // the click returns.
                using (AboutBox box = Application.OpenForms.OfType<AboutBox>().Single())
                {
                    Assert.True(box.Visible);
                    // Both expected texts come from the assembly's product name and version, read
                    // in the AboutBox constructor.
                    Assert.Equal("ManualDriverInstall", box.Controls["labelProductName"].Text);
                    Assert.Equal("Version 1.0.0", box.Controls["labelVersion"].Text);
                }
            }
        }

        [Fact]
        public void FileExitClosesTheOpenForms()
        {
            Host.ResetRegistry();
            Manual_Driver_Install form = Host.Start();
            Host.Click(form, "helpToolStripMenuItem1", "aboutToolStripMenuItem1");
            // Two open forms: the main form and the About box.
            Assert.Equal(2, Application.OpenForms.Count);
            Host.Click(form, "fileToolStripMenuItem1", "exitToolStripMenuItem1");
            Assert.Empty(Application.OpenForms);
            // The form is not wrapped in using, because Exit is expected to close and dispose it.
            Assert.True(form.IsDisposed);
        }
    }
}
