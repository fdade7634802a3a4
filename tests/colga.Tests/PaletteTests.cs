/*
 * Drives the image window and the palette window through their private mouse handlers, called by
 * reflection, and checks the pixels or palette indexes each stroke writes and how undo and redo
 * step back over them. Open builds an image window and calls undo_add before any edit, Stroke
 * replays a press, one move and a release, and every test reads the shared palette form from the
 * static mdichild.fpalette. Each test creates and shows a Form1 first so the image window has an
 * MDI parent.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using colga;
using Xunit;

namespace colga.Tests
{
    public unsafe class PaletteTests
    {
        /// <summary>
        /// Looks up a non-public instance method by name alone and invokes it; an overloaded name
        /// makes GetMethod throw, and an unknown name fails on the null result.
        /// </summary>
        static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        static void Mouse(object target, string name, MouseButtons btn, int x, int y)
        {
            // Handlers take (sender, args): the sender is panel2 for an image window and null for
            // any other target such as the palette form; the click count is 1 and the wheel delta
            // 0.
            Call(target, name, target is mdichild ? ((mdichild)target).panel2 : null, new MouseEventArgs(btn, 1, x, y, 0));
        }

        static void Stroke(mdichild c, MouseButtons btn, int x0, int y0, int x1, int y1)
        {
            // Only one move is sent, so a stroke runs straight from the press point to the release
            // point, and equal points make a single dab.
            Mouse(c, "panel2_MouseDown", btn, x0, y0);
            Mouse(c, "panel2_MouseMove", btn, x1, y1);
            Mouse(c, "panel2_MouseUp", btn, x1, y1);
        }

        // Opens an image window the way Form1.file_open_new_window does.
        static mdichild Open(Form1 form, image_info img, int zoom_level)
        {
            mdichild c = new mdichild();
            c.MdiParent = form;
            c.image = img;
            c.Show();
            c.undo_add();
            c.edit_change = 0;
            // Zoom level 4 is the 1:1 view, 5 doubles and 6 triples, as the tests below rely on.
            img.zoom_scale_level = zoom_level;
            c.mdichild_zoom_change();
            return c;
        }

        static image_info Argb(int w, int h, uint fill)
        {
            // Fills a w x h buffer with one colour; the array is pinned only for the constructor
            // call.
            uint[] px = new uint[w * h];
            for (int i = 0; i < px.Length; i++) px[i] = fill;
            fixed (uint* p = px) return new image_info(w, h, p);
        }

        [Fact]
        public void ArgbStrokeAtOneToOneDrawsBothButtonsAndUndoRedoRestoreIt()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                // A 20x20 image with alpha 0x80 at 1:1, so view coordinates equal pixel
                // coordinates.
                mdichild c = Open(form, Argb(20, 20, 0x80112233), 4);
                formpalette fp = mdichild.fpalette;
                fp.color1_pos_color = 0xFFFF0000;
                fp.color2_pos_color = 0xFF00FF00;
                fp.comboBox2.SelectedIndex = 2;   // width 3
                fp.comboBox4.SelectedIndex = 1;   // RGB only
                Stroke(c, MouseButtons.Left, 2, 3, 6, 3);
                uint* a = c.image.argb_buff;
                // The left stroke colours row 3 from x 2 through 6 with full alpha and leaves x 7
                // and the pixel below its start untouched.
                for (int x = 2; x <= 6; x++) Assert.Equal(0xFFFF0000u, a[3 * 20 + x]);
                Assert.Equal(0x80112233u, a[3 * 20 + 7]);
                Assert.Equal(0x80112233u, a[4 * 20 + 2]);
                // A right-button click dabs 3x3 around (10,10) in the right colour, keeping alpha.
                Stroke(c, MouseButtons.Right, 10, 10, 10, 10);
                Assert.Equal(0x8000FF00u, a[9 * 20 + 9]);
                Assert.Equal(0x8000FF00u, a[11 * 20 + 11]);
                Assert.Equal(0x80112233u, a[12 * 20 + 11]);
                // Each stroke is its own undo step: the first undo drops the right dab, the second
                // the left stroke, and one redo brings back only the left stroke.
                c.undo_image();
                Assert.Equal(0x80112233u, c.image.argb_buff[10 * 20 + 10]);
                Assert.Equal(0xFFFF0000u, c.image.argb_buff[3 * 20 + 4]);
                c.undo_image();
                Assert.Equal(0x80112233u, c.image.argb_buff[3 * 20 + 4]);
                c.redo_image();
                Assert.Equal(0xFFFF0000u, c.image.argb_buff[3 * 20 + 4]);
                Assert.Equal(0x80112233u, c.image.argb_buff[10 * 20 + 10]);
            }
        }

        [Fact]
        public void PalettePickThenZoomedScrolledStrokeSetsIndexesAndUndoRedoRestoreThem()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                const int W = 300;
                // The ARGB image only supplies the sizes: its buffer is freed and replaced by a
                // 300x300 index buffer of zeros and a 256-entry grey palette where entry i adds i
                // to each channel of 0xFF000000, so entry 3 is 0xFF030303; only the first 4
                // entries count as colours.
                image_info img = Argb(W, W, 0);
                Marshal.FreeHGlobal((IntPtr)img.argb_buff);
                img.argb_buff = null;
                img.index_buff = (int*)Marshal.AllocHGlobal(W * W * 4);
                img.color = (uint*)Marshal.AllocHGlobal(256 * 4);
                img.color_cnt = (int*)Marshal.AllocHGlobal(256 * 4);
                for (int i = 0; i < W * W; i++) img.index_buff[i] = 0;
                for (int i = 0; i < 256; i++) { img.color[i] = 0xFF000000u + (uint)i * 0x10101; img.color_cnt[i] = 0; }
                img.color_num = 4;
                img.image_type = IMGTYP.INDEX256;
                mdichild c = Open(form, img, 5);
                formpalette fp = mdichild.fpalette;
                // Right click on cell 3 of the palette; cell 9 is past color_num and picks nothing.
                Mouse(fp, "panel1_MouseDown", MouseButtons.Right, 35, 5);
                Mouse(fp, "panel1_MouseDown", MouseButtons.Left, 95, 5);
                Assert.Equal(3, fp.color2_pos);
                Assert.Equal(0xFF030303u, fp.color2_pos_color);
                Assert.Equal(-1, fp.color1_pos);

                // Moving panel1 to (-100,-60) scrolls the view; at zoom 2 a view point maps to
                // pixel ((x + 100) / 2, (y + 60) / 2), so (30,20) gives (65,40).
                c.panel1.Location = new Point(-100, -60);
                Assert.Equal(new Point(-100, -60), c.panel1.Location);
                // Zoom 2: view (30,20)-(30,40) is pixel (65,40)-(65,50).
                Stroke(c, MouseButtons.Right, 30, 20, 30, 40);
                int* ix = c.image.index_buff;
                // The line is one pixel wide: column 65 from row 40 to 50 takes index 3, and the
                // pixels just above, below and to its left keep 0.
                for (int y = 40; y <= 50; y++) Assert.Equal(3, ix[y * W + 65]);
                Assert.Equal(0, ix[39 * W + 65]);
                Assert.Equal(0, ix[51 * W + 65]);
                Assert.Equal(0, ix[45 * W + 64]);
                // The left button has no palette position: nothing is drawn and the stroke ends.
                Mouse(c, "panel2_MouseDown", MouseButtons.Left, 0, 0);
                Assert.Equal(-1, c.pen_sw);
                Assert.Equal(0, ix[30 * W + 50]);

                c.undo_image();
                Assert.Equal(0, c.image.index_buff[45 * W + 65]);
                c.redo_image();
                Assert.Equal(3, c.image.index_buff[45 * W + 65]);
            }
        }

        [Fact]
        public void PaletteWindowSetsDisplayModeAndShowsActiveImageFacts()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                mdichild c = Open(form, Argb(40, 30, 0xFF000000), 6);
                formpalette fp = mdichild.fpalette;
                // Checking this radio button sets display mode 2 on both the active image and the
                // global settings.
                fp.radioButton8.Checked = true;
                Assert.Equal(2, c.image.draw_type);
                Assert.Equal(2, clgbase.CLG.draw_type);
                fp.info_update();
                // label3 is private, so its text is read through reflection after info_update
                // fills it: the 40 x 30 size, the ARGB type, one colour since every pixel has the
                // same fill, and 300% for zoom level 6.
                string info = ((Label)typeof(formpalette).GetField("label3", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fp)).Text;
                Assert.Contains("40 x 30", info);
                Assert.Contains("ARGB", info);
                Assert.Contains("色数 : 1", info);
                Assert.Contains("300%", info);
            }
        }
    }
}
