/*
 * With an empty registry, expects the form to log the missing agent key, the unknown architecture
 * and the missing agent, to leave Reinstall disabled, and to add no grid. All tests share one
 * registry and Application.OpenForms, so the assembly attribute runs them one at a time.
 */
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelvoDor.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWithoutAgentLogsItAndOffersNoReinstall()
        {
            Host.ResetRegistry();
            using (Manual_Driver_Install form = Host.Start())
            {
                string log = Host.Log(form);
                Assert.Contains("Could not open the registry key", log);
                Assert.Contains("Unrecognized Architecture.", log);
                Assert.Contains("CDP Agent Not Installed", log);
                Assert.False(form.Controls["Reinstall_btn"].Enabled);
                Assert.Null(form.Controls["dataGridView"]);
            }
        }
    }
}
