/*
 * Checks that settings survive a restart: values put on clgbase.CLG and saved to colga.ini beside
 * the program assembly are there again when a new Form1 starts, and so is whether the fpalette and
 * faviwindow tool windows were shown at exit. Both tests delete the file before and after, so each
 * starts without a saved file.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using colga;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace colga.Tests
{
    public class SettingsTests
    {
        static void Call(object target, string name)
        {
            // Invokes a parameterless non-public instance method by name.
            target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
        }

        [Fact]
        public void SaveIniFileIsReadBackAtTheNextStart()
        {
            string ini = Path.Combine(Path.GetDirectoryName(typeof(clgbase).Assembly.Location), "colga.ini");
            // Deleting first means the second Form1 can only read what save_ini_file writes here.
            File.Delete(ini);
            using (Form1 first = new Form1())
            {
                clgbase cbase = clgbase.CLG;
                cbase.jpeg_compress = 55;
                cbase.target_color = 16;
                cbase.nuki_color = 0x80FF00FF;
                cbase.dds_format = DDSFMT.R5G6B5;
                cbase.batch_out_folder_name = "out dir";
                cbase.image_last_open_log10[0] = "/tmp/a.bmp";
                cbase.image_last_open_pos = 1;
                Call(first, "save_ini_file");
            }
            Assert.True(File.Exists(ini));
            // Constructing the next Form1 is enough to load the file; it is never shown.
            using (Form1 second = new Form1())
            {
                clgbase cbase = clgbase.CLG;
                Assert.Equal(55, cbase.jpeg_compress);
                Assert.Equal(16, cbase.target_color);
                Assert.Equal(0x80FF00FFu, cbase.nuki_color);
                Assert.Equal(DDSFMT.R5G6B5, cbase.dds_format);
                Assert.Equal("out dir", cbase.batch_out_folder_name);
                // The ring buffer is written oldest first, so the one entry comes back in slot 9.
                Assert.Equal("/tmp/a.bmp", cbase.image_last_open_log10[9]);
            }
            File.Delete(ini);
        }

        static Form Tool(Form1 form, string name)
        {
            return (Form)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void ToolWindowsShownAtExitAreShownAtTheNextStartAndHiddenOnesStayHidden()
        {
            string ini = Path.Combine(Path.GetDirectoryName(typeof(clgbase).Assembly.Location), "colga.ini");
            File.Delete(ini);
            foreach (bool shown in new[] { true, false })
            {
                Form1 form = new Form1();
                form.Show();
                Tool(form, "fpalette").Visible = shown;
                Tool(form, "faviwindow").Visible = shown;
                // ファイル→終了, answered OK
                using (Timer timer = new Timer { Interval = 50 })
                {
                    // Each tick runs on the UI thread while the exit message box is up, finds that
                    // box among the open forms by type name and clicks its OK button; ticks with
                    // no such box open do nothing.
                    timer.Tick += (s, e) =>
                    {
                        foreach (Form m in Application.OpenForms)
                            if (m.GetType().Name.Contains("MessageBox"))
                                foreach (Control c in m.Controls)
                                    if (c is Button b && b.Text == "OK") { b.PerformClick(); return; }
                    };
                    timer.Start();
                    // Close waits on the message box, so the timer must already be running.
                    form.Close();
                }
                using (Form1 next = new Form1())
                {
                    next.Show();
                    // DoEvents lets pending messages run so the tool windows reach the visibility
                    // restored from the file before it is read.
                    Application.DoEvents();
                    Assert.Equal(new[] { shown, shown }, new[] { Tool(next, "fpalette").Visible, Tool(next, "faviwindow").Visible });
                }
            }
            File.Delete(ini);
        }
    }
}
