using System;
using System.Windows.Forms;

namespace colga
{
    public unsafe partial class aviwindow
    {
        // Frames per second of the open stream (dwRate / dwScale).
        double avi_fps;

        /// <summary>
        /// Opens the file's first video stream and its frame decoder, then replaces the open file
        /// with it and loads frame 0. Returns 0 on success; on failure a message is shown, -1 is
        /// returned and the open file stays.
        /// </summary>
        int VFWIN_OpenAVIFile(string filename)
        {
            IAVIFile* file;
            IAVIStream* stream = null;
            IGetFrame* frames = null;
            string caption = null;
            string text = null;
            fixed (char* name = filename)
            {
                // 0 is OF_READ.
                if (Module1.AVIFileOpenW(&file, name, 0, null) != 0)
                {
                    MessageBox.Show("error:\nファイルを開けません\n" + filename, "AVIFileOpen", MessageBoxButtons.OK);
                    return -1;
                }
            }
            // 0x73646976 is streamtypeVIDEO ('vids').
            if (Module1.AVIFileGetStream(file, &stream, 0x73646976, 0) != 0)
            {
                caption = "AVIFileGetStream";
                text = "error:\nビデオストリームがありません";
            }
            else if (Module1.AVIStreamLength(stream) <= 0)
            {
                caption = "AVIStreamLength";
                text = "error:\nフレームがありません";
            }
            else
            {
                // A null format asks for the stream's own DIB format; compressed video has none.
                frames = Module1.AVIStreamGetFrameOpen(stream, null);
                if (frames == null)
                {
                    caption = "AVIStreamGetFrameOpen";
                    text = "error:\nこの形式は展開できません";
                }
            }
            if (caption != null)
            {
                if (stream != null)
                {
                    Module1.AVIStreamRelease(stream);
                }
                Module1.AVIFileRelease(file);
                MessageBox.Show(text, caption, MessageBoxButtons.OK);
                return -1;
            }
            this.VFWIN_CloseAVIFile();
            Module1.avi_file = file;
            Module1.avi_stream = stream;
            Module1.avi_getframe = frames;
            _AVISTREAMINFOW info;
            Module1.AVIStreamInfoW(stream, &info, sizeof(_AVISTREAMINFOW));
            Module1.avi_frame_count = Module1.AVIStreamLength(stream);
            Module1.avi_frame_pos = 0;
            this.avi_fps = info.dwScale != 0 ? (double)info.dwRate / info.dwScale : 0.0;
            this.avi_filename = filename;
            this.VFWIN_SetFrameCore();
            return 0;
        }

        /// <summary>
        /// Mode 0 takes the slider's frame, 1 the first, 2 back one, 3 plays, 4 forward one,
        /// 5 the last, 6 stops (back to frame 0), 7 pauses. Loads the frame and returns it.
        /// </summary>
        int VFWIN_SetFrame(int mode)
        {
            switch (mode)
            {
                case 0:
                    Module1.avi_frame_pos = this.trackBar1.Value;
                    break;
                case 1:
                    Module1.avi_frame_pos = 0;
                    break;
                case 2:
                    if (Module1.avi_frame_pos > 0)
                    {
                        Module1.avi_frame_pos--;
                    }
                    break;
                case 3:
                    // backGroundWork advances the frames while bit 1 is set.
                    if (Module1.avi_getframe != null)
                    {
                        Module1.avi_play_mode |= 1;
                    }
                    break;
                case 4:
                    if (Module1.avi_frame_pos < Module1.avi_frame_count - 1)
                    {
                        Module1.avi_frame_pos++;
                    }
                    break;
                case 5:
                    Module1.avi_frame_pos = Module1.avi_frame_count > 0 ? Module1.avi_frame_count - 1 : 0;
                    break;
                case 6:
                    Module1.avi_play_mode &= -2;
                    Module1.avi_frame_pos = 0;
                    break;
                case 7:
                    Module1.avi_play_mode &= -2;
                    break;
            }
            this.VFWIN_SetFrameCore();
            return Module1.avi_frame_pos;
        }

        void VFWIN_Reflesh()
        {
            int frame = Module1.avi_frame_pos;
            tagBITMAPINFOHEADER* header = Module1.avi_frame_header;
            // With no frame loaded (no file open) the labels go back to their empty texts.
            if (header != null)
            {
                this.label1.Text = string.Format("{0:D4} / {1:D4}", frame, Module1.avi_frame_count);
                this.label2.Text = string.Format("width:{0,4}  height:{1,4}  {2,2}bit  fps:{3:0.##}", header->biWidth, Math.Abs(header->biHeight), header->biBitCount, this.avi_fps);
            }
            else
            {
                this.label1.Text = "0000 / 0000";
                this.label2.Text = "width:      height:        bit  fps:";
            }
            // During playback the slider follows the worker's frame; its ValueChanged loads it.
            if (frame <= this.trackBar1.Maximum && this.trackBar1.Value != frame)
            {
                this.trackBar1.Value = frame;
            }
            this.imageRePaint();
        }

        /// <summary>
        /// Writes every frame of the open stream, as stored, to saveFileDialog1.FileName through a
        /// stream made with the options AVISaveOptions returns.
        /// </summary>
        void VFWIN_SaveAVI()
        {
            IAVIFile* file;
            IAVIStream* stream = null;
            IAVIStream* compressed = null;
            AVICOMPRESSOPTIONS options = default(AVICOMPRESSOPTIONS);
            AVICOMPRESSOPTIONS* optionList = &options;
            _AVISTREAMINFOW info;
            IAVIStream* source = Module1.avi_stream;
            Module1.AVIStreamInfoW(source, &info, sizeof(_AVISTREAMINFOW));
            fixed (char* name = this.saveFileDialog1.FileName)
            {
                // 0x1001 is OF_CREATE | OF_WRITE.
                if (Module1.AVIFileOpenW(&file, name, 0x1001, null) != 0)
                {
                    MessageBox.Show("error:\nファイルを作成できません\n" + this.saveFileDialog1.FileName, "AVIFileOpen", MessageBoxButtons.OK);
                    return;
                }
            }
            // On failure, caption names the call that failed.
            string caption = null;
            string text = "error:\n書き込みに失敗しました";
            if (Module1.AVISaveOptions((HWND__*)base.Handle.ToPointer(), 0, 1, &source, &optionList) != 1)
            {
                Module1.AVIFileRelease(file);
                return;
            }
            info.fccHandler = options.fccHandler;
            int start = Module1.AVIStreamStart(source);
            int formatSize = 0;
            Module1.AVIStreamReadFormat(source, start, null, &formatSize);
            byte* format = (byte*)Module1.malloc((uint)formatSize);
            Module1.AVIStreamReadFormat(source, start, format, &formatSize);
            if (Module1.AVIFileCreateStreamW(file, &stream, &info) != 0)
            {
                caption = "AVIFileCreateStream";
            }
            else if (Module1.AVIMakeCompressedStream(&compressed, stream, &options, null) != 0)
            {
                caption = "AVIMakeCompressedStream";
            }
            else if (Module1.AVIStreamSetFormat(compressed, 0, format, formatSize) != 0)
            {
                caption = "AVIStreamSetFormat";
            }
            else
            {
                for (int i = 0; i < Module1.avi_frame_count; i++)
                {
                    int size = 0;
                    Module1.AVIStreamRead(source, start + i, 1, null, 0, &size, null);
                    void* data = Module1.malloc((uint)Math.Max(size, 1));
                    // 0x10 is AVIIF_KEYFRAME: uncompressed frames stand alone.
                    int result = Module1.AVIStreamRead(source, start + i, 1, data, size, &size, null);
                    if (result == 0)
                    {
                        result = Module1.AVIStreamWrite(compressed, i, 1, data, size, 0x10, null, null);
                    }
                    Module1.free(data);
                    if (result != 0)
                    {
                        caption = "AVIStreamWrite";
                        text = string.Concat("error:\nフレーム", i);
                        break;
                    }
                }
            }
            Module1.free(format);
            Module1.AVISaveOptionsFree(1, &optionList);
            if (compressed != null)
            {
                Module1.AVIStreamRelease(compressed);
            }
            if (stream != null)
            {
                Module1.AVIStreamRelease(stream);
            }
            Module1.AVIFileRelease(file);
            if (caption != null)
            {
                MessageBox.Show(text, caption, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// The worker's loop: while the play bit is on, the frame due at the file's rate since
        /// playback (re)started is made current and a redraw is requested; at the last frame the
        /// play bit is cleared. A frame changed from the UI restarts the timing from it.
        /// </summary>
        void backGroundWork()
        {
            int shown = -1;
            int first = 0;
            uint start = 0;
            while (!base.IsDisposed)
            {
                if ((Module1.avi_play_mode & 1) == 0 || this.avi_fps <= 0.0)
                {
                    shown = -1;
                    Module1.Sleep(10);
                    continue;
                }
                uint now = Module1.timeGetTime();
                if (Module1.avi_frame_pos != shown)
                {
                    first = shown = Module1.avi_frame_pos;
                    start = now;
                }
                int frame = first + (int)((now - start) * this.avi_fps / 1000.0);
                if (frame > shown)
                {
                    if (frame >= Module1.avi_frame_count - 1)
                    {
                        frame = Module1.avi_frame_count - 1;
                        Module1.avi_play_mode &= -2;
                    }
                    Module1.avi_frame_pos = shown = frame;
                    this.backgroundWorker1.ReportProgress(frame);
                }
                Module1.Sleep(1);
            }
        }

        private void aviwindow_VisibleChanged(object sender, EventArgs e)
        {
            // A hidden window does not go on playing; the frame reached stays.
            if (!base.Visible && (Module1.avi_play_mode & 1) != 0)
            {
                this.VFWIN_SetFrame(7);
            }
            else if (base.Visible)
            {
                // Mono scales the controls for its font after the resize handlers placed them, so
                // they place them again; and the GL window over panel1 keeps Mono from repainting
                // the panel when it is shown again.
                this.aviwindow_SizeChanged(this, e);
                this.panel2_Resize(this, e);
                this.panel1.Invalidate();
            }
        }
    }
}
