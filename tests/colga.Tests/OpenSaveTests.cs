/*
 * Checks image_info's readers and writers for BMP, PNG, TGA, DDS, PVR and GDI+ formats, along with
 * Form1's save question on close, reloading and copying to the clipboard. Files are built byte by
 * byte with Le and Bmp, written by Open under fixed names in the temp folder, and read back
 * through the image_info(string) constructor. SaveAndOpen writes with save_to_file and reads the
 * result again. Because the names are fixed, Index256 and Index16 rewrite i8.bmp and i4.bmp on
 * each call, and the reload test copies those files. The constructor makes a clgbase for each
 * test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using colga;
using Xunit;

namespace colga.Tests
{
    public unsafe class OpenSaveTests
    {
        public OpenSaveTests() { new clgbase(); }

        static string Tmp(string name) => Path.Combine(Path.GetTempPath(), "colga_os_" + name);

        // Little-endian values of n bytes each.
        static byte[] Le(int n, params long[] v) => v.SelectMany(x => BitConverter.GetBytes(x).Take(n)).ToArray();

        static image_info Open(string name, params byte[][] parts)
        {
            File.WriteAllBytes(Tmp(name), parts.SelectMany(p => p).ToArray());
            return new image_info(Tmp(name));
        }

        static image_info SaveAndOpen(image_info ii, IMGFMT fmt, string name)
        {
            ii.save_to_file(fmt, Tmp(name));
            return new image_info(Tmp(name));
        }

        // A private handler of form, as its menu or a drop calls it.
        static void Call(Form1 form, string name, params object[] args) => typeof(Form1).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);

        static uint[] Px(image_info ii) => Enumerable.Range(0, ii.width * ii.height).Select(i => ii.get_pos_color(i)).ToArray();

        /// <summary>
        /// Le takes the low n bytes of each value, so Le(2, 0x4D42) is 42 4D and Le(4, -2) is FE FF
        /// FF FF; this builds a 14-byte file header with pixels at 54 plus four bytes per palette
        /// entry, then a 40-byte info header of width, height, one plane, bits, no compression and
        /// ncol colours, then the palette.
        /// </summary>
        static byte[] Bmp(int bits, int w, int h, int ncol, params long[] pal) =>
            Le(2, 0x4D42).Concat(Le(4, 0, 0, 54 + ncol * 4, 40, w, h)).Concat(Le(2, 1, bits)).Concat(Le(4, 0, 0, 0, 0, ncol, 0)).Concat(Le(4, pal)).ToArray();

        // 8-bit 3x2 bottom-up: red, green, blue over blue, green, red.
        static image_info Index256() => Open("i8.bmp", Bmp(8, 3, 2, 3, 0xFF0000, 0xFF00, 0xFF), new byte[] { 2, 1, 0, 0, 0, 1, 2, 0 });
        // 4-bit 3x1: white, black, black.
        static image_info Index16() => Open("i4.bmp", Bmp(4, 3, 1, 2, 0, 0xFFFFFF), new byte[] { 0x10, 0, 0, 0 });
        static image_info Argb(uint first = 0x80FF0000)
        {
            // The 2x2 pixel data is zero in the file and filled in memory; the first pixel is
            // half-transparent red unless given.
            image_info ii = Open("a.bmp", Bmp(32, 2, 2, 0), new byte[16]);
            uint[] c = { first, 0xFF00FF00, 0x000000FF, 0xFFFFFFFF };
            for (int i = 0; i < 4; i++) ii.argb_buff[i] = c[i];
            return ii;
        }

        [Fact]
        public void BmpOpensPalettedAndTrueColour()
        {
            image_info ii = Index256();
            Assert.Equal((IMGTYP.INDEX256, IMGFMT.BMP, 3, 3, 2, 2), (ii.image_type, ii.format, ii.color_num, ii.width, ii.height, ii.color_cnt[0]));
            // Rows pad to four bytes, and the first stored row, indexes 2, 1, 0, is the bottom
            // one, so Px lists red, green, blue first.
            Assert.Equal(new uint[] { 0xFFFF0000, 0xFF00FF00, 0xFF0000FF, 0xFF0000FF, 0xFF00FF00, 0xFFFF0000 }, Px(ii));
            ii = Index16();
            // The first 4-bit pixel sits in the high nibble: 0x10 gives index 1, then 0.
            Assert.Equal((IMGTYP.INDEX16, 2, 1, 0), (ii.image_type, ii.color_num, ii.index_buff[0], ii.index_buff[1]));
            // 24-bit top-down (negative height); 32-bit with every fourth byte 0 is opaque.
            Assert.Equal(new uint[] { 0xFF112233, 0xFF445566 }, Px(Open("t24.bmp", Bmp(24, 1, -2, 0), new byte[] { 0x33, 0x22, 0x11, 0, 0x66, 0x55, 0x44, 0 })));
            ii = Open("t32.bmp", Bmp(32, 1, 1, 0), Le(4, 0x123456));
            // The stored top byte is 0, so the pixel reads as opaque with is_alpha 0.
            Assert.Equal((IMGTYP.ARGB, 0xFF123456u, 0), (ii.image_type, ii.argb_buff[0], ii.is_alpha));
        }

        [Fact]
        public void PngOpensWhatLibgdiplusWrote()
        {
            var bmp = new Bitmap(2, 1);
            // The first pixel has alpha 0x40, while the three-argument FromArgb makes the second
            // opaque.
            bmp.SetPixel(0, 0, Color.FromArgb(0x40102030));
            bmp.SetPixel(1, 0, Color.FromArgb(0x10, 0x20, 0x30));
            bmp.Save(Tmp("gdi.png"));
            image_info ii = new image_info(Tmp("gdi.png"));
            Assert.Equal((IMGTYP.ARGB, IMGFMT.PNG, 1), (ii.image_type, ii.format, ii.is_alpha));
            Assert.Equal(new uint[] { 0x40102030, 0xFF102030 }, Px(ii));
        }

        [Fact]
        public void PngWriterKeepsPalettesAndAlpha()
        {
            image_info ii = Index256();
            // Alpha 0x80 on palette entry 1 gives this source alpha, as the ARGB one has; Index16
            // has none, as the expected is_alpha values show.
            ii.color[1] = 0x8000FF00;
            foreach (image_info src in new[] { ii, Index16(), Argb() })
            {
                image_info back = SaveAndOpen(src, IMGFMT.PNG, "w.png");
                Assert.Equal((src.image_type, IMGFMT.PNG, src.color_num, src == ii || src.image_type == IMGTYP.ARGB ? 1 : 0), (back.image_type, back.format, back.color_num, back.is_alpha));
                Assert.Equal(Px(src), Px(back));
            }
            // A folder that does not exist fails the save, as it does for bmp.
            Assert.Throws<IOException>(() => ii.save_to_file(IMGFMT.PNG, Tmp("none/w.png")));
        }

        [Fact]
        public void TgaOpensRleTrueColourAndColourMapped()
        {
            // Type 10, 24-bit, bottom-up: a run of two, then two raw pixels.
            image_info ii = Open("rle.tga", new byte[] { 0, 0, 10 }, new byte[9], Le(2, 2, 2), new byte[] { 24, 0, 0x81, 3, 2, 1, 1, 6, 5, 4, 9, 8, 7 });
            // The header is type 10, 2x2, 24 bits, descriptor 0; packet 0x81 has its high bit set,
            // so it is a run of 1 + 1 = 2 pixels of B, G, R bytes 3 2 1, and packet 0x01 gives two
            // raw pixels. Bottom-up puts the run on the bottom row.
            Assert.Equal((IMGTYP.ARGB, IMGFMT.TGA), (ii.image_type, ii.format));
            Assert.Equal(new uint[] { 0xFF040506, 0xFF070809, 0xFF010203, 0xFF010203 }, Px(ii));
            // Type 1, top-down, two 24-bit map entries.
            ii = Open("map.tga", new byte[] { 0, 1, 1, 0, 0, 2, 0, 24 }, new byte[4], Le(2, 2, 1), new byte[] { 8, 0x20, 3, 2, 1, 6, 5, 4, 1, 0 });
            // Colour map type 1 and image type 1 with two 24-bit entries; descriptor 0x20 makes it
            // top-down, and the indexes 1 then 0 pick entries 6 5 4 and 3 2 1; two entries make it
            // INDEX16.
            Assert.Equal((IMGTYP.INDEX16, 2), (ii.image_type, ii.color_num));
            Assert.Equal(new uint[] { 0xFF040506, 0xFF010203 }, Px(ii));
            // Type 3, 16-bit grey and alpha bytes.
            ii = Open("ga.tga", new byte[] { 0, 0, 3 }, new byte[9], Le(2, 2, 1), new byte[] { 16, 0x28, 0x80, 0xFF, 0x40, 0x80 });
            // Descriptor 0x28 is top-down with 8 alpha bits, and each pixel is a grey byte then an
            // alpha byte: 0x80 at 0xFF, 0x40 at 0x80.
            Assert.Equal(new uint[] { 0xFF808080, 0x80404040 }, Px(ii));
        }

        [Fact]
        public void TgaAndBmpWritersKeepPalettes()
        {
            foreach (IMGFMT f in new[] { IMGFMT.TGA, IMGFMT.BMP })
                foreach (image_info ii in new[] { Index16(), Argb() })
                {
                    image_info back = SaveAndOpen(ii, f, "w." + f);
                    Assert.Equal((ii.image_type, ii.color_num, f), (back.image_type, back.color_num, back.format));
                    Assert.Equal(Px(ii), Px(back));
                }
            // The 8-bit image is only written as BMP here and must come back as INDEX256.
            Assert.Equal(IMGTYP.INDEX256, SaveAndOpen(Index256(), IMGFMT.BMP, "w8.bmp").image_type);
        }

        [Fact]
        public void DdsAndPvrOpenUncompressedVariants()
        {
            // DDS 24-bit RGB 2x1; PVR version 3 1x2, channels r g b a of 8 bits.
            image_info ii = Open("rgb.dds", Le(4, 0x20534444, 124, 0x100F, 1, 2, 6), new byte[52], Le(4, 32, 0x40, 0, 24, 0xFF0000, 0xFF00, 0xFF, 0), new byte[20], new byte[] { 3, 2, 1, 6, 5, 4 });
            // The header gives size 124, flags, height 1, width 2 and pitch 6, then 52 bytes
            // before the 32-byte pixel format with flag 0x40, 24 bits and red, green and blue
            // masks, then 20 bytes; pixels are stored B, G, R.
            Assert.Equal((IMGFMT.DDS, 2, 1), (ii.format, ii.width, ii.height));
            Assert.Equal(new uint[] { 0xFF010203, 0xFF040506 }, Px(ii));
            // The PVR version 3 header has flags 0, channel names r g b a of 8 bits each, height
            // 2, width 1, depth, surfaces, faces and mip levels of 1, and no metadata; pixels are
            // R, G, B, A bytes.
            ii = Open("v3.pvr", Le(4, 0x03525650, 0), new byte[] { 114, 103, 98, 97, 8, 8, 8, 8 }, Le(4, 0, 0, 2, 1, 1, 1, 1, 1, 0), new byte[] { 1, 2, 3, 0x80, 4, 5, 6, 0xFF });
            Assert.Equal((IMGFMT.PVR, 1, 2, 1), (ii.format, ii.width, ii.height, ii.is_alpha));
            Assert.Equal(new uint[] { 0x80010203, 0xFF040506 }, Px(ii));
        }

        [Fact]
        public void DdsAndPvrWritersUseTheChosenFormat()
        {
            image_info ii = Argb(0xFFFF0000);
            // Each channel is 0x00 or 0xFF, so the test expects the pixels back unchanged even
            // from formats with fewer bits per channel; opaque is the same pixels with alpha
            // forced to 0xFF.
            uint[] all = Px(ii), opaque = all.Select(c => c | 0xFF000000).ToArray();
            // Formats without alpha come back opaque.
            foreach (DDSFMT f in Enum.GetValues(typeof(DDSFMT)))
            {
                clgbase.CLG.dds_format = f;
                Assert.Equal(f == DDSFMT.X8R8G8B8 || f == DDSFMT.R5G6B5 ? opaque : all, Px(SaveAndOpen(ii, IMGFMT.DDS, "w.dds")));
            }
            foreach (PVRFMT f in Enum.GetValues(typeof(PVRFMT)))
            {
                clgbase.CLG.pvr_format = f;
                Assert.Equal(f == PVRFMT.RGB565 ? opaque : all, Px(SaveAndOpen(ii, IMGFMT.PVR, "w.pvr")));
            }
        }

        [Fact]
        public void GdiFormatsOpenAsArgb()
        {
            image_info ii = Index256();
            // Converted to ARGB before saving; each format below reopens as a 3x2 ARGB image.
            ii.image_to_argb();
            foreach (IMGFMT f in new[] { IMGFMT.JPEG, IMGFMT.TIFF, IMGFMT.GIF })
            {
                image_info back = SaveAndOpen(ii, f, "g." + f);
                Assert.Equal((IMGTYP.ARGB, f, 3, 2), (back.image_type, back.format, back.width, back.height));
                // JPEG blurs a 3x2 image's colours and GIF takes libgdiplus's fixed palette.
                if (f == IMGFMT.TIFF) Assert.Equal(Px(ii), Px(back));
            }
        }

        [Fact]
        public void ClosingAnEditedImageAsksToSaveAndCancellingTheSaveAsKeepsTheWindow()
        {
            // A 1x1 32-bit icon: libgdiplus opens it, with a format that save_to_file cannot write.
            byte[] icon = new[] { Le(2, 0, 1, 1), new byte[] { 1, 1, 0, 0 }, Le(2, 1, 32), Le(4, 48, 22, 40, 1, 2), Le(2, 1, 32), Le(4, 0, 0, 0, 0, 0, 0, 0xFF112233, 0) }.SelectMany(b => b).ToArray();
            // One icon entry of a 1x1 32-bit image, 48 bytes at offset 22, whose 40-byte header
            // has height 2 for colour plus mask, then one pixel and a zero mask row.
            File.WriteAllBytes(Tmp("edited.ico"), icon);
            File.Delete(Tmp("unsaved.bmp"));
            using (Form1 form = new Form1())
            using (Timer answer = new Timer { Interval = 100 })
            {
                form.Show();
                bool cancelled = false;
                // はい to the question, then the Save As dialog is closed without a name.
                answer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        if (f.GetType().Name == "DialogForm") { cancelled = true; f.Close(); return; }
                        // In a message box the Yes button is clicked, which answers the save
                        // question.
                        if (f.GetType().Name.Contains("MessageBox"))
                            foreach (Control c in f.Controls)
                                if (c is Button b && b.Text == "Yes") { b.PerformClick(); return; }
                    }
                };
                answer.Start();
                // A window whose file is gone, and one whose format is only read.
                foreach (string name in new[] { "unsaved.bmp", "edited.ico" })
                {
                    // Text holds the window's file path; the icon window gets the image libgdiplus
                    // read, and the other gets an image whose file was deleted above.
                    mdichild child = new mdichild { MdiParent = form, image = name.EndsWith("ico") ? new image_info(Tmp(name)) : Index256(), Text = Tmp(name) };
                    child.Show();
                    child.edit_change = 1;
                    cancelled = false;
                    child.Close();
                    // A cancelled Save As stops the close: the window is not disposed and is still
                    // marked edited.
                    Assert.True(cancelled, name);
                    Assert.False(child.IsDisposed);
                    Assert.Equal(1, child.edit_change);
                    // Cleared so the window closes without the question when the form is disposed.
                    child.edit_change = 0;
                }
                Assert.False(File.Exists(Tmp("unsaved.bmp")));
                Assert.Equal(icon, File.ReadAllBytes(Tmp("edited.ico")));
            }
        }

        [Fact]
        public void ReloadReadsTheFileAgainAndFailuresLeaveTheActiveWindowAsItWas()
        {
            string path = Tmp("reload.bmp"), shown = null;
            // Called only to write i8.bmp and i4.bmp into the temp folder.
            Index256();
            Index16();
            File.Copy(Tmp("i8.bmp"), path, true);
            File.WriteAllText(Tmp("text.bmp"), "not an image");
            using (Form1 form = new Form1())
            using (Timer answer = new Timer { Interval = 100 })
            {
                answer.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms)
                        if (f.GetType().Name.Contains("MessageBox")) { shown = f.Text; f.Close(); return; }
                };
                answer.Start();
                form.Show();
                // The cast to object makes the path array the one argument of image_files_open.
                Call(form, "image_files_open", (object)new[] { path });
                mdichild child = mdichild.lastActive;
                Assert.Equal((3, 2), (child.image.width, child.image.height));
                File.Copy(Tmp("i4.bmp"), path, true);
                // Reloading after the file was replaced gives the 4-bit 3x1 image in the same
                // window.
                Call(form, "toolStripMenuItem001_Click", null, EventArgs.Empty);
                Assert.Equal((IMGTYP.INDEX16, 3, 1), (child.image.image_type, child.image.width, child.image.height));
                // A file that is gone is not read again, and the window keeps its image.
                File.Delete(path);
                Call(form, "toolStripMenuItem001_Click", null, EventArgs.Empty);
                Assert.Equal(("ファイルの読み直し", 3), (shown, child.image.width));
                // A file that is not an image opens no window, and the open one stays active.
                Call(form, "image_files_open", (object)new[] { Tmp("text.bmp") });
                Assert.Equal("エラー", shown);
                Assert.Same(child, mdichild.lastActive);
            }
        }

        [Fact]
        public void CopyToClipboardOpensAsClipboardImage()
        {
            image_info ii = Index256();
            using (Form1 form = new Form1())
            {
                mdichild.lastActive = new mdichild { image = ii };
                // Copies the active image to the clipboard; lastActive is cleared before reading
                // it back.
                Call(form, "toolStripMenuItem102_Click", null, EventArgs.Empty);
                mdichild.lastActive = null;
                // A null path reads the clipboard, and the cast picks the string overload.
                image_info clip = new image_info((string)null);
                Assert.Equal((IMGFMT.CLIPBOARD, IMGTYP.ARGB), (clip.format, clip.image_type));
                Assert.Equal(Px(ii), Px(clip));
            }
        }
    }
}
