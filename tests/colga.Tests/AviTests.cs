/*
 * xUnit tests that drive an aviwindow through reflection. They open synthetic AVI files by
 * invoking its drop handler, press its buttons through button1_MouseClick, and read back its
 * labels, its current image and the static avi_frame_pos counter. WriteAvi gives every frame a
 * distinct byte value, so the first pixel shows which frame is on view. WithWindow hosts each
 * scenario on a new Form1, closes the video afterwards and returns the caption of any message box
 * it caught, so a null result means no box appeared.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using colga;
using Xunit;

namespace colga.Tests
{
    public unsafe class AviTests
    {
        /// <summary>
        /// Private members are included because every handler and field below is reached by name.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        static object Get(object o, string name) => o.GetType().GetField(name, Any).GetValue(o);
        /// <summary>
        /// Invoke wraps any exception thrown by the handler in a TargetInvocationException.
        /// </summary>
        static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Any).Invoke(o, args);
        static string Text(aviwindow w, string label) => ((Label)Get(w, label)).Text;
        /// <summary>
        /// Every byte of frame k is k * 16 + 1, so 0xFF212121 means frame 2.
        /// </summary>
        static uint Pixel(aviwindow w) => ((image_info)Get(w, "image")).argb_buff[0];
        /// <summary>
        /// Reads the static avi_frame_pos field of the Module1 type in the window's assembly, the
        /// counter that play moves on.
        /// </summary>
        static int Frame => (int)typeof(aviwindow).Assembly.GetType("Module1").GetField("avi_frame_pos", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        // An uncompressed AVI, width x 2 pixels, 'bits' per pixel (8 with a grey palette, or 24),
        // whose frame k has every pixel byte k * 16 + 1 and every row padding byte 0xFF;
        // 'compression' goes into biCompression.
        static string WriteAvi(int frames, int bits, int fps, uint compression = 0, int width = 4)
        {
            // The name depends only on frames, bits and width, so calls that agree on these share
            // one path.
            string path = Path.Combine(Path.GetTempPath(), "colga_avi_" + frames + "_" + bits + "_" + width + ".avi");
            // pal is 256 four-byte grey entries when bits is 8. row rounds the bytes per row up to
            // a multiple of 4, so 5 pixels at 24 bits are 15 bytes padded to 16, and size covers
            // both rows.
            int pal = bits == 8 ? 256 * 4 : 0, row = (width * bits / 8 + 3) & ~3, size = row * 2;
            var w = new BinaryWriter(File.Create(path));
            // Writes the id and a zero size, runs body, then seeks back to fill in the real size
            // and returns to the end, so chunks can nest.
            void Chunk(string id, Action body)
            {
                w.Write(id.ToCharArray());
                long at = w.BaseStream.Position;
                w.Write(0);
                body();
                long end = w.BaseStream.Position;
                w.Seek((int)at, SeekOrigin.Begin);
                // The size counts only the body: end - at minus the 4 bytes of the size field
                // itself.
                w.Write((int)(end - at - 4));
                w.Seek((int)end, SeekOrigin.Begin);
            }
            Chunk("RIFF", () => { w.Write("AVI ".ToCharArray());
                Chunk("LIST", () => { w.Write("hdrl".ToCharArray());
                    // These are the microseconds per frame from fps, the total frames, one stream,
                    // the buffer size, the width and a height of 2.
                    Chunk("avih", () => { w.Write(1000000 / fps); w.Write(new byte[12]); w.Write(frames); w.Write(0); w.Write(1); w.Write(size); w.Write(width); w.Write(2); w.Write(new byte[16]); });
                    Chunk("LIST", () => { w.Write("strl".ToCharArray());
                        // Scale 1 and rate fps give fps frames per second, starting at 0 and
                        // lasting frames frames.
                        Chunk("strh", () => { w.Write("vids".ToCharArray()); w.Write(new byte[16]); w.Write(1); w.Write(fps); w.Write(0); w.Write(frames); w.Write(new byte[20]); });
                        // A 40-byte bitmap header: width, a positive height of 2, one plane, bits,
                        // the given compression and the image size, then the palette for 8 bits.
                        Chunk("strf", () => { w.Write(40); w.Write(width); w.Write(2); w.Write((short)1); w.Write((short)bits); w.Write(compression); w.Write(size); w.Write(new byte[16]);
                            // Entry i is a grey whose three colour bytes all equal i, so the pixel
                            // byte 0x31 decodes to 0xFF313131.
                            for (int i = 0; i < pal; i += 4) w.Write(i / 4 * 0x010101); });
                    });
                });
                Chunk("LIST", () => { w.Write("movi".ToCharArray());
                    // A byte is pixel data while its offset within the row is below the row's data
                    // length, and padding after that; width 5 at 24 bits gives 15 data bytes and
                    // one 0xFF.
                    for (int k = 0; k < frames; k++) Chunk("00db", () => { for (int i = 0; i < size; i++) w.Write((byte)(i % row < width * bits / 8 ? k * 16 + 1 : 0xFF)); });
                });
            });
            w.Close();
            return path;
        }

        // Opens the file the way a drop on the view panel does.
        static void Drop(aviwindow w, string path) =>
            Call(w, "panel1_DragDrop", null, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));

        /// <summary>
        /// Each button is clicked through button1_MouseClick, with that button passed as the
        /// sender.
        /// </summary>
        static void Click(aviwindow w, string button) => Call(w, "button1_MouseClick", Get(w, button), new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));

        // Runs body on a fresh Form1's window, then 閉じる; returns the caption of the last message
        // box, which a timer on this thread closes.
        static string WithWindow(Action<aviwindow> body)
        {
            string shown = null;
            // A WinForms timer ticks on this thread's message loop, which keeps running under a
            // modal message box, so the timer can close the box.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            using (Form1 f = new Form1())
            {
                // Keeps the caption of the first form whose type name contains MessageBox and
                // closes it, one form per tick.
                timer.Tick += (s, e) => { foreach (Form m in Application.OpenForms) if (m.GetType().Name.Contains("MessageBox")) { shown = m.Text; m.Close(); break; } };
                timer.Start();
                aviwindow w = (aviwindow)Get(f, "faviwindow");
                body(w);
                Call(w, "toolStripMenuItem2_Click", null, EventArgs.Empty);
                Assert.Null(Get(w, "image"));
                w.Dispose();
            }
            return shown;
        }

        [Fact]
        public void DroppedAviOpensAndTheButtonsStepThroughItsFrames()
        {
            string path = WriteAvi(3, 24, 5);
            Assert.Null(WithWindow(w =>
            {
                Drop(w, path);
                // label1 shows the position and the count as four-digit numbers, and a new file
                // opens at 0.
                Assert.Equal("0000 / 0003", Text(w, "label1"));
                Assert.Equal("width:   4  height:   2  24bit  fps:5", Text(w, "label2"));
                Assert.Equal(0xFF010101u, Pixel(w));
                Click(w, "button4");
                Assert.Equal("0001 / 0003", Text(w, "label1"));
                Assert.Equal(0xFF111111u, Pixel(w));
                // button5 goes to the last frame, as in the saved-file test, and button4 leaves
                // the frame at 2 from there.
                Click(w, "button5");
                Click(w, "button4");
                Assert.Equal("0002 / 0003", Text(w, "label1"));
                Assert.Equal(0xFF212121u, Pixel(w));
                Click(w, "button2");
                Assert.Equal(0xFF111111u, Pixel(w));
                // Starting from frame 1, button1 followed by button2 must end on frame 0.
                Click(w, "button1");
                Click(w, "button2");
                Assert.Equal(0xFF010101u, Pixel(w));
                ((TrackBar)Get(w, "trackBar1")).Value = 2;
                Assert.Equal(0xFF212121u, Pixel(w));
                // 24-bit rows 5 pixels wide are 15 bytes padded to 16.
                Drop(w, WriteAvi(1, 24, 5, 0, 5));
                image_info frame = (image_info)Get(w, "image");
                // All 10 pixels read 0x01 bytes, so the 0xFF padding at the end of each row was
                // not taken as pixel data.
                for (int i = 0; i < 10; i++)
                {
                    Assert.Equal(0xFF010101u, frame.argb_buff[i]);
                }
            }));
        }

        [Fact]
        public void ShownWindowKeepsItsBarInsideAndRepaintsTheViewWhenShownAgain()
        {
            using (Form1 f = new Form1())
            {
                // The form and the window are shown so that layout and painting actually run.
                f.Show();
                aviwindow w = (aviwindow)Get(f, "faviwindow");
                w.Visible = true;
                Application.DoEvents();
                Panel bar = (Panel)Get(w, "panel2"), view = (Panel)Get(w, "panel1");
                foreach (Control c in bar.Controls)
                {
                    Assert.True(c.Left < bar.Width, c.Name);
                }
                Assert.True(((Control)Get(w, "label1")).Right <= bar.Width);
                Assert.True(view.Right <= w.ClientSize.Width);
                int paints = 0;
                // Paints are counted only after the layout checks; hiding and then showing the
                // window must repaint the view.
                view.Paint += (s, e) => paints++;
                w.Visible = false;
                w.Visible = true;
                Application.DoEvents();
                Assert.True(paints > 0);
            }
        }

        [Fact]
        public void SavedAviReopensWithTheSameFrames()
        {
            string path = WriteAvi(4, 8, 10), copy = Path.Combine(Path.GetTempPath(), "colga_avi_saved.avi");
            // Deletes any leftover copy so that only this save can make the reopen pass.
            File.Delete(copy);
            Assert.Null(WithWindow(w =>
            {
                Drop(w, path);
                ((SaveFileDialog)Get(w, "saveFileDialog1")).FileName = copy;
                // VFWIN_SaveAVI writes to the FileName set on the dialog above.
                Call(w, "VFWIN_SaveAVI");
                Drop(w, copy);
                Assert.Equal("0000 / 0004", Text(w, "label1"));
                Assert.Equal("width:   4  height:   2   8bit  fps:10", Text(w, "label2"));
                Click(w, "button5");
                // The last of four frames is 3 * 16 + 1 = 0x31, read through the grey palette.
                Assert.Equal(0xFF313131u, Pixel(w));
            }));
            byte[] saved = File.ReadAllBytes(copy);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(saved, 0, 4));
            // The RIFF size equals the file length minus the 8 bytes of the id and the size field.
            Assert.Equal(saved.Length - 8, BitConverter.ToInt32(saved, 4));
        }

        [Fact]
        public void PlayAdvancesAtTheRateAndPauseAndStopHalt()
        {
            string path = WriteAvi(6, 24, 20);
            Assert.Null(WithWindow(w =>
            {
                Drop(w, path);
                // At 20 fps a frame lasts 50 ms, so 120 ms of play reaches frame 1 to 4, and the
                // next 20 ms let the pause take hold.
                Click(w, "button3");
                Thread.Sleep(120);
                Click(w, "button7");
                Thread.Sleep(20);
                int paused = Frame;
                Assert.InRange(paused, 1, 4);
                Thread.Sleep(150);
                Assert.Equal(paused, Frame);
                Click(w, "button3");
                // At most five frames of 50 ms remain, so 400 ms is enough for play to reach the
                // end.
                Thread.Sleep(400);
                // The worker's progress reports redraw on this thread.
                Application.DoEvents();
                // Bit 0 of VFWIN_GetMode must be clear once play has run to the end.
                Assert.Equal(0, w.VFWIN_GetMode() & 1);
                Assert.Equal("0005 / 0006", Text(w, "label1"));
                // Frame 5 is 5 * 16 + 1 = 0x51.
                Assert.Equal(0xFF515151u, Pixel(w));
                Click(w, "button6");
                Assert.Equal("0000 / 0006", Text(w, "label1"));
            }));
        }

        [Fact]
        public void CompressedAviIsRefusedWithAMessageAndTheOpenOneStays()
        {
            // The refused file differs from the others only by a nonzero biCompression.
            string path = WriteAvi(2, 24, 5, 0x47504A4D), good = WriteAvi(3, 24, 5);
            // The refused file must raise a box with this caption, and the good file must stay
            // open at frame 0.
            Assert.Equal("AVIStreamGetFrameOpen", WithWindow(w =>
            {
                Drop(w, good);
                Drop(w, path);
                Assert.Equal("0000 / 0003", Text(w, "label1"));
                Assert.Equal(0xFF010101u, Pixel(w));
            }));
        }
    }
}
