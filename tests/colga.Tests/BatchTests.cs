/*
 * Runs the batch dialog held by Form1 from start to finish on generated bitmaps, reaching its
 * private handlers and its field through reflection. MakeFolder writes two small inputs into a new
 * temporary folder. Run sets the dialog's controls, adds those files and starts the run. Each test
 * then opens what was written to the out subfolder with image_info. The overwrite test closes the
 * run's question with a timer, then runs again without the check so the file is replaced.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace colga.Tests
{
    public class BatchTests
    {
        /// <summary>
        /// Looks up a non-public instance method by name; if none matches, GetMethod yields null
        /// and the call throws NullReferenceException.
        /// </summary>
        static object Invoke(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        static string MakeFolder()
        {
            // A Guid in the name gives each test its own folder, so the fixed file names inside
            // cannot collide.
            string dir = Path.Combine(Path.GetTempPath(), "colga-batch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            for (int i = 0; i < 2; i++)
            {
                // Widths 6 and 7 tell the two outputs apart; row 1 gets red 40 * x, at most 240 at
                // x 6, inside FromArgb's 0 to 255.
                using (Bitmap bmp = new Bitmap(6 + i, 4, PixelFormat.Format32bppArgb))
                {
                    for (int x = 0; x < bmp.Width; x++)
                        bmp.SetPixel(x, 1, Color.FromArgb(255, 40 * x, 200, 10));
                    bmp.Save(Path.Combine(dir, "in" + i + ".bmp"), ImageFormat.Bmp);
                }
            }
            return dir;
        }

        // Fills the dialog the way ファイル→バッチ処理 does and presses 実行.
        static void Run(batch dlg, string dir, int conv, int format, bool overwriteCheck)
        {
            dlg.comboBox1.SelectedIndex = conv;
            dlg.comboBox2.SelectedIndex = format;
            dlg.checkBox1.Checked = true;
            dlg.textBox1.Text = "out";
            dlg.checkBox2.Checked = overwriteCheck;
            Invoke(dlg, "button2_Click", null, EventArgs.Empty);
            // The cast to object passes the string array as the single argument instead of
            // spreading it over params.
            Invoke(dlg, "add_files", (object)Directory.GetFiles(dir, "in*.bmp"));
            Invoke(dlg, "button5_Click", null, EventArgs.Empty);
        }

        static batch Dialog(Form1 form)
        {
            return (batch)typeof(Form1).GetField("fbatch", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        [Fact]
        public void BatchReducesEachFileIntoTheOutputFolderInTheChosenFormat()
        {
            string dir = MakeFolder();
            using (Form1 form = new Form1())
            {
                // Set before Run so the reduction aims at 16 colours, which the INDEX16 assertion
                // below checks.
                clgbase.CLG.target_color = 16;
                Run(Dialog(form), dir, 0, (int)IMGFMT.PNG, false);
            }
            for (int i = 0; i < 2; i++)
            {
                // Outputs keep the input's name with the chosen format's extension, under the out
                // folder typed into textBox1.
                using (image_info im = new image_info(Path.Combine(dir, "out", "in" + i + ".png")))
                {
                    Assert.Equal(6 + i, im.width);
                    Assert.Equal(IMGTYP.INDEX16, im.image_type);
                }
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void OverwriteCheckKeepsAnExistingFileWhenTheAnswerIsNo()
        {
            string dir = MakeFolder();
            string target = Path.Combine(dir, "out", "in0.tga");
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // The existing file holds text, so keeping it is checked by reading that text back.
            File.WriteAllText(target, "old");
            using (Form1 form = new Form1())
            using (Timer answer = new Timer { Interval = 200 })
            {
                // Closes the question the run asks, which answers it with something other than Yes.
                answer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms)
                        if (f.GetType().Name.Contains("MessageBox")) { f.Close(); break; }
                };
                answer.Start();
                Run(Dialog(form), dir, 3, (int)IMGFMT.TGA, true);
                Assert.Equal("old", File.ReadAllText(target));
                answer.Stop();
                // With checkBox2 off no question is asked, and the text file becomes an image 4
                // high like the inputs.
                Run(Dialog(form), dir, 3, (int)IMGFMT.TGA, false);
            }
            using (image_info im = new image_info(target))
                Assert.Equal(4, im.height);
            Directory.Delete(dir, true);
        }
    }
}
