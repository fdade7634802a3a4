using System.IO;
using System.Reflection;
using colga;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace colga.Tests
{
    public class SettingsTests
    {
        static void Call(object target, string name)
        {
            target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
        }

        [Fact]
        public void SaveIniFileIsReadBackAtTheNextStart()
        {
            string ini = Path.Combine(Path.GetDirectoryName(typeof(clgbase).Assembly.Location), "colga.ini");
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
    }
}
