/*
 * Shows an AVI video in a tool window. A dropped file is opened through the Video for Windows
 * calls held in Module1, and each requested frame is decoded into 32-bit pixels, wrapped in an
 * image_info and painted into panel1. The stream handles, frame position, frame count and play
 * mode all live in Module1, so the methods here share that state rather than fields of the form.
 * Every button and the track bar passes an action code to VFWIN_SetFrame and then calls
 * VFWIN_Reflesh. A background worker's progress reports also trigger VFWIN_Reflesh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace colga
{
    public unsafe partial class aviwindow : Form
    {
        HDC__* hDC;
        HGLRC__* hRC;

        /// <summary>
        /// The most recently decoded frame. It is replaced by VFWIN_SetFrameCore and disposed by
        /// VFWIN_CloseAVIFile; null means no frame is loaded, which the save menu checks.
        /// </summary>
        public image_info image;

        public static aviwindow g_instance = null;
        static uint* bg_image_buf = null;
        /// <summary>
        /// Static, so one buffer is shared by every aviwindow. It is allocated only by the first
        /// constructor, at 4 bytes per pixel of the primary screen.
        /// </summary>
        static uint* primbuf = null;

        public uint transparent_tex;

        public static ImageList imageList_backGrpond = null;

        /// <summary>
        /// Path of the file last opened. The save dialog uses it for its starting name and folder,
        /// and the close menu sets it back to null.
        /// </summary>
        string avi_filename;

        private TrackBar trackBar1;
        private Panel panel2;
        private Button button5;
        private Button button4;
        private Button button3;
        private Button button2;
        private Button button1;
        private Label label1;
        private ToolTip toolTip1;
        private Label label2;
        private BackgroundWorker backgroundWorker1;
        private Button button6;
        private Button button7;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private SaveFileDialog saveFileDialog1;
        private OpenFileDialog openFileDialog1;
        private ToolStripMenuItem toolStripMenuItem2;
        private IContainer components;
        private Panel panel1;

        /// <summary>
        /// If any step throws, constructed stays false and the finally block disposes the form, so
        /// a half-built window does not remain alive.
        /// </summary>
        public aviwindow()
        {
            bool constructed = false;
            try
            {
                InitializeComponent();
                if (primbuf == null)
                {
                    Rectangle bounds = Screen.PrimaryScreen.Bounds;
                    aviwindow.primbuf = (uint*)Module1.malloc((uint)(bounds.Height * bounds.Width << 2));
                }
                this.hRC = null;
                // Resets the shared AVI handles before the background worker starts, so the worker
                // never sees handles left from an earlier window.
                this.VFWIN_Open();
                this.backgroundWorker1.RunWorkerAsync();
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    base.Dispose(true);
                }
            }
        }

        void VFWIN_Open()
        {
            Module1.AVIFileInit();
            Module1.avi_file = null;
            Module1.avi_stream = null;
            Module1.avi_getframe = null;
        }

        /// <summary>
        /// Runs from FormClosed and releases the file before AVIFileExit, pairing with the
        /// AVIFileInit in VFWIN_Open.
        /// </summary>
        void VFWIN_Close()
        {
            this.VFWIN_CloseAVIFile();
            Module1.AVIFileExit();
        }

        void VFWIN_Active()
        {
            mdichild.lastActive = null;
        }

        /// <summary>
        /// Releases the handles in reverse order of acquisition: the frame decoder, then the
        /// stream, then the file. Each handle is set to null after release, so calling this again,
        /// or with nothing open, does nothing.
        /// </summary>
        void VFWIN_CloseAVIFile()
        {
            if (Module1.avi_getframe != null)
            {
                Module1.AVIStreamGetFrameClose(Module1.avi_getframe);
                Module1.avi_getframe = null;
            }
            if (Module1.avi_stream != null)
            {
                Module1.AVIStreamRelease(Module1.avi_stream);
                Module1.avi_stream = null;
            }
            if (Module1.avi_file != null)
            {
                Module1.AVIFileRelease(Module1.avi_file);
                Module1.avi_file = null;
            }
            // avi_frame_header points into memory owned by the frame decoder, so it is cleared once that decoder
            // is closed.
            Module1.avi_frame_header = null;
            if (image != null)
            {
                ((IDisposable)image).Dispose();
            }
            image = null;
        }

        /// <summary>
        /// The track bar runs from 0 to frame count minus 1, one step per frame. Setting Value to 0
        /// raises ValueChanged when the old value differed, which loads frame 0.
        /// </summary>
        void VFWIN_Setup()
        {
            this.trackBar1.Maximum = Module1.avi_frame_count - 1;
            this.trackBar1.Value = 0;
        }

        /// <summary>
        /// Asks the decoder for the frame at Module1.avi_frame_pos and reads the packed header
        /// fields by byte offset. When a header fails the checks, or the allocation or fetch fails,
        /// a message naming the frame is shown and the previous image is kept.
        /// </summary>
        void VFWIN_SetFrameCore()
        {
            if (Module1.avi_getframe != null)
            {
                Module1.avi_frame_header = (tagBITMAPINFOHEADER*)Module1.AVIStreamGetFrame(Module1.avi_getframe, Module1.avi_frame_pos);
                if (Module1.avi_frame_header != null)
                {
                    byte* header = (byte*)Module1.avi_frame_header;
                    int headerSize = *(int*)header;
                    int width = *(int*)(header + 4);
                    int height = *(int*)(header + 8);
                    bool topDown = false;
                    // A positive height means rows are stored bottom-up; a negative height means
                    // top-down. int.MinValue is excluded because negating it overflows.
                    if (height < 0 && height != int.MinValue)
                    {
                        height = -height;
                        topDown = true;
                    }
                    ushort bitCount = *(ushort*)(header + 14);
                    int colorsUsed = *(int*)(header + 32);
                    bool knownBitCount = bitCount == 8 || bitCount == 16 || bitCount == 24 || bitCount == 32;
                    // Rejects header sizes outside 40 to 124 bytes and non-positive dimensions. It
                    // also rejects any frame whose 4-aligned width times height times 4 would
                    // exceed int.MaxValue, computed in long so the check itself cannot overflow.
                    // For the listed depths, palettes over 256 entries are rejected too.
                    if (headerSize < 40 || headerSize > 124 || width <= 0 || height <= 0
                        || ((long)width + 3) / 4 * 4 * height * 4 > int.MaxValue
                        || (knownBitCount && (colorsUsed < 0 || colorsUsed > 256)))
                    {
                        MessageBox.Show(string.Concat("error:\nフレーム", Module1.avi_frame_pos), "AVIStreamGetFrames", MessageBoxButtons.OK);
                        return;
                    }
                    byte* palette = header + headerSize;
                    byte* pixels = palette;
                    // Stride counts source samples per row, not bytes, so each row ends on a
                    // 4-byte boundary. At width 5 this gives 8 samples for 8-bit, 6 for 16-bit and
                    // 5 for 32-bit. For other depths, pixels stays at the palette start and every
                    // colour stays 0.
                    int alignedWidth = (width + 3) / 4 * 4;
                    int stride = alignedWidth;
                    if (knownBitCount)
                    {
                        if (bitCount == 16)
                        {
                            stride = (width + 1) / 2 * 2;
                        }
                        else if (bitCount == 32)
                        {
                            stride = width;
                        }
                        pixels = palette + colorsUsed * 4;
                    }
                    int* frame = (int*)Module1.malloc((uint)(height * width << 2));
                    if (frame == null)
                    {
                        MessageBox.Show(string.Concat("error:\nフレーム", Module1.avi_frame_pos), "AVIStreamGetFrames", MessageBoxButtons.OK);
                        return;
                    }
                    if (0 < height)
                    {
                        int srcRow = 0;
                        int topRow = 0;
                        int bottomRow = (height - 1) * width;
                        for (int row = height; row > 0; row--)
                        {
                            for (int col = 0; col < width; col++)
                            {
                                uint color = 0;
                                if (bitCount == 8)
                                {
                                    // Each byte indexes a 4-byte palette entry, and alpha is
                                    // forced to 0xFF.
                                    color = *(uint*)(palette + pixels[srcRow + col] * 4) | 0xFF000000u;
                                }
                                else if (bitCount == 16)
                                {
                                    uint value = *(ushort*)(pixels + (srcRow + col) * 2);
                                    // Moves each 5-bit field to the top of its byte and sets
                                    // alpha. For example, 0x7FFF becomes 0xFFF8F8F8.
                                    color = (((value & 0xFFFFFC00u | 0xFFFF8000u) << 3 | value & 0x3E0u) << 3 | value & 0x1Fu) << 3;
                                }
                                else if (bitCount == 24)
                                {
                                    // Here srcRow / stride recovers the row index, and the row
                                    // length in bytes is width * 3 rounded up to 4. At width 5
                                    // that is 16 bytes per row. The bytes are read as blue, green,
                                    // red.
                                    byte* pixel = pixels + srcRow / stride * ((width * 3 + 3) & ~3) + col * 3;
                                    color = ((pixel[2] | 0xFFFFFF00u) << 8 | pixel[1]) << 8 | pixel[0];
                                }
                                else if (bitCount == 32)
                                {
                                    byte* pixel = pixels + (srcRow + col) * 4;
                                    color = (((uint)pixel[3] << 8 | pixel[2]) << 8 | pixel[1]) << 8 | pixel[0];
                                }
                                // Bottom-up sources fill the destination from its last row upward,
                                // so the frame always ends up stored top row first.
                                if (topDown)
                                {
                                    frame[topRow + col] = (int)color;
                                }
                                else
                                {
                                    frame[bottomRow + col] = (int)color;
                                }
                            }
                            srcRow += stride;
                            topRow += width;
                            bottomRow -= width;
                        }
                    }
                    if (this.image != null)
                    {
                        ((IDisposable)this.image).Dispose();
                    }
                    this.image = new image_info(width, height, (uint*)frame);
                    // The temporary buffer is freed straight after the image_info is built from
                    // it.
                    Module1.free((void*)frame);
                }
                else
                {
                    MessageBox.Show(string.Concat("error:\nフレーム", Module1.avi_frame_pos), "AVIStreamGetFrames", MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// Callers treat bit 0 of the play mode as "playing".
        /// </summary>
        public int VFWIN_GetMode()
        {
            return Module1.avi_play_mode;
        }

        private void DisposeComponents()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

        /// <summary>
        /// All seven buttons share button1_MouseClick. The sizes and positions set here are later
        /// overridden by aviwindow_SizeChanged and panel2_Resize.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(aviwindow));
            this.panel1 = new Panel();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripMenuItem();
            this.trackBar1 = new TrackBar();
            this.panel2 = new Panel();
            this.button7 = new Button();
            this.button6 = new Button();
            this.label2 = new Label();
            this.label1 = new Label();
            this.button5 = new Button();
            this.button4 = new Button();
            this.button3 = new Button();
            this.button2 = new Button();
            this.button1 = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.backgroundWorker1 = new BackgroundWorker();
            this.saveFileDialog1 = new SaveFileDialog();
            this.openFileDialog1 = new OpenFileDialog();
            this.contextMenuStrip1.SuspendLayout();
            this.trackBar1.BeginInit();
            this.panel2.SuspendLayout();
            base.SuspendLayout();
            this.panel1.AllowDrop = true;
            this.panel1.BackColor = Color.LightGray;
            this.panel1.ContextMenuStrip = this.contextMenuStrip1;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(500, 197);
            this.panel1.TabIndex = 0;
            this.toolTip1.SetToolTip(this.panel1, "view panel");
            this.panel1.Paint += new PaintEventHandler(this.panel1_Paint);
            this.panel1.DragDrop += new DragEventHandler(this.panel1_DragDrop);
            this.panel1.Resize += new EventHandler(this.panel1_Resize);
            this.panel1.DragEnter += new DragEventHandler(this.panel1_DragEnter);
            ToolStripItem[] toolStripMenuItem1 = new ToolStripItem[] { this.toolStripMenuItem1, this.toolStripMenuItem2 };
            this.contextMenuStrip1.Items.AddRange(toolStripMenuItem1);
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(134, 48);
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(133, 22);
            this.toolStripMenuItem1.Text = "AVIを保存";
            this.toolStripMenuItem1.Click += new EventHandler(this.toolStripMenuItem1_Click);
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new Size(133, 22);
            this.toolStripMenuItem2.Text = "閉じる";
            this.toolStripMenuItem2.Click += new EventHandler(this.toolStripMenuItem2_Click);
            this.trackBar1.AutoSize = false;
            this.trackBar1.LargeChange = 10;
            this.trackBar1.Location = new System.Drawing.Point(155, 2);
            this.trackBar1.Maximum = 100;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new Size(302, 42);
            this.trackBar1.TabIndex = 1;
            this.toolTip1.SetToolTip(this.trackBar1, "表示フレーム");
            this.trackBar1.MouseCaptureChanged += new EventHandler(this.trackBar1_MouseCaptureChanged);
            this.trackBar1.ValueChanged += new EventHandler(this.trackBar1_ValueChanged);
            this.panel2.Controls.Add(this.button7);
            this.panel2.Controls.Add(this.button6);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.button5);
            this.panel2.Controls.Add(this.button4);
            this.panel2.Controls.Add(this.button3);
            this.panel2.Controls.Add(this.button2);
            this.panel2.Controls.Add(this.button1);
            this.panel2.Controls.Add(this.trackBar1);
            this.panel2.Dock = DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 215);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(515, 42);
            this.panel2.TabIndex = 2;
            this.panel2.Resize += new EventHandler(this.panel2_Resize);
            this.button7.BackColor = SystemColors.ButtonFace;
            this.button7.FlatAppearance.BorderColor = Color.DodgerBlue;
            this.button7.FlatAppearance.CheckedBackColor = Color.Navy;
            this.button7.FlatStyle = FlatStyle.Flat;
            this.button7.Font = new System.Drawing.Font("MS UI Gothic", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 128);
            this.button7.ForeColor = Color.Black;
            this.button7.Image = (Image)componentResourceManager.GetObject("button7.Image");
            this.button7.Location = new System.Drawing.Point(132, 4);
            this.button7.Name = "button7";
            this.button7.Size = new Size(30, 30);
            this.button7.TabIndex = 10;
            this.toolTip1.SetToolTip(this.button7, "Pause");
            this.button7.UseVisualStyleBackColor = false;
            this.button7.MouseClick += new MouseEventHandler(this.button1_MouseClick);
            this.button6.BackColor = SystemColors.ButtonFace;
            this.button6.FlatAppearance.BorderColor = Color.DodgerBlue;
            this.button6.FlatAppearance.CheckedBackColor = Color.Navy;
            this.button6.FlatStyle = FlatStyle.Flat;
            this.button6.Font = new System.Drawing.Font("MS UI Gothic", 20f, FontStyle.Bold, GraphicsUnit.Point, 128);
            this.button6.ForeColor = Color.Black;
            this.button6.Image = (Image)componentResourceManager.GetObject("button6.Image");
            this.button6.Location = new System.Drawing.Point(100, 4);
            this.button6.Name = "button6";
            this.button6.Size = new Size(30, 30);
            this.button6.TabIndex = 9;
            this.toolTip1.SetToolTip(this.button6, "Stop");
            this.button6.UseVisualStyleBackColor = false;
            this.button6.MouseClick += new MouseEventHandler(this.button1_MouseClick);
            this.label2.AutoSize = true;
            this.label2.ForeColor = Color.DodgerBlue;
            this.label2.Location = new System.Drawing.Point(168, 28);
            this.label2.Name = "label2";
            this.label2.Size = new Size(162, 12);
            this.label2.TabIndex = 8;
            this.label2.Text = "width:      height:        bit  fps:";
            this.label1.AutoSize = true;
            this.label1.ForeColor = Color.DodgerBlue;
            this.label1.Location = new System.Drawing.Point(377, 28);
            this.label1.Name = "label1";
            this.label1.Size = new Size(67, 12);
            this.label1.TabIndex = 7;
            this.label1.Text = "0000 / 0000";
            this.toolTip1.SetToolTip(this.label1, "now / length");
            this.button5.BackColor = SystemColors.ButtonFace;
            this.button5.FlatAppearance.BorderColor = Color.DodgerBlue;
            this.button5.FlatAppearance.CheckedBackColor = Color.Navy;
            this.button5.FlatStyle = FlatStyle.Flat;
            this.button5.Font = new System.Drawing.Font("MS UI Gothic", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 128);
            this.button5.ForeColor = Color.Black;
            this.button5.Image = (Image)componentResourceManager.GetObject("button5.Image");
            this.button5.Location = new System.Drawing.Point(482, 4);
            this.button5.Name = "button5";
            this.button5.Size = new Size(30, 30);
            this.button5.TabIndex = 6;
            this.toolTip1.SetToolTip(this.button5, "move end frame");
            this.button5.UseVisualStyleBackColor = false;
            this.button5.MouseClick += new MouseEventHandler(this.button1_MouseClick);
            this.button4.BackColor = SystemColors.ButtonFace;
            this.button4.FlatAppearance.BorderColor = Color.DodgerBlue;
            this.button4.FlatAppearance.CheckedBackColor = Color.Navy;
            this.button4.FlatStyle = FlatStyle.Flat;
            this.button4.Font = new System.Drawing.Font("MS UI Gothic", 20.25f, FontStyle.Regular, GraphicsUnit.Point, 128);
            this.button4.ForeColor = Color.Black;
            this.button4.Image = (Image)componentResourceManager.GetObject("button4.Image");
            this.button4.Location = new System.Drawing.Point(450, 4);
            this.button4.Name = "button4";
            this.button4.Size = new Size(30, 30);
            this.button4.TabIndex = 5;
            this.toolTip1.SetToolTip(this.button4, "forward 1 frame");
            this.button4.UseVisualStyleBackColor = false;
            this.button4.MouseClick += new MouseEventHandler(this.button1_MouseClick);
            this.button3.BackColor = SystemColors.ButtonFace;
            this.button3.FlatAppearance.BorderColor = Color.DodgerBlue;
            this.button3.FlatAppearance.CheckedBackColor = Color.Navy;
            this.button3.FlatStyle = FlatStyle.Flat;
            this.button3.Font = new System.Drawing.Font("MS UI Gothic", 20f, FontStyle.Bold, GraphicsUnit.Point, 128);
            this.button3.ForeColor = Color.Black;
            this.button3.Image = (Image)componentResourceManager.GetObject("button3.Image");
            this.button3.Location = new System.Drawing.Point(68, 4);
            this.button3.Name = "button3";
            this.button3.Size = new Size(30, 30);
            this.button3.TabIndex = 4;
            this.toolTip1.SetToolTip(this.button3, "Play");
            this.button3.UseVisualStyleBackColor = false;
            this.button3.MouseClick += new MouseEventHandler(this.button1_MouseClick);
            this.button2.BackColor = SystemColors.ButtonFace;
            this.button2.FlatAppearance.BorderColor = Color.DodgerBlue;
            this.button2.FlatAppearance.CheckedBackColor = Color.Navy;
            this.button2.FlatStyle = FlatStyle.Flat;
            this.button2.Font = new System.Drawing.Font("MS UI Gothic", 20.25f, FontStyle.Regular, GraphicsUnit.Point, 128);
            this.button2.ForeColor = Color.Black;
            this.button2.Image = (Image)componentResourceManager.GetObject("button2.Image");
            this.button2.Location = new System.Drawing.Point(36, 4);
            this.button2.Name = "button2";
            this.button2.Size = new Size(30, 30);
            this.button2.TabIndex = 3;
            this.toolTip1.SetToolTip(this.button2, "back 1 frame");
            this.button2.UseVisualStyleBackColor = false;
            this.button2.MouseClick += new MouseEventHandler(this.button1_MouseClick);
            this.button1.BackColor = SystemColors.ButtonFace;
            this.button1.FlatAppearance.BorderColor = Color.DodgerBlue;
            this.button1.FlatAppearance.CheckedBackColor = Color.Navy;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new System.Drawing.Font("MS UI Gothic", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 128);
            this.button1.ForeColor = Color.Black;
            this.button1.Image = (Image)componentResourceManager.GetObject("button1.Image");
            this.button1.Location = new System.Drawing.Point(4, 4);
            this.button1.Name = "button1";
            this.button1.Size = new Size(30, 30);
            this.button1.TabIndex = 2;
            this.toolTip1.SetToolTip(this.button1, "move first frame");
            this.button1.UseVisualStyleBackColor = false;
            this.button1.MouseClick += new MouseEventHandler(this.button1_MouseClick);
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.saveFileDialog1.DefaultExt = "avi";
            this.saveFileDialog1.Filter = "AVIファイル(avi)|*.avi";
            this.saveFileDialog1.Title = "保存 save";
            this.openFileDialog1.FileName = "openFileDialog1";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.AutoValidate = AutoValidate.EnablePreventFocusChange;
            this.BackColor = Color.FromArgb(68, 68, 68);
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new Size(515, 257);
            base.ControlBox = false;
            base.Controls.Add(this.panel2);
            base.Controls.Add(this.panel1);
            this.ForeColor = Color.DarkBlue;
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            base.MinimumSize = new Size(320, 240);
            base.Name = "aviwindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "avi player";
            base.SizeChanged += new EventHandler(this.aviwindow_SizeChanged);
            base.Activated += new EventHandler(this.aviwindow_Activated);
            base.VisibleChanged += new EventHandler(this.aviwindow_VisibleChanged);
            base.FormClosed += new FormClosedEventHandler(this.aviwindow_FormClosed);
            this.contextMenuStrip1.ResumeLayout(false);
            this.trackBar1.EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            base.ResumeLayout(false);
        }

        private void aviwindow_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the 3-pixel margin at panel1's location and leaves 42 pixels for panel2. A 515
            // by 257 client area gives a 509 by 215 panel.
            this.panel1.Width = base.ClientSize.Width - 6;
            this.panel1.Height = base.ClientSize.Height - 42;
        }

        private void panel1_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void panel1_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files.Length > 0)
                {
                    string fileName = files[0];
                    // Action 6 is the Stop button's code, so playback stops before the new file is
                    // opened.
                    this.VFWIN_SetFrame(6);
                    this.trackBar1.Value = 0;
                    // A return of 0 counts as success. Only then are the track bar range and the
                    // view updated. Only the first dropped file is used.
                    if (this.VFWIN_OpenAVIFile(fileName) == 0)
                    {
                        this.VFWIN_Setup();
                        this.VFWIN_Reflesh();
                    }
                }
            }
        }

        private void trackBar1_MouseCaptureChanged(object sender, EventArgs e)
        {
            this.VFWIN_SetFrame(0);
            this.VFWIN_Reflesh();
        }

        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            this.VFWIN_SetFrame(0);
            this.VFWIN_Reflesh();
        }

        /// <summary>
        /// Maps each button to action codes 1 to 7, in the order first frame, back one, play,
        /// forward one, end, stop and pause. It then moves the track bar to the frame returned.
        /// That assignment raises ValueChanged when the value differs, which reloads through
        /// VFWIN_SetFrame(0) before the final refresh.
        /// </summary>
        private void button1_MouseClick(object sender, MouseEventArgs e)
        {
            int frame = 0;
            if (sender == this.button1)
            {
                frame = this.VFWIN_SetFrame(1);
            }
            else if (sender == this.button2)
            {
                frame = this.VFWIN_SetFrame(2);
            }
            else if (sender == this.button3)
            {
                frame = this.VFWIN_SetFrame(3);
            }
            else if (sender == this.button4)
            {
                frame = this.VFWIN_SetFrame(4);
            }
            else if (sender == this.button5)
            {
                frame = this.VFWIN_SetFrame(5);
            }
            else if (sender == this.button6)
            {
                frame = this.VFWIN_SetFrame(6);
            }
            else if (sender == this.button7)
            {
                frame = this.VFWIN_SetFrame(7);
            }
            this.trackBar1.Value = frame;
            this.VFWIN_Reflesh();
        }

        private void panel2_Resize(object sender, EventArgs e)
        {
            // Pins button5, button4 and label1 at fixed distances from the right edge, and lets
            // the track bar take the rest. At width 515 the track bar is 303 wide and button5 sits
            // at 483.
            this.button4.Left = this.panel2.Width - 64;
            this.button5.Left = this.panel2.Width - 32;
            this.label1.Left = this.panel2.Width - 132;
            this.trackBar1.Width = this.panel2.Width - 212;
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {
            // While playing, painting is skipped, so normal paint events do not redraw over frames
            // shown during playback.
            if ((this.VFWIN_GetMode() & 1) == 0)
            {
                this.imageRePaint();
            }
        }

        private void aviwindow_Activated(object sender, EventArgs e)
        {
            this.VFWIN_Active();
        }

        private void aviwindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.VFWIN_Close();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            this.backGroundWork();
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.VFWIN_Reflesh();
        }

        private void panel1_Resize(object sender, EventArgs e)
        {
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Saving is refused while bit 0 of the play mode is set, and also when no frame is
            // loaded.
            if ((this.VFWIN_GetMode() & 1) != 0)
            {
                MessageBox.Show("再生中は閉じることが出来ません", "閉じる", MessageBoxButtons.OK);
            }
            else if (this.image == null)
            {
                MessageBox.Show("保存するAVIが読み込まれていません", "AVI保存", MessageBoxButtons.OK);
            }
            else
            {
                this.saveFileDialog1.FileName = Path.GetFileNameWithoutExtension(this.avi_filename);
                this.saveFileDialog1.InitialDirectory = Path.GetDirectoryName(this.avi_filename);
                if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    this.VFWIN_SaveAVI();
                }
            }
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            // Closing is refused during playback. Otherwise the path is cleared, the handles are
            // released and the view is repainted empty.
            if ((this.VFWIN_GetMode() & 1) != 0)
            {
                MessageBox.Show("再生中は閉じることが出来ません", "閉じる", MessageBoxButtons.OK);
                return;
            }
            this.avi_filename = null;
            this.VFWIN_CloseAVIFile();
            this.VFWIN_Reflesh();
        }

        /// <summary>
        /// The attribute lets the catch block also see corrupted-state exceptions, so base.Dispose
        /// still runs before the exception is rethrown.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeComponents();
                }
                catch
                {
                    base.Dispose(true);
                    throw;
                }
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
