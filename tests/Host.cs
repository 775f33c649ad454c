using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MelvoDor.Tests
{
    // Starts the form as Program.Main does and reads what it shows.
    static class Host
    {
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
            Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            Registry.LocalMachine.DeleteSubKeyTree("Software", false);
        }

        public static string Log(Form form)
        {
            return form.Controls["richTextBox1"].Text;
        }

        public static void Click(Form form, string menu, string item)
        {
            MenuStrip strip = (MenuStrip)form.Controls["menuStrip"];
            ((ToolStripMenuItem)strip.Items[menu]).DropDownItems[item].PerformClick();
        }
    }
}
