/*
 * Renders images in mdichild windows and reads the drawn pixels back with glReadPixels from the
 * current OpenGL context, so these tests need libGL and a display. Open places the 4x2 Pixels
 * image in a child of Form1 at a zoom level, then lets the message loop resize and repaint. Read
 * samples one panel pixel counted from the top-left. Blend and Near allow for half-alpha blending
 * and small rounding. Form1's zoom, window-list and print-preview handlers are driven by
 * reflection, and clgbase's zoom table is stepped directly.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using colga;
using Xunit;

namespace colga.Tests
{
    public unsafe class DisplayTests
    {
        [DllImport("libGL.so.1")]
        static extern void glReadPixels(int x, int y, int w, int h, uint format, uint type, uint* data);

        // Red, transparent, blue at alpha 128, green; then a white row.
        static readonly uint[] Pixels = { 0xFFFF0000, 0, 0x800000FF, 0xFF00FF00, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF };

        static void Call(object target, string name, params object[] args)
        {
            target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        // Opens a window on the 4x2 image the way Form1.file_open_new_window does, at a zoom level.
        static mdichild Open(Form1 form, int level)
        {
            mdichild child = new mdichild();
            child.MdiParent = form;
            fixed (uint* p = Pixels)
            {
                child.image = new image_info(4, 2, p);
            }
            child.Show();
            child.undo_add();
            // edit_change 0 marks the image unedited, so closing the window does not raise the
            // save question.
            child.edit_change = 0;
            // Level 4 draws the image at 1:1 and level 7 at 4x, as the panel sizes and sample
            // points below show.
            child.image.zoom_scale_level = level;
            Call(child, "mdichild_Activated", child, EventArgs.Empty);
            child.mdichild_zoom_change();
            // Mono sends the panel's new size to the X server from its message loop, then repaints.
            Application.DoEvents();
            return child;
        }

        // The pixel at (x, y) from the top-left of the panel the GL context draws.
        static uint Read(mdichild child, int x, int y)
        {
            uint c;
            // GL counts rows from the bottom of the framebuffer, so row y from the top of the
            // panel is Height - 1 - y; one pixel is read into c.
            glReadPixels(x, child.panel2.Height - 1 - y, 1, 1, 0x80E1, 0x1401, &c);
            // The top byte is masked off so only the colour is compared.
            return c & 0xFFFFFF;
        }

        static uint Blend(uint a, uint b)
        {
            uint r = 0;
            for (int s = 0; s < 24; s += 8)
            {
                // Rounded average of each channel: 0xFF with 0x00 gives (255 + 0 + 1) / 2 = 128.
                r |= (((a >> s & 255) + (b >> s & 255) + 1) / 2) << s;
            }
            return r;
        }

        static void Near(uint want, uint got)
        {
            for (int s = 0; s < 24; s += 8)
            {
                // Each channel may differ by up to 2, allowing for rounding; the message shows
                // both colours.
                Assert.True(Math.Abs((int)(want >> s & 255) - (int)(got >> s & 255)) <= 2, want.ToString("X6") + " " + got.ToString("X6"));
            }
        }

        static uint Pattern()
        {
            // Transparent spots are compared with this one colour, so the pixels the tests sample
            // must fall where the pattern matches its top-left pixel.
            using (Bitmap b = (Bitmap)mdichild.imageList_backGrpond.Images[clgbase.CLG.background_type])
            {
                return (uint)b.GetPixel(0, 0).ToArgb() & 0xFFFFFF;
            }
        }

        [Fact]
        public void ImageWindowDrawsTheImageOverThePatternAndZoomsFromTheMenu()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                mdichild child = Open(form, 4);
                uint pattern = Pattern();
                Assert.Equal(new Size(4, 2), child.panel2.Size);
                Assert.Equal(0xFF0000u, Read(child, 0, 0));
                // At 1:1 the transparent pixel at x 1 shows the pattern, and the half-alpha blue
                // at x 2 is mixed half and half with it.
                Assert.Equal(pattern, Read(child, 1, 0));
                Near(Blend(0x0000FF, pattern), Read(child, 2, 0));
                Assert.Equal(0x00FF00u, Read(child, 3, 0));
                Assert.Equal(0xFFFFFFu, Read(child, 3, 1));

                // With its own item as sender the zoom handler doubles the view to 8x4, so panel
                // pixel (1, 1) lies in image pixel (0, 0) and (7, 1) in (3, 0).
                Call(form, "toolStripMenuItem201_Click", Field(form, "toolStripMenuItem201"), EventArgs.Empty);
                Application.DoEvents();
                Assert.Equal(new Size(8, 4), child.panel2.Size);
                Assert.Equal(0xFF0000u, Read(child, 1, 1));
                Assert.Equal(pattern, Read(child, 2, 1));
                Assert.Equal(0x00FF00u, Read(child, 7, 1));
                child.Close();
                Assert.Null(child.image);
            }
        }

        [Fact]
        public void ScrolledToTheEndTheLastPixelShowsAndZoomingOutKeepsTheWindow()
        {
            // Each pixel holds its own x and y: red and green the low bytes, blue the high bits.
            uint[] big = new uint[1500 * 1100];
            for (int i = 0; i < big.Length; i++)
            {
                int x = i % 1500, y = i / 1500;
                // Red is x mod 256, green y mod 256, and blue packs x / 256 into the high four
                // bits and y / 256 into the low four; for the last pixel, x 1499 is 5 * 256 + 219
                // and y 1099 is 4 * 256 + 75, giving 0xDB4B54.
                big[i] = 0xFF000000u | (uint)((x & 255) << 16 | (y & 255) << 8 | (x >> 8) << 4 | y >> 8);
            }
            using (Form1 form = new Form1())
            {
                form.Show();
                mdichild child = new mdichild();
                child.MdiParent = form;
                fixed (uint* p = big)
                {
                    child.image = new image_info(1500, 1100, p);
                }
                child.Show();
                Call(child, "mdichild_Activated", child, EventArgs.Empty);
                child.mdichild_zoom_change();
                Application.DoEvents();
                // Scrolling stops at the end of the range; the check below takes the scroll bar
                // sizes off the client size to reach the last visible pixel.
                child.AutoScrollPosition = new Point(1500, 1100);
                Application.DoEvents();
                child.imageRePaint();
                // The bottom-right pixel left visible by the scroll bars is the image's last one.
                Assert.Equal(0xDB4B54u, Read(child, child.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 1, child.ClientSize.Height - SystemInformation.HorizontalScrollBarHeight - 1));

                // The same handler with toolStripMenuItem202 as sender zooms out one level:
                // 1500x1100 drawn at 0.75 gives the 1125x825 panel.
                Call(form, "toolStripMenuItem201_Click", Field(form, "toolStripMenuItem202"), EventArgs.Empty);
                Application.DoEvents();
                // Zoomed out until the scroll position is past the image height, the view goes back
                // to the top-left.
                Assert.Equal(new Size(1125, 825), child.panel1.Size);
                Assert.Equal(Point.Empty, child.panel1.Location);
                Assert.Equal(Point.Empty, child.AutoScrollPosition);
                child.Close();
            }
        }

        [Fact]
        public void ChoosingAWindowFromTheOpenWindowsListMakesItTheActiveImage()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                mdichild first = Open(form, 4);
                mdichild second = Open(form, 4);
                Assert.Same(second, mdichild.lastActive);
                // The drop-down handler fills toolStripMenuItem204 with items tagged by window,
                // and the loop clicks the one tagged with first.
                Call(form, "toolStripMenuItem_02_DropDownOpening", null, EventArgs.Empty);
                ToolStripMenuItem list = (ToolStripMenuItem)Field(form, "toolStripMenuItem204");
                foreach (ToolStripItem item in list.DropDownItems)
                {
                    if (item.Tag == first) item.PerformClick();
                }
                Application.DoEvents();
                Assert.Same(first, mdichild.lastActive);
            }
        }

        [Fact]
        public void PrintPreviewDrawsTheActiveImageOnThePage()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                Open(form, 4);
                PrintPreviewDialog dlg = (PrintPreviewDialog)Field(form, "printPreviewDialog1");
                // The margin bounds are 400x200 at (50, 50), so the 4x2 image maps at 100 per
                // pixel: (100, 100) lies in image pixel (0, 0), (400, 100) in (3, 0) and (200,
                // 200) in (1, 1).
                Bitmap page = new Bitmap(500, 300);
                // The page of the dialog's document is drawn here: Mono's preview needs an installed printer.
                dlg.Shown += (s, e) =>
                {
                    using (Graphics g = Graphics.FromImage(page))
                    {
                        // OnPrintPage is protected, so it is invoked by reflection with a Graphics
                        // over page and no page settings.
                        Call(dlg.Document, "OnPrintPage", new PrintPageEventArgs(g, new Rectangle(50, 50, 400, 200), new Rectangle(0, 0, 500, 300), null));
                    }
                    dlg.Close();
                };
                // The handler shows dlg; the Shown handler above draws the page and closes the
                // dialog, so this call returns.
                Call(form, "toolStripMenuItem013_Click", null, EventArgs.Empty);
                // Each image pixel covers 100x100 of the margins.
                Assert.Equal(Color.Red.ToArgb(), page.GetPixel(100, 100).ToArgb());
                Assert.Equal(Color.Lime.ToArgb(), page.GetPixel(400, 100).ToArgb());
                Assert.Equal(Color.White.ToArgb(), page.GetPixel(200, 200).ToArgb());
            }
        }

        [Fact]
        public void DrawTypesAndGridChangeThePicture()
        {
            using (Form1 form = new Form1())
            {
                form.Show();
                mdichild child = Open(form, 7);
                uint pattern = Pattern();
                child.image.grid_mode = 1;
                child.imageRePaint();
                // 4x: the line after the first image column is at x 4, half black over the pattern.
                Near(Blend(0, pattern), Read(child, 4, 1));
                // Just past the line, at x 5, the transparent column shows the plain pattern.
                Assert.Equal(pattern, Read(child, 5, 1));
                child.image.grid_mode = 0;
                // Transparent pixel, half-alpha blue, opaque red, per draw type.
                uint[,] want = {
                    { 0x000000, 0x0000FF, 0xFF0000 },
                    { 0x000000, 0x808080, 0xFFFFFF },
                    { pattern, 0x0000FF, 0xFF0000 },
                    { pattern, Blend(0x1C1C1C, pattern), 0x4C4C4C } };
                // At 4x, x 5 falls in image column 1 (transparent), x 9 in column 2 (half-alpha
                // blue) and x 1 in column 0 (red), all on row 0; each row of want is one draw
                // type, starting at type 1.
                for (int t = 1; t <= 4; t++)
                {
                    child.image.draw_type = t;
                    child.imageRePaint();
                    Near(want[t - 1, 0], Read(child, 5, 1));
                    Near(want[t - 1, 1], Read(child, 9, 1));
                    Near(want[t - 1, 2], Read(child, 1, 1));
                }
                child.Close();
            }
        }

        [Fact]
        public void ZoomProcStopsAtBothEndsOfTheTable()
        {
            clgbase cbase = new clgbase();
            // A new clgbase starts on the level whose table entry is 1.
            Assert.Equal(1f, clgbase.zoom_table[cbase.zoom_level]);
            for (int i = 0; i < 20; i++)
            {
                // Twenty steps up must reach the last index and then stay there; twenty steps down
                // must reach 0 and stay.
                cbase.zoom_proc(0);
            }
            Assert.Equal(clgbase.zoom_table.Length - 1, cbase.zoom_level);
            for (int i = 0; i < 20; i++)
            {
                cbase.zoom_proc(1);
            }
            Assert.Equal(0, cbase.zoom_level);
        }
    }
}
