/*
 * Helpers that open the form, lay down an agent folder through a shell script, empty the registry
 * kept under MONO_REGISTRY_PATH, and read back grid icons, log text and UpperFilters. A test calls
 * Agent or ResetRegistry first, then Start, then Press or Click, and then the read helpers. Start
 * calls Show, which raises the form's Load event before the form is returned.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MelvoDor.Tests
{
    // Starts the form as Program.Main does and reads what it shows.
    static class Host
    {
        /// <summary>
        /// The class key whose UpperFilters value tests seed and read.
        /// </summary>
        public const string ClassKey = @"System\CurrentControlSet\Control\Class\{533c5b84-ec70-11d2-9505-00c04f79deaf}";

        public static Manual_Driver_Install Start()
        {
            Manual_Driver_Install form = new Manual_Driver_Install();
            form.Show();
            return form;
        }

        // Empties the test registry through the API, so that this process holds no stale keys.
        public static void ResetRegistry()
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")),
                "MONO_REGISTRY_PATH must point at a test folder");
            // Passing false makes a missing tree a no-op, so resetting an already empty registry
            // does not throw.
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            Registry.LocalMachine.DeleteSubKeyTree("Software", false);
        }

        // Lays a stand-in agent with stubs/agent.sh in a new folder and returns the folder that
        // the form installs from.
        public static string Agent(string arch = "AMD64", bool flat = false)
        {
            ResetRegistry();
            // A new folder name for each call keeps tests from seeing each other's files.
            string dir = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
            string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/agent.sh"));
            // The script and folder paths are quoted because they may contain spaces. The
            // architecture and "flat" are passed as bare words.
            ProcessStartInfo info = new ProcessStartInfo("bash", "\"" + script + "\" \"" + dir + "\" " + arch + (flat ? " flat" : ""));
            info.UseShellExecute = false;
            using (Process agent = Process.Start(info))
            {
                agent.WaitForExit();
                Assert.True(agent.ExitCode == 0, script + " exited " + agent.ExitCode);
            }
            // Flat agents install from the folder itself, others from its bin subfolder.
            return flat ? dir : dir + @"\bin";
        }

        public static string[] UpperFilters()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ClassKey))
            {
                // If the class key is missing, key is null and this throws. A value that is not a
                // string array fails the cast.
                return (string[])key.GetValue("UpperFilters");
            }
        }

        public static DataGridView Grid(Form form)
        {
            return (DataGridView)form.Controls["dataGridView"];
        }

        // A status cell shows the green (passed) or red (failed) placeholder icon.
        public static bool Green(DataGridView grid, int row, int column)
        {
            // Reads one pixel near the icon's top-left corner, so the bitmap must be at least 9 by
            // 9 pixels.
            Color color = ((Bitmap)grid.Rows[row].Cells[column].Value).GetPixel(8, 8);
            return color.G > color.R;
        }

        public static void AssertCells(DataGridView grid, bool green)
        {
            // Column 0 holds the driver name, so only columns 1 to 3 are status icons.
            for (int row = 0; row < grid.Rows.Count; row++)
                for (int column = 1; column < 4; column++)
                    Assert.True(green == Green(grid, row, column), "row " + row + ", column " + column);
        }

        public static string Log(Form form)
        {
            return form.Controls["richTextBox1"].Text;
        }

        public static void Press(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        public static void Click(Form form, string menu, string item)
        {
            // Menu and item are control names, for example helpFileToolStripMenuItem-style names
            // such as helpToolStripMenuItem1.
            MenuStrip strip = (MenuStrip)form.Controls["menuStrip"];
            ((ToolStripMenuItem)strip.Items[menu]).DropDownItems[item].PerformClick();
        }
    }
}
