/*
 * A Windows Forms tool that checks and reinstalls one or two filter drivers of an agent found in
 * the machine's uninstall registry. On construction and on Refresh, initializeSetup reads the
 * processor architecture into Arch, finds the agent's InstallLocation, and sets cdp3_x if a bin
 * folder exists there, which adds the second (VSS) filter. It then makes that folder the current
 * directory, rebuilds the status grid and runs installCheck. Each check appends to the read-only
 * log and flips a grid cell from the failure icon to the check icon, and any failure enables
 * Reinstall. Reinstall_Click uninstalls and reinstalls the drivers through an external installer
 * program, using the Arch, cdp3_x and current directory left by the last setup, then repeats the
 * checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.ServiceProcess;

namespace MelvoDor
{
    /// <summary>
    /// The single form of the tool; its state is the fields Arch, installPath, cdp3_x and
    /// dataGridView, which initializeSetup fills and the button handlers read.
    /// </summary>
    public class Manual_Driver_Install : Form
    {
        /// <summary>
        /// Set by is64BitOperatingSystem to 86, to 64, or to 0 for any other architecture;
        /// installDirectory, uninstallDrivers and Reinstall_Click branch on it.
        /// </summary>
        int Arch; //whether to install 32 or 64 bit
        /// <summary>
        /// The InstallLocation value read by installDirectory; the .inf checks for the
        /// single-filter layout build their paths from it.
        /// </summary>
        string installPath; 
        /// <summary>
        /// True when installPath contains a bin folder; it adds the second grid row and every
        /// check, uninstall and install step for r1vssfltr.
        /// </summary>
        bool cdp3_x;

        // Toggles the ImapiService service between running and stopped
        private bool serviceStart()
        {
            ServiceController sc = new ServiceController();
            sc.ServiceName = "ImapiService";
            // Status is compared by its enum name, so pending states such as StartPending or
            // StopPending fall to the last branch and get a Stop request; nothing here catches
            // exceptions from Stop or Start, and the method returns true whenever neither throws.
            String status = sc.Status.ToString();

            if (status == "Running")
            {
                sc.Stop();
            }
            else if(status == "Stopped")
            {
                sc.Start();
            }
            else
            {
                sc.Stop();
            }
            return true;
        }

        // Helper function to determine the presence
        // of an 64-bit or 32-bit OS
        private bool is64BitOperatingSystem()
        {
            String value = "";
            try
            {
                // If the key cannot be opened, key is null and GetValue throws, which lands in the
                // catch and leaves Arch as it was.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");
                value = (string)key.GetValue(@"PROCESSOR_ARCHITECTURE");
                key.Close();
            } catch (Exception)
            {
                richTextBox1.Text += "Could not open the registry key \n";
                return false;
            }
          

            // Comparisons are exact and case-sensitive: "x86" gives 86, "x64" or "AMD64" give 64,
            // and anything else, for example "ARM64", is logged and gives 0.
            if (value.Equals("x86"))
            {
                Arch = 86;
                return true;
            }
            else if (value.Equals("x64") || value.Equals("AMD64"))
            {
                Arch = 64;
                return true;
            }
            else
            {
                richTextBox1.Text += "does not support " + value + "\n";
                Arch = 0;
                return false; 
            }
        }

        // Helper function to determine the registry key where
        // the agent was installed originally
        private bool installDirectory()
        {
            // Both recognised architectures try the first uninstall key and then the second,
            // taking InstallLocation from the first key that exists.
            if (Arch == 86)
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\BelvoFenWindowsAgent");
                if(key != null)
                {
                    installPath = (string)key.GetValue("InstallLocation");
                    key.Close();
                    return true;
                }
                else
                {
                    key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\BelvoFenStandardEdition");
                    if (key != null)
                    {
                        installPath = (string)key.GetValue("InstallLocation");
                        key.Close();
                        return true;
                    }
                }
                return false;
            } else if (Arch == 64)
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\BelvoFenWindowsAgent");
                if (key != null)
                {
                    installPath = (string)key.GetValue("InstallLocation");
                    key.Close();
                    return true;
                }
                else
                {
                    key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\BelvoFenStandardEdition");
                    if (key != null)
                    {
                        installPath = (string)key.GetValue("InstallLocation");
                        key.Close();
                        return true;
                    }
                }
                // An entry found only under Wow6432Node is a 32-bit registration on a 64-bit
                // system; it is logged and still counts as not installed.
                key = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\BelvoFenWindowsAgent");
                if (key != null)
                {
                    richTextBox1.Text += "Wrong version of CDP installed on this architecture. \n";
                    key.Close();
                }
                return false;
            } else
            {
                // Arch 0 lands here, so an unsupported architecture stops initializeSetup and
                // Reinstall_Click before any driver work.
                richTextBox1.Text += "Unrecognized Architecture. \n";
                return false;
            }
        }

        // Helper function to execute commands that are required
        // for uninstalling and reinstalling drivers
        private bool Execute(string name, string parameter)
        {
            try
            {
                // Runs the program with the given argument string, hidden and without the shell,
                // which is required for standard output to be redirected.
                ProcessStartInfo info = new ProcessStartInfo(name, parameter);
                info.RedirectStandardOutput = true;
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.UseShellExecute = false;

                Process install = Process.Start(info);
                // The output is read to its end, so that the installer never blocks on a full pipe.
                install.StandardOutput.ReadToEnd();

                // After up to two seconds of waiting, the loop polls HasExited until the process
                // ends, so this call blocks the UI thread for the installer's whole run.
                install.WaitForExit(2000);
                do
                {

                } while (!install.HasExited);
                // Success means only that the process started and ended without an exception here;
                // the exit code is not read, so callers confirm the outcome with the registry,
                // service and file checks.
                install.Close();

            } catch(Exception) {
                richTextBox1.Text += "Could not run the process " + name + "\n"; 
                return false;
            }
            return true;
        }

        // Helper function to verify whether the key value exist 
        // in the registry key. 
        private bool verifyInstall_R1VolumeFilter()
        {
            try
            {
                // If the class key is absent, key is null and the next line throws into the catch
                // below, which logs it as a key that could not be opened.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Class\{533c5b84-ec70-11d2-9505-00c04f79deaf}");
                object value = key.GetValue("UpperFilters");
                key.Close();
                // A missing UpperFilters value, or one that is not a multi-string, lists no filter.
                String[] reg_value = value as String[] ?? new String[0];
                if (reg_value != null)
                {
                    foreach (String val in reg_value)
                    {
                        // Matching is exact and case-sensitive, and the first "r1fltr" entry
                        // returns true at once.
                        if (val.Equals("r1fltr"))
                        {
                            richTextBox1.Text += "Registry Value validated for {71A} " + val + "\n";
                            return true;
                        }
                    }
                    richTextBox1.Text += "Could not validate the required value of {71A} \n";
                    return false;
                }
            } catch (Exception)
            {
                richTextBox1.Text += "Could not open the registry key. \n";
                return false;
            }
            return true;
        }

        // Helper function to verify whether the key value exist 
        // in the registry key.  
        private bool verifyInstall_R1VssFilter()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Class\{533c5b84-ec70-11d2-9505-00c04f79deaf}");
                object value = key.GetValue("UpperFilters");
                key.Close();
                String[] reg_value = value as String[] ?? new String[0];
                // flag records that "r1vssfltr" has been seen; flag2 is set only on the success
                // path, which returns immediately.
                bool flag = false; //checks for both values
                bool flag2 = false;
                if (reg_value != null)
                {
                    foreach (String val in reg_value)
                    {
                        if (val.Equals("r1vssfltr"))
                        {
                            richTextBox1.Text += "Registry Value validated for {533} " + val + "\n";
                            flag = true;
                        }
                        // "r1fltr" passes only if "r1vssfltr" came earlier in the list:
                        // {"r1vssfltr", "r1fltr"} returns true. With {"r1fltr", "r1vssfltr"}, flag
                        // is set on the second entry after r1fltr has already gone by, and the
                        // method returns false.
                        if (val.Equals("r1fltr"))
                        {
                            if (flag)
                            {
                                richTextBox1.Text += "Registry Value validated for {533} " + val + "\n";
                                flag2 = true;
                                return true;
                            }
                        }
                    }
                    // Reached only when the loop finishes without finding the ordered pair, so
                    // this branch reports failure.
                    if (!flag || !flag2)
                    {
                        richTextBox1.Text += "Could not validate the required value of {533} \n";
                        return false;
                    }
                }
            } catch (Exception)
            {
                richTextBox1.Text += "Could not open the registry key. \n";
                return false;
            }

            return true;
        }

        // Verify whether the specified drivers exist as 
        // registry key under \Service Drivers
        private bool verifyService(String serviceName)
        {
            try
            {
                // A missing service key makes key null, and a Start value that is absent or not a
                // DWORD fails the int cast; both cases are caught and logged as not located.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName);
                object start = key.GetValue("Start");
                key.Close();
                int value = (int) start;
                // Only a Start value of 0 passes. A value of 4 is reported as marked for delete
                // and also opens a modal message box, and any other value fails with a status
                // message.
                if (value == 0)
                {
                    richTextBox1.Text += serviceName + " Service Located\n";
                }
                else if (value == 4) {
                    richTextBox1.Text += serviceName + " Service found but is marked for delete\n";
                    richTextBox1.Text += "Warning: Reboot required before installation \n";
                    MessageBox.Show("Reboot required before installation");
                    return false;
                } else
                {
                    richTextBox1.Text += "Service found but with improper service status " + serviceName + "\n";
                    return false;
                }
            } catch (Exception)
            {
                richTextBox1.Text += "Could not locate service " + serviceName + "\n";
                return false;
            }
            return true;
        }
        
        public void initializeSetup()
        {
            // Fills Arch, which installDirectory needs; the boolean result is not used, since an
            // unsupported value leaves Arch at 0 and installDirectory then logs it and returns
            // false.
            is64BitOperatingSystem();
            if(!installDirectory())
            {
                richTextBox1.Text += "CDP Agent Not Installed \n";
                Reinstall_btn.Enabled = false;
                return;
            }
            // A bin folder under installPath selects the two-filter layout and becomes the folder
            // the installer programs are looked up in.
            if(System.IO.Directory.Exists(installPath + @"\bin"))
            {
                cdp3_x = true;
            }
            try
            {
                // The relative installer names, the relative .inf arguments and the File.Exists
                // checks in Reinstall_Click all resolve against the current directory set here, so
                // setup must run before Reinstall.
                if (cdp3_x)
                {
                    System.IO.Directory.SetCurrentDirectory(installPath + @"\bin");
                }
                else
                {
                    System.IO.Directory.SetCurrentDirectory(installPath);
                }
            } catch(Exception)
            {
                // Reinstall is disabled, but the grid and checks still run, since they use the
                // registry and absolute file paths rather than the current directory.
                richTextBox1.Text += "Could not set the directory \n";
                Reinstall_btn.Enabled = false;
            }
            // The grid is rebuilt before installCheck because the checks write into its cells and
            // its row count depends on cdp3_x.
            initilizeDataGrid();
            installCheck();
        }

        /// <summary>
        /// Replaced by initilizeDataGrid on every setup; the instance created here is never added
        /// to Controls, so the first rebuild skips the removal.
        /// </summary>
        public DataGridView dataGridView = new DataGridView();

        // Initializes the status grid
        private void initilizeDataGrid()
        {
            // On Refresh the previous grid is taken off the form and disposed, so grids do not
            // pile up at the same location.
            if(this.Controls.Contains(dataGridView))
            {
                this.Controls.Remove(dataGridView);
                dataGridView.Dispose();
            }
            dataGridView = new DataGridView();
            DataGridViewTextBoxColumn col0 = new DataGridViewTextBoxColumn();
            DataGridViewImageColumn col1 = new DataGridViewImageColumn();
            DataGridViewImageColumn col2 = new DataGridViewImageColumn();
            DataGridViewImageColumn col3 = new DataGridViewImageColumn();
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { col0, col1, col2, col3 });
            this.dataGridView.Location = new System.Drawing.Point(12, 25);
            this.dataGridView.Name = "dataGridView";
            // A height of 68 is used for two data rows and 46 for one.
            if (cdp3_x)
            {
                this.dataGridView.Size = new System.Drawing.Size(323, 68);
            } else
            {
                this.dataGridView.Size = new System.Drawing.Size(323, 46);
            }
            dataGridView.TabIndex = 26;

            col0.Frozen = true;
            col0.HeaderText = "Check";
            col0.Name = "Check";
            col0.ReadOnly = true;
            col0.Resizable = System.Windows.Forms.DataGridViewTriState.False;            
            col0.Width = 80;

            col1.HeaderText = "Registry";
            col1.Name = "Registry";
            col1.ReadOnly = true;
            col1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            col1.Width = 80;

            col2.HeaderText = "Service";
            col2.Name = "Service";
            col2.ReadOnly = true;
            col2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            col2.Width = 80;

            col3.HeaderText = "File";
            col3.Name = "File";
            col3.ReadOnly = true;
            col3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            col3.Width = 80;


            // No placeholder row for new entries: it keeps and shows no values under Mono.
            this.dataGridView.AllowUserToAddRows = false;
            // Row 0 is always R1VolumeFilter, and row 1, present only with cdp3_x, is R1VSSFilter.
            // Columns 1 to 3 are Registry, Service and File, and each starts with the failure
            // icon, so the checks only need to mark passes.
            if (cdp3_x)
            {
                this.dataGridView.Rows.Add(2);
                this.dataGridView.Rows[0].Cells[0].Value = "R1VolumeFilter";
                this.dataGridView.Rows[1].Cells[0].Value = "R1VSSFilter";
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 1; j < 4; j++)
                    {
                        this.updateGridValue("FAILED", i, j);
                    }
                }
            }
            else
            {
                this.dataGridView.Rows.Add();
                this.dataGridView.Rows[0].Cells[0].Value = "R1VolumeFilter";
                for (int j = 1; j < 4; j++)
                {
                    this.updateGridValue("FAILED", 0, j);
                }
            }

            this.Controls.Add(this.dataGridView);
            ((System.ComponentModel.ISupportInitialize)(dataGridView)).EndInit();
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Sets the cell at row locationX and column locationY: exactly "PASSED" gives the check
        /// icon and any other text the delete icon. Row 1 exists only when cdp3_x was true at the
        /// last rebuild, and an index beyond the built rows throws.
        /// </summary>
        private void updateGridValue(string message, int locationX, int locationY)
        {
            if(message.Equals("PASSED"))
            {
                dataGridView.Rows[locationX].Cells[locationY].Value = Properties.Resources.Check_icon;
            } else
            {
                dataGridView.Rows[locationX].Cells[locationY].Value = Properties.Resources.Delete_icon;
            }
        }

        // Function to verify the installation of the filter driver
        public void installCheck()
        {
            // flag drops to false on any failed check; each check runs even after an earlier one
            // fails, so every cell gets its own result.
            bool flag = true;
            if (cdp3_x)
            {
                if (verifyInstall_R1VssFilter())
                {
                    richTextBox1.Text += "R1VSSFilter verification success \n";
                    this.updateGridValue("PASSED", 1, 1);
                }
                else
                {
                    richTextBox1.Text += "R1VSSFilter verification faliure \n";
                    flag = false;
                }
                if (verifyService("r1vssfltr"))
                {
                    this.updateGridValue("PASSED", 1, 2);
                } else
                {
                    flag = false;
                }

                // Driver files are looked up at a fixed absolute path, independent of installPath
                // and the current directory.
                if (System.IO.File.Exists(@"C:\WINDOWS\system32\drivers\r1vssfltr.sys"))
                {
                    richTextBox1.Text += "r1vssfltr.sys exists \n";
                    this.updateGridValue("PASSED", 1, 3);
                }
                else
                {
                    flag = false;
                }
            }

            if (verifyInstall_R1VolumeFilter())
            {
                richTextBox1.Text += "R1VolumeFilter verification Success \n";
                this.updateGridValue("PASSED", 0, 1);
            }
            else
            {
                flag = false;
            }
            if (verifyService("r1fltr"))
            {
                this.updateGridValue("PASSED", 0, 2);
            }
            else
            {
                flag = false;
            }

            if (System.IO.File.Exists(@"C:\WINDOWS\system32\drivers\r1fltr.sys"))
            {
                richTextBox1.Text += "r1fltr.sys exists \n";
                this.updateGridValue("PASSED", 0, 3);
            }
            else
            {
                flag = false;
            }

            // Reinstall is offered only when some check failed, so a fully verified install
            // disables it.
            if (flag)
            {
                Reinstall_btn.Enabled = false;
            } else
            {
                Reinstall_btn.Enabled = true;
            }

            richTextBox1.Text += "\n ";
        }


        // Uninstalls the specified driver
        // 
        private void uninstallDrivers(String fltrName)
        {
            // r1vssfltr is handled only with cdp3_x; without it the name matches neither branch
            // and falls to the last one, which logs that no driver was specified.
            if (fltrName.Equals("r1vssfltr") && cdp3_x )
            {
                // Arch 86 uses the 32-bit installer with the x86 .inf, and any other value uses
                // the 64-bit installer with the x64 .inf; the outcome is only logged and not
                // returned.
                if (Arch == 86)
                {
                    if (Execute("belvofen-install-driver32.exe", @"/u x86\R1VSSFilterInstall.inf"))
                    {
                        richTextBox1.Text += "Uninstallation of BelvoFenVssfilter Driver Successful \n";
                        return;
                    }
                    else
                    {
                        richTextBox1.Text += "Uninstallation of BelvoFenVssfilter Driver failed \n";
                        return;
                    }
                }
                else
                {
                    if(Execute("belvofen-install-driver64.exe", @"/u x64\R1VSSFilterInstall.inf"))
                    {
                        richTextBox1.Text += "Uninstallation of BelvoFenVssfilter Driver fuccessful \n";
                        return;
                    } else
                    {
                        richTextBox1.Text += "Uninstallation of BelvoFenVssfilter Driver failed \n";
                        return;
                    }
                }
            } else if (fltrName.Equals("r1fltr"))
            {
                if (Arch == 86)
                {
                    if (Execute("belvofen-install-driver32.exe", @"/u x86\R1VolumeFilterInstall.inf"))
                    {
                        richTextBox1.Text += "Uninstallation of BelvoFenVolumefilter Driver Successful \n";
                        return;
                    }
                    else
                    {
                        richTextBox1.Text += "Uninstallation of BelvoFenVolumefilter Driver failed \n";
                        return;
                    }
                }
                else
                {

                    if (Execute("belvofen-install-driver64.exe", @"/u x64\R1VOlumeFilterInstall.inf"))
                    {
                        richTextBox1.Text += "Uninstallation of BelvoFenVolumefilter Driver fuccessful \n";
                        return;
                    }
                    else
                    {
                        richTextBox1.Text += "Uninstallation of BelvoFenVolumefilter Driver failed \n";
                        return;
                    }
                }
            } else
            {
                richTextBox1.Text += "No specified driver to uninstall \n";
                return;
            }
        }


        // Button to REINSTALL DRIVERS
        private void Reinstall_Click(object sender, EventArgs e)
        {
            // flag collects the overall outcome of the reinstall and sets the button state at the
            // end.
            bool flag = true;
            // installDirectory runs again to refresh installPath, but Arch, cdp3_x and the current
            // directory stay as the last initializeSetup left them.
            if (!installDirectory())
            {
                richTextBox1.Text += "CDP Agent Not Installed \n";
                return;
            }
            // The VSS filter is removed before the volume filter; the uninstall results are logged
            // but do not stop the reinstall.
            uninstallDrivers("r1vssfltr");
            uninstallDrivers("r1fltr");
            // All result cells go back to the failure icon, so only checks passed after this
            // reinstall show as passed.
            if (cdp3_x)
            {
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 1; j < 4; j++)
                    {
                        this.updateGridValue("FAILED", i, j);
                    }
                }
            } else
            {
                for (int j = 1; j < 4; j++)
                {
                    this.updateGridValue("FAILED", 0, j);
                }
            }

            // fltrFlg and fltrFlg2 record whether the installer ran for the VSS and volume
            // filters; they stay false when any needed file is missing.
            bool fltrFlg = false, fltrFlg2 = false;

            if (Arch == 86)
            {
                try
                {
                    if (cdp3_x)
                    {
                        // The installer and both .inf files must all be present in the current
                        // directory, or neither filter is installed; the VSS filter is installed
                        // before the volume filter.
                        if (System.IO.File.Exists("belvofen-install-driver32.exe") && System.IO.File.Exists(@"x86\R1VSSFilterInstall.inf")
                            && System.IO.File.Exists(@"x86\R1VolumeFilterInstall.inf"))
                        {
                            fltrFlg = Execute("belvofen-install-driver32.exe", @"/i x86\R1VSSFilterInstall.inf");
                            fltrFlg2 = Execute("belvofen-install-driver32.exe", @"/i x86\R1VolumeFilterInstall.inf");
                        }
                        else
                        {
                            richTextBox1.Text += "File/s do not exist \n";
                        }
                        // The .sys checks run whether or not the installer ran, so a file still in
                        // place from before marks the File cell passed.
                        if (System.IO.File.Exists(@"C:\WINDOWS\system32\drivers\r1vssfltr.sys"))
                        {
                            richTextBox1.Text += "r1vssfltr.sys found on the correct location \n";
                            updateGridValue("PASSED", 1, 3);
                        }
                        else
                        {
                            flag = false;
                            richTextBox1.Text += "r1vssfltr.sys could not be found on the correct location \n";
                        }
                        if (System.IO.File.Exists(@"C:\WINDOWS\system32\drivers\r1fltr.sys"))
                        {
                            richTextBox1.Text += "r1fltr.sys found on the correct location \n";
                            updateGridValue("PASSED", 0, 3);
                        }
                        else
                        {
                            flag = false;
                            richTextBox1.Text += "r1fltr.sys could not be found on the correct location \n";
                        }
                    }
                    else
                    {
                        // Here the .inf is checked under installPath, which is the current
                        // directory in this layout, so it is the same file that the relative
                        // argument names.
                        if (System.IO.File.Exists("belvofen-install-driver32.exe") && System.IO.File.Exists(installPath + @"\x86\R1VolumeFilterInstall.inf"))
                        {
                            fltrFlg2 = Execute("belvofen-install-driver32.exe", @"/i x86\R1VolumeFilterInstall.inf");
                        }
                        else
                        {
                            richTextBox1.Text += "File/s do not exist \n";
                        }
                        if (System.IO.File.Exists(@"C:\WINDOWS\system32\drivers\r1fltr.sys"))
                        {
                            richTextBox1.Text += "r1fltr.sys found on the correct location \n";
                            updateGridValue("PASSED", 0, 3);
                        }
                        else
                        {
                            flag = false;
                            richTextBox1.Text += "r1fltr.sys could not be found on the correct location \n";
                        }
                    }
                }
                catch (Exception)
                {
                    richTextBox1.Text += "File/s do not exist \n";
                }
            }
            else if (Arch == 64)
            {
                try
                {
                    if (cdp3_x)
                    {
                        // Same steps as the 32-bit branch, using the 64-bit installer and the x64
                        // .inf files.
                        if (System.IO.File.Exists("belvofen-install-driver64.exe") && System.IO.File.Exists(@"x64\R1VSSFilterInstall.inf")
                            && System.IO.File.Exists(@"x64\R1VolumeFilterInstall.inf"))
                        {
                            fltrFlg = Execute("belvofen-install-driver64.exe", @"/i x64\R1VSSFilterInstall.inf");
                            fltrFlg2 = Execute("belvofen-install-driver64.exe", @"/i x64\R1VolumeFilterInstall.inf");
                        }
                        else
                        {
                            richTextBox1.Text += "File/s do not exist \n";
                        }
                        if (System.IO.File.Exists(@"C:\WINDOWS\system32\drivers\r1vssfltr.sys"))
                        {
                            richTextBox1.Text += "r1vssfltr.sys found on the correct location \n";
                            updateGridValue("PASSED", 1, 3);
                        }
                        else
                        {
                            flag = false;
                            richTextBox1.Text += "r1vssfltr.sys could not be found on the correct location \n";
                        }
                        if (System.IO.File.Exists(@"C:\WINDOWS\system32\drivers\r1fltr.sys"))
                        {
                            richTextBox1.Text += "r1fltr.sys found on the correct location \n";
                            updateGridValue("PASSED", 0, 3);
                        }
                        else
                        {
                            flag = false;
                            richTextBox1.Text += "r1fltr.sys could not be found on the correct location \n";
                        }
                    }
                    else
                    {
                        if (System.IO.File.Exists("belvofen-install-driver64.exe") && System.IO.File.Exists(installPath + @"\x64\R1VolumeFilterInstall.inf"))
                        {
                            fltrFlg2 = Execute("belvofen-install-driver64.exe", @"/i x64\R1VolumeFilterInstall.inf");
                        }
                        else
                        {
                            richTextBox1.Text += "File/s do not exist \n";
                        }
                        if (System.IO.File.Exists(@"C:\WINDOWS\system32\drivers\r1fltr.sys"))
                        {
                            richTextBox1.Text += "r1fltr.sys found on the correct location \n";
                            updateGridValue("PASSED", 0, 3);
                        }
                        else
                        {
                            flag = false;
                            richTextBox1.Text += "r1fltr.sys could not be found on the correct location \n";
                        }
                    }
                }
                catch (Exception)
                {
                    richTextBox1.Text += "File/s do not exist \n";
                }
            }
            else
            {
                richTextBox1.Text += "Operating System not supported \n";
            }

            // Registry and service cells are checked only when the matching installer ran. With
            // cdp3_x and no VSS install, the failure is logged; without cdp3_x, the VSS row is
            // skipped entirely.
            if (fltrFlg && cdp3_x)
            {
                if (verifyInstall_R1VssFilter())
                {
                    richTextBox1.Text += "Verification of BelvofenVSSfilter was successfull \n";
                    updateGridValue("PASSED", 1, 1);
                }
                else
                {
                    flag = false;
                }
                if (verifyService("r1vssfltr")) {
                    updateGridValue("PASSED", 1, 2);
                } else
                {
                    flag = false;
                }
                
            } else if (cdp3_x) {
                richTextBox1.Text += "Installation of BelvofenVSSfilter was unsuccessfull \n";
                flag = false;
            }

            // The volume filter has no cdp3_x condition, so a failed or skipped install always
            // clears flag.
            if (fltrFlg2)
            {
                if (verifyInstall_R1VolumeFilter())
                {
                    richTextBox1.Text += "Validation of r1volume driver install successful \n";
                    updateGridValue("PASSED", 0, 1);
                }
                else
                {
                    flag = false;
                }
                if (verifyService("r1fltr"))
                {
                    updateGridValue("PASSED", 0, 2);
                } else
                {
                    flag = false;
                }
            }
            else
            {
                richTextBox1.Text += "Installation of BelvofenVolumefilter was unsuccessfull \n";
                flag = false;
            }

            // Reinstall stays enabled whenever an installer did not run or any check after
            // installation failed, so the user can try again.
            if (flag)
            {
                Reinstall_btn.Enabled = false;
            } else
            {
                Reinstall_btn.Enabled = true;
            }
        }

        /// <summary>
        /// Both Exit menu entries are wired to this handler.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shown modeless, so the main form stays usable, and each click opens a new box.
            AboutBox box = new AboutBox();
            box.Show();
        }

        /// <summary>
        /// InitializeComponent must run first, since initializeSetup writes to richTextBox1 and
        /// Reinstall_btn and adds the grid to the form.
        /// </summary>
        public Manual_Driver_Install()
        {
            InitializeComponent();
            initializeSetup();
            
        }

        // Refresh 

        private void Refresh_Click(object sender, EventArgs e)
        {
            // The log is cleared before the full setup runs again, so it shows only the new run;
            // Arch, installPath and the grid are rebuilt.
            this.richTextBox1.Text = "";
            initializeSetup();
        }

        // setting up the GUI Here

        #region GUI

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Enabled by installCheck and Reinstall_Click when some check failed, and disabled by
        /// initializeSetup when no installation is found or the directory cannot be set.
        /// </summary>
        private System.Windows.Forms.Button Reinstall_btn;
        /// <summary>
        /// Read-only log that every check and step appends to; only Refresh clears it.
        /// </summary>
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.Button Refresh_btn;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem2;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem1;
        private System.ServiceProcess.ServiceController serviceController;

        /// <summary>
        /// Disposes the designer components container when disposing; the controls in Controls, the
        /// grid among them, are disposed by the base Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the buttons, the log box and the menu strip and wires their click handlers. The
        /// strip shows File &gt; Exit and Help &gt; About, and the form has a fixed border and no
        /// maximize box. The status grid is created by initilizeDataGrid instead.
        /// </summary>
        private void InitializeComponent()
        {
            this.Reinstall_btn = new System.Windows.Forms.Button();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.Refresh_btn = new System.Windows.Forms.Button();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.serviceController = new System.ServiceProcess.ServiceController();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // Reinstall_btn
            // 
            this.Reinstall_btn.Location = new System.Drawing.Point(12, 382);
            this.Reinstall_btn.Name = "Reinstall_btn";
            this.Reinstall_btn.Size = new System.Drawing.Size(82, 26);
            this.Reinstall_btn.TabIndex = 4;
            this.Reinstall_btn.Text = "Reinstall";
            this.Reinstall_btn.UseVisualStyleBackColor = true;
            this.Reinstall_btn.Click += new System.EventHandler(this.Reinstall_Click);
            // 
            // richTextBox1
            // 
            this.richTextBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBox1.Location = new System.Drawing.Point(12, 97);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(324, 279);
            this.richTextBox1.TabIndex = 18;
            this.richTextBox1.Text = "";
            // 
            // Refresh_btn
            // 
            this.Refresh_btn.Location = new System.Drawing.Point(254, 382);
            this.Refresh_btn.Name = "Refresh_btn";
            this.Refresh_btn.Size = new System.Drawing.Size(82, 26);
            this.Refresh_btn.TabIndex = 19;
            this.Refresh_btn.Text = "Refresh";
            this.Refresh_btn.UseVisualStyleBackColor = true;
            this.Refresh_btn.Click += new System.EventHandler(this.Refresh_Click);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem2
            // 
            this.aboutToolStripMenuItem2.Name = "aboutToolStripMenuItem2";
            this.aboutToolStripMenuItem2.Size = new System.Drawing.Size(152, 22);
            this.aboutToolStripMenuItem2.Text = "About";
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem1,
            this.helpToolStripMenuItem1});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(348, 24);
            this.menuStrip.TabIndex = 20;
            this.menuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem1
            // 
            this.fileToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exitToolStripMenuItem1});
            this.fileToolStripMenuItem1.Name = "fileToolStripMenuItem1";
            this.fileToolStripMenuItem1.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem1.Text = "File";
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            this.exitToolStripMenuItem1.Size = new System.Drawing.Size(92, 22);
            this.exitToolStripMenuItem1.Text = "Exit";
            this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem1});
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem1.Text = "Help";
            // 
            // aboutToolStripMenuItem1
            // 
            this.aboutToolStripMenuItem1.Name = "aboutToolStripMenuItem1";
            this.aboutToolStripMenuItem1.Size = new System.Drawing.Size(107, 22);
            this.aboutToolStripMenuItem1.Text = "About";
            this.aboutToolStripMenuItem1.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // Manual_Driver_Install
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(348, 420);
            this.Controls.Add(this.Refresh_btn);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.Reinstall_btn);
            this.Controls.Add(this.menuStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Manual_Driver_Install";
            this.Text = "BelvoFen Manual Driver Installer";
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }

    /// <summary>
    /// Entry point that runs the message loop with the form.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread, and visual styles and
        /// text rendering must be set before any control is created, so both calls come before the
        /// form is built.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Manual_Driver_Install());
        }
    }
}
