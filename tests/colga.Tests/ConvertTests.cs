/*
 * Checks image_info's one-colour conversions, its trim and resize sizing, two Form1 menu handlers
 * and the environment dialog. Argb builds an ARGB image from an array. Pal turns such an image
 * into a one-row paletted one by swapping its ARGB buffer for unmanaged index, palette and count
 * buffers. This lets Both assert the same result in each layout. Conversions take their settings
 * from clgbase fields, which the tests set directly; private handlers and controls are reached
 * through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using colga;
using Xunit;

namespace colga.Tests
{
    public unsafe class ConvertTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;

        static image_info Argb(int w, int h, params uint[] px)
        {
            fixed (uint* p = px) return new image_info(w, h, p);
        }

        // Paletted: palette pal, a row of indexes
        static image_info Pal(uint[] pal, params int[] idx)
        {
            image_info ii = Argb(idx.Length, 1, new uint[idx.Length]);
            // The ARGB buffer is freed and nulled so only the index, palette and count buffers
            // describe the pixels.
            Marshal.FreeHGlobal((IntPtr)ii.argb_buff);
            ii.argb_buff = null;
            // 1024 bytes hold 256 four-byte entries each for the palette and the counts.
            ii.index_buff = (int*)Marshal.AllocHGlobal(idx.Length * 4); ii.color = (uint*)Marshal.AllocHGlobal(1024); ii.color_cnt = (int*)Marshal.AllocHGlobal(1024);
            for (int i = 0; i < 256; i++) { ii.color[i] = i < pal.Length ? pal[i] : 0; ii.color_cnt[i] = 0; }
            // Stores each index and counts it in one step; indexes have to stay within 0 to 255 to
            // fit the count table.
            for (int i = 0; i < idx.Length; i++) ii.color_cnt[ii.index_buff[i] = idx[i]]++;
            ii.color_num = pal.Length;
            ii.image_type = IMGTYP.INDEX256;
            return ii;
        }

        static uint[] Px(image_info ii) => Enumerable.Range(0, ii.width * ii.height).Select(ii.get_pos_color).ToArray();

        // Same result on ARGB and paletted (an entry a pixel)
        static void Both(int mode, uint[] px, params uint[] expect)
        {
            // The paletted copy uses px itself as its palette with pixel i on entry i, so a change
            // to a palette entry shows up pixel for pixel.
            image_info a = Argb(px.Length, 1, px), p = Pal(px, Enumerable.Range(0, px.Length).ToArray());
            a.color_one_calc(mode);
            p.color_one_calc(mode);
            Assert.Equal(expect.Concat(expect), Px(a).Concat(Px(p)));
        }

        // Form1's menu handler on img as the active image
        static void Menu(Form1 f, int handler, int item, image_info img)
        {
            // The handler acts on the static lastActive window, so a bare mdichild holding img is
            // put there.
            mdichild.lastActive = new mdichild { image = img };
            // Handler and sender are picked by number: Menu(f, 301, 314, img) calls
            // toolStripMenuItem301_Click with toolStripMenuItem314 as its sender.
            typeof(Form1).GetMethod("toolStripMenuItem" + handler + "_Click", Any).Invoke(f, new[] { Ctl<object>(f, "toolStripMenuItem" + item), EventArgs.Empty });
        }

        static T Ctl<T>(Form f, string name) => (T)f.GetType().GetField(name, Any).GetValue(f);

        [Fact]
        public void ColourMenuItemConvertsTheActiveImage()
        {
            using (Form1 f = new Form1())
            {
                image_info img = Argb(1, 1, 0x80102030);
                Menu(f, 301, 314, img);
                // Each colour byte is inverted, 0x10 to 0xEF, 0x20 to 0xDF, 0x30 to 0xCF, while
                // alpha 0x80 stays.
                Assert.Equal(new uint[] { 0x80EFDFCF }, Px(mdichild.lastActive.image));
            }
        }

        [Fact]
        public void AlphaAndColourConversions()
        {
            new clgbase();
            uint[] px = { 0xFFFFFFFF, 0x00000000, 0x12808080, 0x40FF0000 };
            // Mode 0 keeps alpha 0xFF and 0 but raises 0x12 to 0x80 and 0x40 to 0x4C; mode 1 makes
            // the pixels opaque; mode 3 turns pure red into grey 0x4C with alpha kept; mode 4
            // inverts colour and keeps alpha, 0x80 becoming 0x7F.
            Both(0, px, 0xFFFFFFFF, 0x00000000, 0x80808080, 0x4CFF0000);
            Both(1, px, 0xFFFFFFFF, 0xFF000000, 0xFF808080, 0xFFFF0000);
            Both(3, px, 0xFFFFFFFF, 0x00000000, 0x12808080, 0x404C4C4C);
            Both(4, px, 0xFF000000, 0x00FFFFFF, 0x127F7F7F, 0x4000FFFF);
        }

        [Fact]
        public void TransparentTargetFollowsTheSettings()
        {
            clgbase c = new clgbase();
            c.nuki_color = 0xFFFF00FF; c.nuki_range = 8; c.back_color = 0xFF00FF00;
            uint[] px = { 0xFFF804F8, 0xFFF000FF, 0x00123456, 0xFF000000 };
            // 0xF804F8 is within 8 of the 0xFF00FF key in each channel and loses its alpha;
            // 0xF000FF is 15 off in red and stays; the already transparent pixel is unchanged.
            Both(2, px, 0x00F804F8, 0xFFF000FF, 0x00123456, 0xFF000000);
            // Mode 6 gives both the near-key pixel and the alpha 0 pixel the opaque back colour.
            Both(6, px, 0xFF00FF00, 0xFFF000FF, 0xFF00FF00, 0xFF000000);
            // Palette entry 0 only: nothing on ARGB
            c.nuki_flg_color = 0; c.nuki_flg_alpha0 = 0; c.nuki_flg_palette0 = 1;
            uint[] q = { 0xFF000001, 0xFF000002 };
            image_info a = Argb(2, 1, q), p = Pal(q, 0, 1, 0);
            a.color_one_calc(2); p.color_one_calc(2);
            // The ARGB image is untouched; in the paletted one entry 0 loses its alpha, so pixels
            // 0 and 2 read 0x00000001, written as 1.
            Assert.Equal(new uint[] { 0xFF000001, 0xFF000002, 1, 0xFF000002, 1 }, Px(a).Concat(Px(p)));
            // The first target swaps with entry 0, other targets join it
            c.nuki_flg_color = 1; c.nuki_flg_palette0 = 0; c.nuki_range = 1;
            // With range 1 both 0xFF00FF and 0xFE00FF match: entry 1 trades places with entry 0,
            // old index 0 becomes 1, and indexes 1 and 2 both become 0, so entry 0 ends with three
            // pixels.
            p = Pal(new uint[] { 0xFF000000, 0xFFFF00FF, 0xFFFE00FF, 0xFF00FF00 }, 0, 1, 2, 3, 1);
            p.color_one_calc(7);
            Assert.Equal(new[] { 1, 0, 0, 3, 0 }, Enumerable.Range(0, 5).Select(i => p.index_buff[i]));
            Assert.Equal(new[] { 0xFFFF00FF, 0xFF000000, 3u }, new[] { p.color[0], p.color[1], (uint)p.color_cnt[0] });
        }

        [Fact]
        public void BorderFillTakesTheNearestOpaqueColour()
        {
            new clgbase();
            // . . G      g g G
            // . . .  ->  r r g   (alpha stays 0; rows don't wrap)
            // . R .      r R r
            uint[] px = { 0, 0, 0xFF00FF00, 0, 0, 0, 0, 0x80FF0000, 0 };
            // Top-left is two columns from G but farther from R, so it takes G's colour, while the
            // pixel left of R takes R's; expected values have no alpha byte because alpha stays 0.
            uint[] expect = { 0xFF00, 0xFF00, 0xFF00FF00, 0xFF0000, 0xFF0000, 0xFF00, 0xFF0000, 0x80FF0000, 0xFF0000 };
            image_info a = Argb(3, 3, px);
            a.color_one_calc(5);
            Assert.Equal(expect, Px(a));
            image_info p = Pal(new uint[] { 0, 0xFF00FF00, 0x80FF0000 }, 0, 0, 1, 0, 0, 0, 0, 2, 0);
            p.width = 3; p.height = 3;
            p.color_one_calc(5);
            Assert.Equal(expect, Px(p));
        }

        [Fact]
        public void ResizeMenusGiveTrimCalcSizes()
        {
            using (Form1 f = new Form1())
            {
                clgbase c = clgbase.CLG;
                ConvTrim dlg = Ctl<ConvTrim>(f, "fconvtrim");
                bool reserve = false;
                // Whenever ConvTrim shows, this sets checkBox2 from reserve and clicks button1, so
                // the modal dialog returns without a user.
                dlg.VisibleChanged += (s, e) => { if (dlg.Visible) { Ctl<CheckBox>(dlg, "checkBox2").Checked = reserve; Ctl<Button>(dlg, "button1").PerformClick(); } };
                // サイズ変更, margins: new area in the back colour
                c.back_color = 0xFF00FF00; c.trim_mode = 1; c.trim_2left = 1; c.trim_2bottom = 2;
                // 3x2 plus one column on the left and two rows at the bottom gives 4x4; px[1] is
                // the first original pixel and px[13] lies in the bottom margin.
                Menu(f, 306, 306, Argb(3, 2, Enumerable.Repeat(0xFF112233u, 6).ToArray()));
                image_info img = mdichild.lastActive.image;
                uint[] px = Px(img);
                Assert.Equal(new[] { 4, 4, 0 }, new[] { img.width, img.height, c.trim_or_scaling });
                Assert.Equal(new uint[] { 0xFF00FF00, 0xFF112233, 0xFF00FF00 }, new[] { px[0], px[1], px[13] });
                // 拡大、縮小, power of two at 50%: 4x4 averaged to 2x2
                c.trim_mode = 3; c.trim_4size = 50;
                Menu(f, 307, 307, img);
                Assert.Equal(1, c.trim_or_scaling);
                // Each 2x2 block is averaged with halves rounded up: the first holds two green and
                // two 0x112233 pixels, so red is 8.5 rounded to 9, green (2 * 0xFF + 2 * 0x22) / 4
                // = 144.5 becomes 0x91, and blue 25.5 becomes 0x1A.
                Assert.Equal(new uint[] { 0xFF09911A, 0xFF112233, 0xFF00FF00, 0xFF00FF00 }, Px(mdichild.lastActive.image));
                // Enlarging is bilinear, and so is a paletted image's without パレットを保持する
                c.trim_4size = 200;
                // A black and white pair at 200% becomes 4 wide, and its first row ramps 00, 40,
                // BF, FF.
                Menu(f, 307, 307, Pal(new uint[] { 0xFF000000, 0xFFFFFFFF }, 0, 1));
                Assert.Equal(IMGTYP.ARGB, mdichild.lastActive.image.image_type);
                Assert.Equal(new uint[] { 0xFF000000, 0xFF404040, 0xFFBFBFBF, 0xFFFFFFFF }, Px(mdichild.lastActive.image).Take(4));
                // With it, the palette stays: nearest index
                reserve = true;
                Menu(f, 307, 307, Pal(new uint[] { 0xFF000000, 0xFFFFFFFF }, 1, 0));
                Assert.Equal(1, c.trim_palette_reserve);
            }
            image_info p = mdichild.lastActive.image;
            // Nearest index repeats each source index over a 2x2 block, so both rows read 1, 1, 0,
            // 0.
            Assert.Equal(new[] { 1, 1, 0, 0, 1, 1, 0, 0 }, Enumerable.Range(0, 8).Select(i => p.index_buff[i]));
            // Trimming a paletted image: new area index 0
            clgbase c2 = clgbase.CLG;
            c2.trim_mode = 2; c2.trim_3mode = 1;
            // trim_calc fills trim_left, trim_top, trim_width and trim_height from the settings
            // for this 4x2 image, and image_triming then applies them.
            p.trim_calc();
            p.image_triming(c2.trim_left, c2.trim_top, c2.trim_width, c2.trim_height);
            Assert.Equal(new[] { 4, 4, 0 }, new[] { p.width, p.height, p.index_buff[15] });
            // Fitting a 16x1 strip into 4x4 keeping the aspect leaves one row
            c2.trim_mode = 0; c2.trim_1kotei_mode = 1; c2.trim_1size_type = 0; c2.trim_1width = 4; c2.trim_1height = 4;
            Argb(16, 1, new uint[16]).trim_calc();
            Assert.Equal(new[] { 4, 1 }, new[] { c2.trim_width, c2.trim_height });
        }

        [Fact]
        public void EnvironmentDialogOkAppliesCancelLeaves()
        {
            clgbase c = new clgbase();
            EnviromentOption dlg = new EnviromentOption();
            string button = "button3";
            // The handler reads button at each show, so setting it to button4 makes the second
            // ShowDialog press the other button.
            dlg.VisibleChanged += (s, e) =>
            {
                if (!dlg.Visible) return;
                Ctl<TextBox>(dlg, "textBox1").Text = "80FF00FF";
                Ctl<NumericUpDown>(dlg, "numericUpDown1").Text = "7";
                Ctl<Button>(dlg, button).PerformClick();
            };
            Assert.Equal(DialogResult.OK, dlg.ShowDialog());
            Assert.Equal(new uint[] { 0x80FF00FF, 7 }, new[] { c.nuki_color, c.nuki_range });
            // New values before the cancelled show let the check see that nothing was written
            // back.
            c.nuki_color = 1; c.nuki_range = 0; button = "button4";
            Assert.Equal(DialogResult.Cancel, dlg.ShowDialog());
            Assert.Equal(new uint[] { 1, 0 }, new[] { c.nuki_color, c.nuki_range });
        }
    }
}
