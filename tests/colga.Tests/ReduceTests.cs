/*
 * Tests colour reduction: image_to_index turns an ARGB or already paletted image into a palette of
 * at most the asked number of colours plus an index buffer, under the dither and transparency
 * settings held in the shared clgbase.CLG. Gradient supplies a 256x256 source, Reduce wraps and
 * converts it, Pixels maps the result back to ARGB through the palette, and MeanError measures how
 * far it moved. The last test drives the conversion options dialog and checks what it writes back
 * to clgbase.CLG on OK and on Cancel.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using colga;
using Xunit;

namespace colga.Tests
{
    public unsafe class ReduceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test; the clgbase
        /// instance is not kept, and the tests read clgbase.CLG.
        /// </summary>
        public ReduceTests()
        {
            new clgbase();
            // Form1's constructor does this; the table stays for the later tests.
            typeof(clgbase).Assembly.GetType("Module1").GetMethod("conv_wxyz_init", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }

        static uint[] Gradient(bool transparentLeft)
        {
            uint[] px = new uint[256 * 256];
            for (int y = 0; y < 256; y++)
                for (int x = 0; x < 256; x++)
                    px[y * 256 + x] = (transparentLeft && x < 64 ? 0u : 0xFF000000u) | (uint)(x << 16 | y << 8 | (x + y) / 2);
            return px;
        }

        static image_info Reduce(uint[] px, int ncol)
        {
            image_info im;
            // The height comes from the length, so any multiple of 256 pixels works; the array is
            // pinned only while image_info is built.
            fixed (uint* p = px) im = new image_info(256, px.Length / 256, p);
            im.image_to_index(ncol);
            return im;
        }

        static uint[] Pixels(image_info im)
        {
            // A converted image must have dropped its ARGB buffer, and every index must fall
            // inside the used part of the palette.
            Assert.True(im.argb_buff == null);
            uint[] o = new uint[im.width * im.height];
            for (int i = 0; i < o.Length; i++)
            {
                Assert.InRange(im.index_buff[i], 0, im.color_num - 1);
                o[i] = im.color[im.index_buff[i]];
            }
            return o;
        }

        static double MeanError(uint[] a, uint[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
                for (int s = 0; s < 32; s += 8)
                    sum += Math.Abs((int)(a[i] >> s & 255) - (int)(b[i] >> s & 255));
            return sum / a.Length / 3;
        }

        [Fact]
        public void TrueColourBecomesPalettedWithAtMostTheAskedColoursAndStaysClose()
        {
            clgbase.CLG.dither_type = 0;
            uint[] src = Gradient(false);
            // Each pair is the colour count asked for and the largest mean error allowed for it.
            foreach (int[] c in new[] { new[] { 256, 6 }, new[] { 16, 20 }, new[] { 2, 55 } })
            {
                DateTime t = DateTime.Now;
                image_info im = Reduce(src, c[0]);
                Assert.True((DateTime.Now - t).TotalSeconds < 10);
                // More than 16 colours gives INDEX256 and 16 or fewer INDEX16, so the 2-colour
                // case is also INDEX16.
                Assert.Equal(c[0] > 16 ? IMGTYP.INDEX256 : IMGTYP.INDEX16, im.image_type);
                Assert.InRange(im.color_num, 2, c[0]);
                Assert.InRange(MeanError(src, Pixels(im)), 0, c[1]);
                int sum = 0;
                // The counts of the used entries must add up to every pixel, 65536 here.
                for (int i = 0; i < im.color_num; i++) sum += im.color_cnt[i];
                Assert.Equal(src.Length, sum);
                if (c[0] == 256)
                {
                    // A paletted image goes through the same path.
                    uint[] before = Pixels(im);
                    im.image_to_index(8);
                    Assert.InRange(im.color_num, 2, 8);
                    // The second pass is compared with the 256-colour result, not with the
                    // gradient.
                    Assert.InRange(MeanError(before, Pixels(im)), 0, 25);
                }
                im.Dispose();
            }
        }

        [Fact]
        public void FewerColoursThanAskedAreKeptExactly()
        {
            clgbase.CLG.dither_type = 1;
            uint[] src = new uint[256 * 4];
            uint[] cols = { 0xFF000000, 0xFF000001, 0x80FF0000, 0x00FF00FF, 0xFFFFFFFF };
            // Since 7 and 5 share no factor, i * 7 % 5 cycles through all five colours as 0, 2, 4,
            // 1, 3, so exactly five distinct values appear, one of them half-transparent and one
            // fully transparent.
            for (int i = 0; i < src.Length; i++) src[i] = cols[i * 7 % 5];
            image_info im = Reduce(src, 16);
            Assert.Equal(5, im.color_num);
            // With room to spare no colour is merged, alpha included, and the mapped pixels equal
            // the source.
            Assert.Equal(src, Pixels(im));
            im.Dispose();
            // Nothing to reduce to (pre fails): the ARGB image comes back as it was.
            im = Reduce(src, 1);
            Assert.Equal(IMGTYP.ARGB, im.image_type);
            for (int i = 0; i < src.Length; i++) Assert.Equal(src[i], im.argb_buff[i]);
            im.Dispose();
        }

        [Fact]
        public void DitherTypeAndLevelChangeThePixels()
        {
            uint[] src = Gradient(false);
            uint[][] res = new uint[4][];
            // Each row is a dither type and level; the last repeats type 1 with level 0.
            int[,] opt = { { 0, 50 }, { 1, 50 }, { 2, 50 }, { 1, 0 } };
            for (int i = 0; i < 4; i++)
            {
                clgbase.CLG.dither_type = opt[i, 0];
                clgbase.CLG.dither_level = opt[i, 1];
                image_info im = Reduce(src, 8);
                res[i] = Pixels(im);
                im.Dispose();
            }
            Assert.NotEqual(res[0], res[1]);
            Assert.NotEqual(res[0], res[2]);
            Assert.NotEqual(res[1], res[2]);
            // Level 0 diffuses nothing.
            Assert.Equal(res[0], res[3]);
        }

        [Fact]
        public void TransparentPixelsShareOneLockedEntryInMode1()
        {
            clgbase.CLG.dither_type = 1;
            clgbase.CLG.dither_level = 100;
            // The left 64 columns are transparent, so pixel 0 at (0,0) is transparent.
            uint[] src = Gradient(true);
            foreach (int mode in new[] { 0, 1 })
            {
                clgbase.CLG.transparency_mode = mode;
                image_info im = Reduce(src, 16);
                uint[] o = Pixels(im);
                int clear = 0;
                for (int i = 0; i < im.color_num; i++) if (im.color[i] >> 24 == 0) clear++;
                for (int i = 0; i < o.Length; i++)
                    if (mode == 1) Assert.Equal(src[i] >> 24 == 0, o[i] >> 24 == 0);
                if (mode == 1)
                {
                    // Mode 1 keeps a single transparent palette entry, and it is entry 0, the one
                    // pixel 0 maps to.
                    Assert.Equal(1, clear);
                    Assert.Equal(0, im.index_buff[0]);
                }
                im.Dispose();
            }
            clgbase.CLG.transparency_mode = 0;
        }

        // Edits and answers the dialog once it is up (a click before that would close it for good).
        static DialogResult Answer(ConvOption f, string button, Action<ConvOption> edit)
        {
            // The handler removes itself before clicking, so it runs once per call; hiding the
            // dialog also raises VisibleChanged, which the Visible check skips.
            EventHandler shown = null;
            shown = (s, e) =>
            {
                if (!f.Visible) return;
                f.VisibleChanged -= shown;
                edit(f);
                ((Button)Field(f, button)).PerformClick();
            };
            f.VisibleChanged += shown;
            return f.OpenGenshokuDialog();
        }

        static object Field(ConvOption f, string name)
        {
            return typeof(ConvOption).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
        }

        [Fact]
        public void DialogStoresOnOkAndLeavesOnCancel()
        {
            clgbase cb = clgbase.CLG;
            using (ConvOption f = new ConvOption())
            {
                Action<ConvOption> edit = g =>
                {
                    ((RadioButton)Field(g, "radioButton3")).Checked = true;
                    ((ComboBox)Field(g, "comboBox1")).SelectedIndex = 2;
                    ((NumericUpDown)Field(g, "numericUpDown2")).Value = 75;
                    ((ComboBox)Field(g, "comboBox2")).SelectedIndex = 1;
                };
                Assert.Equal(DialogResult.Cancel, Answer(f, "button2", edit));
                // Cancel leaves target_color, conv_mode, dither_type, dither_level and
                // transparency_mode, in that order, at the values they held before any edit.
                Assert.Equal(new[] { 256, 0, 0, 50, 0 }, new[] { cb.target_color, cb.conv_mode, cb.dither_type, cb.dither_level, cb.transparency_mode });
                Assert.Equal(DialogResult.OK, Answer(f, "button1", edit));
                // OK writes the same edit back: 16 colours, mode 2, dither type 2, level 75 and
                // transparency mode 1.
                Assert.Equal(new[] { 16, 2, 2, 75, 1 }, new[] { cb.target_color, cb.conv_mode, cb.dither_type, cb.dither_level, cb.transparency_mode });
            }
        }
    }
}
