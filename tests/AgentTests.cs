/*
 * Drives the driver-install form against an agent folder built by Host.Agent, then checks grid
 * rows, status icons, log text, the Reinstall button and the UpperFilters registry value. Each
 * test resets the registry and lays a fresh folder, opens the form through Host.Start, and presses
 * buttons as a user would. AgentTests covers the usual two-driver layout. RuleTests covers filter
 * order, a missing UpperFilters value, large installer output, a missing installer, architectures
 * and the single-driver layout.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MelvoDor.Tests
{
    public class AgentTests
    {
        [Fact]
        public void StartWithAgentShowsTwoRedRowsAndOffersReinstall()
        {
            Host.Agent();
            // Disposing the form at the end keeps it out of Application.OpenForms for later tests.
            using (Manual_Driver_Install form = Host.Start())
            {
                DataGridView grid = Host.Grid(form);
                // Rows are expected in a fixed order: volume filter first, VSS filter second.
                Assert.Equal(2, grid.Rows.Count);
                Assert.Equal("R1VolumeFilter", grid.Rows[0].Cells[0].Value);
                Assert.Equal("R1VSSFilter", grid.Rows[1].Cells[0].Value);
                // The agent files exist, but no driver is installed yet, so every status column of
                // both rows is expected red.
                Host.AssertCells(grid, false);
                Assert.True(form.Controls["Reinstall_btn"].Enabled);
            }
        }

        [Fact]
        public void ReinstallInstallsBothDriversAndTurnsEveryCellGreen()
        {
            Host.Agent();
            using (Manual_Driver_Install form = Host.Start())
            {
                Host.Press(form, "Reinstall_btn");
                Host.AssertCells(Host.Grid(form), true);
                Assert.False(form.Controls["Reinstall_btn"].Enabled);
                // The installer appends a missing entry to the end of the list, so this order
                // shows the VSS filter was installed before the volume filter.
                Assert.Equal(new[] { "r1vssfltr", "r1fltr" }, Host.UpperFilters());
            }
        }

        [Fact]
        public void RefreshRewritesTheLogAndShowsARemovedDriverFile()
        {
            string install = Host.Agent();
            using (Manual_Driver_Install form = Host.Start())
            {
                Host.Press(form, "Reinstall_btn");
                // On Unix this backslash path is not rooted, so Combine yields one file name
                // containing backslashes inside the install folder, which is where the installer's
                // driver copy lands when it runs there.
                File.Delete(Path.Combine(install, @"C:\WINDOWS\system32\drivers\r1fltr.sys"));
                Host.Press(form, "Refresh_btn");
                string log = Host.Log(form);
                // Refresh is expected to replace the log, not append to it: it must open with the
                // VSS registry check, and no line from the earlier reinstall may remain.
                Assert.StartsWith("Registry Value validated for {533} r1vssfltr", log);
                Assert.DoesNotContain("Validation of r1volume driver install successful", log);
                Assert.DoesNotContain("r1fltr.sys exists", log);
                DataGridView grid = Host.Grid(form);
                // Row 0 is the volume filter: only its file column turns red, while column 2 stays
                // green.
                Assert.False(Host.Green(grid, 0, 3));
                Assert.True(Host.Green(grid, 0, 2));
                // A single failed check is enough to enable Reinstall again.
                Assert.True(form.Controls["Reinstall_btn"].Enabled);
            }
        }
    }

    public class RuleTests
    {
        [Fact]
        public void VssRegistryCheckNeedsTheVssFilterFirstAndReinstallUninstallsBeforeInstalling()
        {
            Host.Agent();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Host.ClassKey))
            {
                // Both entries are present, but the volume filter comes first, so only the volume
                // row's registry check may pass.
                key.SetValue("UpperFilters", new[] { "r1fltr", "r1vssfltr" }, RegistryValueKind.MultiString);
            }
            using (Manual_Driver_Install form = Host.Start())
            {
                DataGridView grid = Host.Grid(form);
                Assert.True(Host.Green(grid, 0, 1));
                Assert.False(Host.Green(grid, 1, 1));
                Assert.Contains("Could not validate the required value of {533}", Host.Log(form));

                // The installer skips an entry that is already listed, so the order can only
                // become VSS-first if Reinstall removes both drivers before installing them again.
                Host.Press(form, "Reinstall_btn");
                Assert.Equal(new[] { "r1vssfltr", "r1fltr" }, Host.UpperFilters());
                Host.AssertCells(Host.Grid(form), true);
            }
        }

        [Fact]
        public void RegistryChecksFailWhenTheClassKeyHasNoUpperFilters()
        {
            Host.Agent();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Host.ClassKey))
            {
                // The class key exists, but it has no UpperFilters value, so both registry checks
                // must fail.
                key.SetValue("Class", "Volume");
            }
            using (Manual_Driver_Install form = Host.Start())
            {
                DataGridView grid = Host.Grid(form);
                Assert.False(Host.Green(grid, 0, 1));
                Assert.False(Host.Green(grid, 1, 1));
                Assert.Contains("Could not validate the required value of {71A}", Host.Log(form));
                Assert.Contains("Could not validate the required value of {533}", Host.Log(form));
            }
        }

        [Fact]
        public void ReinstallReadsAnInstallerOutputThatFillsThePipe()
        {
            string install = Host.Agent();
            // The installer writes more than a pipe holds first, and fails if nobody reads it.
            File.Move(Path.Combine(install, "belvofen-install-driver64.exe"), Path.Combine(install, "installer.exe"));
            // head writes 100000 zero bytes to stdout. If nobody reads the pipe, head blocks,
            // timeout kills it after 5 seconds, and the script exits 1. Otherwise exec runs the
            // moved installer with the same arguments.
            File.WriteAllText(Path.Combine(install, "belvofen-install-driver64.exe"),
                "#!/bin/sh\ntimeout 5 head -c 100000 /dev/zero || exit 1\nexec mono installer.exe \"$@\"\n");
            // Marks the script executable so it can be started directly, like the original
            // installer.
            Process.Start("chmod", "+x \"" + Path.Combine(install, "belvofen-install-driver64.exe") + "\"").WaitForExit();
            using (Manual_Driver_Install form = Host.Start())
            {
                Host.Press(form, "Reinstall_btn");
                Host.AssertCells(Host.Grid(form), true);
            }
        }

        [Fact]
        public void ReinstallWithoutTheInstallerLogsMissingFilesAndStaysEnabled()
        {
            string install = Host.Agent();
            // With the 64-bit installer gone on an AMD64 agent, Reinstall must report missing
            // files and leave every cell red.
            File.Delete(Path.Combine(install, "belvofen-install-driver64.exe"));
            using (Manual_Driver_Install form = Host.Start())
            {
                Host.Press(form, "Reinstall_btn");
                Assert.Contains("File/s do not exist", Host.Log(form));
                Assert.Contains("r1fltr.sys could not be found on the correct location", Host.Log(form));
                Host.AssertCells(Host.Grid(form), false);
                Assert.True(form.Controls["Reinstall_btn"].Enabled);
            }
        }

        [Fact]
        public void Arm64IsNotSupported()
        {
            // The agent is laid down, yet the form is expected to treat ARM64 as no installed
            // agent.
            Host.Agent("ARM64");
            using (Manual_Driver_Install form = Host.Start())
            {
                Assert.Contains("does not support ARM64", Host.Log(form));
                Assert.Contains("CDP Agent Not Installed", Host.Log(form));
                Assert.False(form.Controls["Reinstall_btn"].Enabled);
            }
        }

        [Fact]
        public void X86RunsThe32BitInstaller()
        {
            string install = Host.Agent("x86");
            // Removing the 64-bit installer proves that the green result below can only come from
            // the 32-bit one.
            File.Delete(Path.Combine(install, "belvofen-install-driver64.exe"));
            using (Manual_Driver_Install form = Host.Start())
            {
                Host.Press(form, "Reinstall_btn");
                Host.AssertCells(Host.Grid(form), true);
                Assert.False(form.Controls["Reinstall_btn"].Enabled);
            }
        }

        [Fact]
        public void FlatLayoutHasOneRowAndInstallsTheVolumeFilterAlone()
        {
            // In the flat layout Host.Agent returns the folder itself rather than its bin
            // subfolder.
            Host.Agent("AMD64", true);
            using (Manual_Driver_Install form = Host.Start())
            {
                Assert.Single(Host.Grid(form).Rows);
                Host.Press(form, "Reinstall_btn");
                Host.AssertCells(Host.Grid(form), true);
                Assert.Equal(new[] { "r1fltr" }, Host.UpperFilters());
                // No VSS service key may be created when only the volume filter is installed.
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\r1vssfltr"));
            }
        }
    }
}
