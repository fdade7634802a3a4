/*
 * Holds one raster image in unmanaged memory, either as 32-bit ARGB pixels or as per-pixel palette
 * indices with a palette and per-entry counts, and moves it between files, the clipboard and those
 * two layouts. Images come in through constructors that copy another instance, copy a raw ARGB
 * buffer, or load a file or clipboard image. They go out through save_to_file, which hands PNG,
 * BMP, TGA, DDS and PVR to their own writers and sends other formats through a GDI+ Bitmap.
 * Rotation, trimming and palette reduction rewrite the buffers and update width and height, while
 * trim_calc reads and writes the shared settings object clgbase.CLG to work out a target canvas.
 * Buffers come from Module1.malloc and go back through Module1.free in image_delete, which Dispose
 * calls, and the flag field marks whether there is anything to free.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace colga
{
    public partial class image_info : IDisposable
    {
        /// <summary>
        /// Nonzero while the instance holds a loaded image; image_delete and image_to_argb do
        /// nothing when it is zero, so a second delete is harmless.
        /// </summary>
        public int flag;
        public int width;
        public int height;
        public int is_alpha;
        /// <summary>
        /// Number of palette entries in use; save_to_file pads entries past this count with opaque
        /// black, and the copy constructor copies only this many.
        /// </summary>
        public int color_num;
        public IMGTYP image_type;
        public IMGFMT format;
        /// <summary>
        /// Row-major buffer of width*height ARGB values, used when image_type is ARGB; pixel (x, y)
        /// sits at y*width + x.
        /// </summary>
        public unsafe uint* argb_buff;
        /// <summary>
        /// Row-major buffer of width*height palette indices, one int per pixel, used for indexed
        /// images.
        /// </summary>
        public unsafe int* index_buff;
        /// <summary>
        /// Palette of ARGB values that index_buff entries point into.
        /// </summary>
        public unsafe uint* color;
        /// <summary>
        /// Per-entry pixel counts parallel to color; set_color_cnt adds to them.
        /// </summary>
        public unsafe int* color_cnt;
        public int zoom_scale_level;
        public int grid_mode;
        public int draw_type;

        /// <summary>
        /// Deep copy in which only the buffer matching ii.image_type is duplicated, so the other
        /// pixel pointer keeps its zero default. For indexed images the palette and count arrays
        /// get at least 256 entries with the unused ones zeroed: color_num 16 copies 16 entries and
        /// zeroes 240, while color_num 300 copies all 300.
        /// </summary>
        public unsafe image_info(image_info ii)
        {
            int index;
            int pixelCount = ii.height * ii.width;
            if (ii.image_type != IMGTYP.ARGB)
            {
                int pos;
                // Four bytes per entry matches int and uint; the loop reads height*width entries
                // from ii, so ii's buffers must hold that many values.
                this.index_buff = (int*) Module1.malloc((uint) (pixelCount * 4));
                for (pos = 0; pos < pixelCount; pos++)
                {
                    this.index_buff[pos] = ii.index_buff[pos];
                }
                int paletteSize = ii.color_num;
                if (paletteSize < 0x100)
                {
                    paletteSize = 0x100;
                }
                this.color = (uint*) Module1.malloc((uint) (paletteSize * 4));
                this.color_cnt = (int*) Module1.malloc((uint) (paletteSize * 4));
                for (index = 0; index < paletteSize; index++)
                {
                    if (index < ii.color_num)
                    {
                        this.color[index] = ii.color[index];
                        this.color_cnt[index] = ii.color_cnt[index];
                    }
                    else
                    {
                        this.color[index] = 0;
                        this.color_cnt[index] = 0;
                    }
                }
            }
            else
            {
                this.argb_buff = (uint*) Module1.malloc((uint) (pixelCount * 4));
                for (index = 0; index < pixelCount; index++)
                {
                    this.argb_buff[index] = ii.argb_buff[index];
                }
            }
            this.flag = ii.flag;
            this.width = ii.width;
            this.height = ii.height;
            this.is_alpha = ii.is_alpha;
            this.color_num = ii.color_num;
            this.image_type = ii.image_type;
            this.format = ii.format;
            this.zoom_scale_level = ii.zoom_scale_level;
            this.grid_mode = ii.grid_mode;
            this.draw_type = ii.draw_type;
        }

        public unsafe image_info(string filename, int width, int height)
        {
            this.image_type = (IMGTYP) (-1);
            this.index_buff = null;
            this.color = null;
            this.color_cnt = null;
            this.zoom_scale_level = 4;
            this.grid_mode = 0;
            this.draw_type = clgbase.CLG.draw_type;
            this.format = IMGFMT.UNKNOWN;
            FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            if (fileStream != null)
            {
                Path.GetExtension(filename);
                fileStream.Close();
            }
        }

        /// <summary>
        /// Copies a caller-owned ARGB buffer of cwidth*cheight pixels; the caller keeps argb_buf,
        /// and this instance owns its copy, marked by flag 1.
        /// </summary>
        public unsafe image_info(int cwidth, int cheight, uint* argb_buf)
        {
            this.index_buff = null;
            this.color = null;
            this.color_cnt = null;
            this.zoom_scale_level = 4;
            this.grid_mode = 0;
            this.draw_type = clgbase.CLG.draw_type;
            this.format = IMGFMT.UNKNOWN;
            this.flag = 1;
            this.width = cwidth;
            this.height = cheight;
            this.argb_buff = (uint*) Module1.malloc((uint) ((cwidth * cheight) * 4));
            for (int i = 0; i < cheight; i++)
            {
                for (int j = 0; j < cwidth; j++)
                {
                    int pos = (i * cwidth) + j;
                    this.argb_buff[pos] = argb_buf[pos];
                }
            }
            this.image_type = IMGTYP.ARGB;
        }

        /// <summary>
        /// image_type starts at -1, outside the named types, so the instance reads as holding no
        /// image until a loader sets it.
        /// </summary>
        public image_info(string filename)
        {
            this.image_type = (IMGTYP) (-1);
            this.file_to_image(filename);
        }

        private void release()
        {
            this.image_delete();
        }

        /// <summary>
        /// Tries sources in a fixed order and stops at the first success: the clipboard when no
        /// filename is given, then PNG and BMP by content, then TGA, DDS or PVR chosen by
        /// extension, and last whatever System.Drawing can decode. Each loader reports failure by
        /// returning -1, and all of them share one open stream, which is closed at the end.
        /// </summary>
        private unsafe void file_to_image(string filename)
        {
            FileStream fileStream = null;
            this.index_buff = null;
            this.color = null;
            this.color_cnt = null;
            this.zoom_scale_level = 4;
            this.grid_mode = 0;
            this.draw_type = clgbase.CLG.draw_type;
            this.format = IMGFMT.UNKNOWN;
            int result = -1;
            // An empty or null name selects the clipboard; Clipboard.GetImage is tried first, and
            // the private "colga.Image" format written by the CLIPBOARD save is the fallback.
            if (((filename == null) || (filename == "")) && (Clipboard.ContainsImage() == true))
            {
                System.Drawing.Image clipImage = Clipboard.GetImage() ?? (System.Drawing.Image) Clipboard.GetData("colga.Image");
                if (clipImage != null)
                {
                    this.image_create(clipImage);
                    this.format = IMGFMT.CLIPBOARD;
                    result = 0;
                }
            }
            if (result == -1)
            {
                fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                result = this.file_load_png(fileStream);
                if (result == -1)
                {
                    result = this.file_load_bmp(fileStream);
                }
            }
            // For a clipboard image result is already 0, so the extension goes unused.
            string extension = Path.GetExtension(filename);
            if (result == -1)
            {
                // TGA, DDS and PVR loaders run only for a matching extension, compared
                // case-insensitively, so ".TGA" also qualifies.
                if (string.Compare(extension, ".tga", true) == 0)
                {
                    result = this.file_load_tga(fileStream);
                }
                if ((result == -1) && (string.Compare(extension, ".dds", true) == 0))
                {
                    result = this.file_load_dds(fileStream);
                }
                if ((result == -1) && (string.Compare(extension, ".pvr", true) == 0))
                {
                    result = this.file_load_pvr(fileStream);
                }
                if (result == -1)
                {
                    try
                    {
                        // Earlier loaders may have moved the stream position, so it is rewound
                        // before System.Drawing decodes from the start.
                        fileStream.Seek(0L, SeekOrigin.Begin);
                        this.image_create(System.Drawing.Image.FromStream(fileStream));
                    }
                    catch (ArgumentException exception1)
                    {
                        // Only ArgumentException, which Image.FromStream throws for data it cannot
                        // decode, is caught; the box shows the file name, a fixed error text and
                        // the exception message.
                        MessageBox.Show(filename + "\n" + "画像を開くことが出来ませんでした" + " : " + exception1.Message, "エラー", MessageBoxButtons.OK);
                    }
                }
            }
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// Resets size, type and palette count, then frees each allocated buffer and nulls its
        /// pointer so no later call can free it twice.
        /// </summary>
        private unsafe void image_delete()
        {
            if (this.flag != 0)
            {
                this.flag = 0;
                this.color_num = 0;
                this.image_type = (IMGTYP) (-1);
                this.width = 0;
                this.height = 0;
                if (this.argb_buff != null)
                {
                    Module1.free((void*) this.argb_buff);
                    this.argb_buff = null;
                }
                if (this.index_buff != null)
                {
                    Module1.free((void*) this.index_buff);
                    this.index_buff = null;
                }
                if (this.color != null)
                {
                    Module1.free((void*) this.color);
                    this.color = null;
                }
                if (this.color_cnt != null)
                {
                    Module1.free((void*) this.color_cnt);
                    this.color_cnt = null;
                }
            }
        }

        /// <summary>
        /// Compares two color groups in Module1.color_groups, records addressed at a 0x30-byte
        /// stride, and merges them through Module1.merge_colorgroup when they are close enough.
        /// Returns -1 if either group is locked or the green gap alone exceeds merge_distance, 1
        /// after a merge, and 0 when they stay apart.
        /// </summary>
        private unsafe int diff_and_set_min_color2(image_info ii, int idx1, int idx2)
        {
            colorgroup* group1 = (colorgroup*) (((byte*) Module1.color_groups) + (idx1 * 0x30));
            colorgroup* group2 = (colorgroup*) (((byte*) Module1.color_groups) + (idx2 * 0x30));
            if (group1->locked == 0 && group2->locked == 0)
            {
                float dg = group2->max_g - group1->max_g;
                // Cheap early reject on green before the full distance; dg is signed, so only a
                // rise in green from group1 to group2 is caught here, and larger drops fall
                // through to the full test.
                if (Module1.merge_distance < dg)
                {
                    return -1;
                }
                float dr = group2->max_r - group1->max_r;
                float db = group2->max_b - group1->max_b;
                float da = group2->max_a - group1->max_a;
                // Squared four-channel distance over the max_ values, compared against
                // merge_distance squared to avoid a square root; with merge_distance 10, dr 6 and
                // dg 8 the sum is 100, which still merges.
                float distance2 = ((dr * dr) + (dg * dg)) + (db * db) + (da * da);
                if ((Module1.merge_distance * Module1.merge_distance) >= distance2)
                {
                    Module1.merge_colorgroup(ii, Module1.color_groups, idx1, idx2);
                    return 1;
                }
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Linear search of the installed GDI+ encoders by MIME type; returns null when none
        /// matches.
        /// </summary>
        private ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] imageEncoders = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < imageEncoders.Length; i++)
            {
                if (imageEncoders[i].MimeType == mimeType)
                {
                    return imageEncoders[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Rounds len*percent/100 up to a whole pixel. For len 15 and percent 33, scaled is 495,
        /// integer division gives 4 and the exact 4.95 is larger, so 5 is returned; for 200 and 50
        /// the exact value equals 100 and nothing is added.
        /// </summary>
        public static int trim_size(int len, int percent)
        {
            int size;
            int scaled = len * percent;
            float exact = scaled * 0.01f;
            if (exact > (size = scaled / 100))
            {
                size++;
            }
            return size;
        }

        /// <summary>
        /// Smallest power of two not below l, and 1 for l of 1 or less; l 5 doubles through 2, 4, 8
        /// and returns 8, while l 8 stops at 8.
        /// </summary>
        public static int ruijo_size(int l)
        {
            int power = 1;
            if (l > 1)
            {
                do
                {
                    power = power << 1;
                }
                while (l > power);
            }
            return power;
        }

        /// <summary>
        /// Largest power of two not above l: the loop overshoots by one doubling and the result is
        /// halved, so l 5 reaches 8 and returns 4, l 8 returns 8, and l below 1 returns 0.
        /// </summary>
        public static int ruijo_size_min(int l)
        {
            int power = 1;
            if (l >= 1)
            {
                do
                {
                    power = power << 1;
                }
                while (l >= power);
            }
            return (power / 2);
        }

        /// <summary>
        /// pos is the row-major index y*width + x; indexed images resolve it through the palette,
        /// so both layouts yield an ARGB value.
        /// </summary>
        public unsafe uint get_pos_color(int pos)
        {
            if (this.image_type == IMGTYP.ARGB)
            {
                return this.argb_buff[pos];
            }
            return this.color[this.index_buff[pos]];
        }

        /// <summary>
        /// Expands indexed pixels into a new ARGB buffer, then frees the index, palette and count
        /// arrays. The argb_buff null check makes the call a no-op on an image that already has
        /// ARGB pixels.
        /// </summary>
        public unsafe void image_to_argb()
        {
            if ((this.flag != 0) && (this.argb_buff == null))
            {
                this.argb_buff = (uint*) Module1.malloc((uint) ((this.height * this.width) * 4));
                for (int i = 0; i < this.height; i++)
                {
                    for (int j = 0; j < this.width; j++)
                    {
                        int pos = (this.width * i) + j;
                        this.argb_buff[pos] = this.color[this.index_buff[pos]];
                    }
                }
                // The palette arrays are freed only after every pixel is expanded, since each
                // lookup reads color and index_buff; afterwards color_num is 0 and color and
                // color_cnt are null.
                Module1.free((void*) this.index_buff);
                this.index_buff = null;
                Module1.free((void*) this.color);
                this.color = null;
                Module1.free((void*) this.color_cnt);
                this.color_cnt = null;
                this.image_type = IMGTYP.ARGB;
                this.color_num = 0;
                this.flag = 1;
            }
        }

        /// <summary>
        /// argb_to_color_index(0) counts colors first, and a positive count becomes color_num. A
        /// negative result from image_to_index_pre abandons the conversion. Otherwise
        /// image_to_index_core repeats until Module1.color_groups_left no longer exceeds
        /// color_groups_target, so each core pass must lower that count for the loop to end, and
        /// image_to_index_post finishes with ncol.
        /// </summary>
        public unsafe void image_to_index(int ncol)
        {
            int colorCount = this.argb_to_color_index(0);
            if (colorCount > 0)
            {
                this.color_num = colorCount;
            }
            if (this.image_to_index_pre(ncol, 0) < 0)
            {
                if (this.image_type == IMGTYP.ARGB)
                {
                    this.image_to_argb();
                }
            }
            else
            {
                if (Module1.color_groups_left > Module1.color_groups_target)
                {
                    do
                    {
                        this.image_to_index_core();
                    }
                    while (Module1.color_groups_left > Module1.color_groups_target);
                }
                this.image_to_index_post(ncol, 0);
            }
        }

        /// <summary>
        /// PNG, BMP, TGA, DDS and PVR go to their own writers. Every other format is drawn into a
        /// GDI+ Bitmap whose pixel format follows image_type, and any type other than ARGB and
        /// INDEX256 is written at 4 bits per pixel.
        /// </summary>
        public unsafe void save_to_file(IMGFMT file_format, string filename)
        {
            switch (file_format)
            {
                case IMGFMT.BMP:
                    this.file_save_bmp(filename);
                    return;

                case IMGFMT.PNG:
                    this.file_save_png(filename);
                    return;

                case IMGFMT.TGA:
                    this.file_save_tga(filename);
                    return;

                case IMGFMT.DDS:
                    this.file_save_dds(filename);
                    return;

                case IMGFMT.PVR:
                    this.file_save_pvr(filename);
                    return;
            }
            PixelFormat pf;
            if (this.image_type == IMGTYP.ARGB)
            {
                pf = PixelFormat.Format32bppArgb;
            }
            else if (this.image_type == IMGTYP.INDEX256)
            {
                pf = PixelFormat.Format8bppIndexed;
            }
            else
            {
                pf = PixelFormat.Format4bppIndexed;
            }
            Bitmap image = new Bitmap(this.width, this.height, pf);
            Rectangle rectangle = new Rectangle(0, 0, this.width, this.height);
            // LockBits exposes the rows directly; each row is Stride bytes long, which can exceed
            // the pixel data because rows are padded.
            BitmapData bitmapdata = image.LockBits(rectangle, ImageLockMode.ReadWrite, pf);
            System.IntPtr scan0 = bitmapdata.Scan0;
            switch (this.image_type)
            {
                case IMGTYP.ARGB:
                {
                    uint* pixels = (uint*) scan0.ToPointer();
                    for (int y = 0; y < this.height; y++)
                    {
                        for (int x = 0; x < this.width; x++)
                        {
                            // Stride is in bytes, so dividing by 4 gives the row start in uint
                            // pixels.
                            pixels[((bitmapdata.Stride * y) / 4) + x] = this.argb_buff[(this.width * y) + x];
                        }
                    }
                    break;
                }
                case IMGTYP.INDEX256:
                {
                    byte* pixels = (byte*) scan0.ToPointer();
                    for (int m = 0; m < this.height; m++)
                    {
                        for (int n = 0; n < bitmapdata.Stride; n++)
                        {
                            // Bytes from width up to Stride are row padding and are written as 0.
                            if (n < this.width)
                            {
                                pixels[n + (bitmapdata.Stride * m)] = (byte) this.index_buff[(this.width * m) + n];
                            }
                            else
                            {
                                pixels[n + (bitmapdata.Stride * m)] = 0;
                            }
                        }
                    }
                    ColorPalette palette2 = image.Palette;
                    // An 8-bit palette has 256 entries; those past color_num become opaque black,
                    // 0xFF000000.
                    for (int num7 = 0; num7 < 0x100; num7++)
                    {
                        Color color2;
                        if (num7 < this.color_num)
                        {
                            color2 = Color.FromArgb((int) this.color[num7]);
                        }
                        else
                        {
                            color2 = Color.FromArgb(-16777216);
                        }
                        palette2.Entries[num7] = color2;
                    }
                    image.Palette = palette2;
                    break;
                }
                default:
                {
                    byte* pixels = (byte*) scan0.ToPointer();
                    for (int i = 0; i < this.height; i++)
                    {
                        for (int j = 0; j < this.width; j++)
                        {
                            // Two pixels share a byte, so this offset works out to Stride*i + j/2.
                            byte* dst = pixels + (((bitmapdata.Stride * i * 2) + j) / 2);
                            int index = this.index_buff[(this.width * i) + j];
                            // Even columns go in the high nibble and overwrite the whole byte; the
                            // odd column that follows ORs its index into the low nibble, so this
                            // left-to-right order is required. Indices 3 and 5 at columns 2 and 3
                            // give 0x30 and then 0x35.
                            if ((j & 1) == 0)
                            {
                                byte num3 = (byte) (index << 4);
                                *dst = num3;
                            }
                            else
                            {
                                *dst = (byte) ((index & 15) | *dst);
                            }
                        }
                    }
                    ColorPalette palette = image.Palette;
                    // Only 16 entries are set for the 4-bit palette, again padding with opaque
                    // black past color_num.
                    for (int k = 0; k < 0x10; k++)
                    {
                        Color color;
                        if (k < this.color_num)
                        {
                            color = Color.FromArgb((int) this.color[k]);
                        }
                        else
                        {
                            color = Color.FromArgb(-16777216);
                        }
                        palette.Entries[k] = color;
                    }
                    image.Palette = palette;
                    break;
                }
            }
            // From here the bitmap is written only for JPEG, TIFF, GIF and CLIPBOARD; any other
            // format reaching this point is built and then disposed without being saved.
            image.UnlockBits(bitmapdata);
            // libgdiplus cannot write a paletted bitmap to TIFF; like GDI+ it takes 32 bits.
            if ((file_format == IMGFMT.TIFF) && (this.image_type != IMGTYP.ARGB))
            {
                Bitmap argb = new Bitmap(image);
                image.Dispose();
                image = argb;
            }
            // The using releases image even when Save throws, e.g. for a folder that cannot be written.
            using (image)
            switch (file_format)
            {
                case IMGFMT.JPEG:
                {
                    ImageCodecInfo encoderInfo = this.GetEncoderInfo("image/jpeg");
                    System.Drawing.Imaging.Encoder quality = System.Drawing.Imaging.Encoder.Quality;
                    EncoderParameters encoderParams = new EncoderParameters(1);
                    // JPEG quality comes from the shared setting clgbase.CLG.jpeg_compress.
                    EncoderParameter parameter = new EncoderParameter(quality, (long) clgbase.CLG.jpeg_compress);
                    encoderParams.Param[0] = parameter;
                    image.Save(filename, encoderInfo, encoderParams);
                    break;
                }
                case IMGFMT.TIFF:
                {
                    ImageCodecInfo encoderInfo = this.GetEncoderInfo("image/tiff");
                    System.Drawing.Imaging.Encoder colorDepth = System.Drawing.Imaging.Encoder.ColorDepth;
                    EncoderParameters encoderParams = new EncoderParameters(1);
                    // All three branches request 32-bit depth, which matches the ARGB copy made
                    // above for indexed images.
                    switch (this.image_type)
                    {
                        case IMGTYP.ARGB:
                        {
                            EncoderParameter parameter = new EncoderParameter(colorDepth, (long) 0x20L);
                            encoderParams.Param[0] = parameter;
                            break;
                        }
                        case IMGTYP.INDEX256:
                        {
                            EncoderParameter parameter = new EncoderParameter(colorDepth, (long) 0x20L);
                            encoderParams.Param[0] = parameter;
                            break;
                        }
                        default:
                        {
                            EncoderParameter parameter = new EncoderParameter(colorDepth, (long) 0x20L);
                            encoderParams.Param[0] = parameter;
                            break;
                        }
                    }
                    image.Save(filename, encoderInfo, encoderParams);
                    break;
                }
                case IMGFMT.GIF:
                {
                    ImageCodecInfo encoderInfo = this.GetEncoderInfo("image/gif");
                    EncoderParameters encoderParams = new EncoderParameters(4);
                    encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Version, (long) EncoderValue.VersionGif89);
                    encoderParams.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.RenderMethod, (long) EncoderValue.RenderProgressive);
                    encoderParams.Param[2] = new EncoderParameter(System.Drawing.Imaging.Encoder.ScanMethod, (long) EncoderValue.ScanMethodNonInterlaced);
                    // Every image type asks for 8-bit depth, along with GIF89, progressive
                    // rendering and no interlacing.
                    switch (this.image_type)
                    {
                        case IMGTYP.ARGB:
                        {
                            EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (long) 8L);
                            encoderParams.Param[3] = parameter;
                            break;
                        }
                        case IMGTYP.INDEX256:
                        {
                            EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (long) 8L);
                            encoderParams.Param[3] = parameter;
                            break;
                        }
                        default:
                        {
                            EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (long) 8L);
                            encoderParams.Param[3] = parameter;
                            break;
                        }
                    }
                    image.Save(filename, encoderInfo, encoderParams);
                    break;
                }
                case IMGFMT.CLIPBOARD:
                    // Mono's X11 clipboard never hands back "Bitmap", so the copy also goes under
                    // a private format; both are copies, as image is disposed below.
                    DataObject data = new DataObject(DataFormats.Bitmap, new Bitmap(image));
                    data.SetData("colga.Image", new Bitmap(image));
                    Clipboard.SetDataObject(data, true);
                    break;
            }
        }

        /// <summary>
        /// Adds one to the count of each pixel's palette entry, and ARGB images are left untouched.
        /// Counts are not cleared first, so they must start at zero for the result to be a
        /// histogram, and every index must be below the allocated palette size.
        /// </summary>
        public unsafe void set_color_cnt()
        {
            if (this.image_type != IMGTYP.ARGB)
            {
                for (int i = 0; i < this.height; i++)
                {
                    for (int j = 0; j < this.width; j++)
                    {
                        this.color_cnt[this.index_buff[(this.width * i) + j]]++;
                    }
                }
            }
        }

        /// <summary>
        /// Snapshots every pixel into a managed array, then writes each one back to its new
        /// position in the same buffer; without the snapshot, writes would overwrite pixels not yet
        /// read. The buffer size stays width*height in every mode.
        /// </summary>
        public unsafe void flip_and_rotate(int mode)
        {
            int width = this.width;
            int height = this.height;
            int[] saved = new int[height * width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int pos = (y * width) + x;
                    if (this.image_type == IMGTYP.ARGB)
                    {
                        saved[pos] = (int) this.argb_buff[pos];
                    }
                    else
                    {
                        saved[pos] = this.index_buff[pos];
                    }
                }
            }
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    int dest;
                    int index = (i * width) + j;
                    // Mode 0 turns the image a quarter clockwise (new row j, column height-1-i),
                    // mode 1 counter-clockwise (row width-1-j, column i), mode 2 flips top to
                    // bottom and mode 3 mirrors left to right. For a 3-wide, 2-high image, mode 0
                    // moves pixel (x 2, y 0) to 2*2 + 1 = 5, row 2 column 1 of the 2-wide result.
                    switch (mode)
                    {
                        case 0:
                            dest = (j * height) + ((height - i) - 1);
                            break;

                        case 1:
                            dest = (((width - j) - 1) * height) + i;
                            break;

                        case 2:
                            dest = (((height - i) - 1) * width) + j;
                            break;

                        case 3:
                            dest = (((i + 1) * width) - j) - 1;
                            break;

                        default:
                            dest = (j * height) + ((height - i) - 1);
                            break;
                    }
                    if (this.image_type == IMGTYP.ARGB)
                    {
                        this.argb_buff[dest] = (uint) saved[index];
                    }
                    else
                    {
                        this.index_buff[dest] = saved[index];
                    }
                }
            }
            // The two quarter turns swap the dimensions so later row-major indexing matches the
            // new layout.
            if ((mode == 0) || (mode == 1))
            {
               this.width = height;
               this.height = width;
            }
        }

        /// <summary>
        /// Works out the target canvas from the trimming settings in clgbase.CLG and writes back
        /// trim_width, trim_height and the image's offset within that canvas as trim_left and
        /// trim_top. The offset has the same sense as image_triming's img_left and img_top, so a
        /// negative value crops and a positive one adds a margin.
        /// </summary>
        public void trim_calc()
        {
            clgbase clg = clgbase.CLG;
            switch (clg.trim_mode)
            {
                // Fixed size: trim_1size_type 0 takes trim_1width and trim_1height as pixels, and
                // any other value treats them as percentages through trim_size.
                case 0:
                {
                    int fixMode = clg.trim_1kotei_mode;
                    if (fixMode == 0)
                    {
                        if (clg.trim_1size_type == 0)
                        {
                            clg.trim_width = clg.trim_1width;
                            clg.trim_height = clg.trim_1height;
                        }
                        else
                        {
                            clg.trim_width = trim_size(this.width, clg.trim_1width);
                            clg.trim_height = trim_size(this.height, clg.trim_1height);
                        }
                    }
                    else
                    {
                        int trimWidth;
                        int trimHeight;
                        if (clg.trim_1size_type == 0)
                        {
                            trimWidth = clg.trim_1width;
                            trimHeight = clg.trim_1height;
                        }
                        else
                        {
                            trimWidth = trim_size(this.width, clg.trim_1width);
                            trimHeight = trim_size(this.height, clg.trim_1height);
                        }
                        // Mode 1 fits the image inside the box, keeping its aspect by shrinking
                        // the side with the larger ratio; 200x100 into 100x100 gives ratios 0.5
                        // and 1.0, so the height becomes 100*100/200 = 50 and the result is
                        // 100x50.
                        if (fixMode == 1)
                        {
                            int width = this.width;
                            float widthRatio = ((float) trimWidth) / ((float) width);
                            int height = this.height;
                            float heightRatio = ((float) trimHeight) / ((float) height);
                            // The shorter side keeps at least one pixel, e.g. a 16x1 strip fitted to
                            // 4x4 becomes 4x1.
                            if (widthRatio > heightRatio)
                            {
                                trimWidth = Math.Max(1, (width * trimHeight) / height);
                            }
                            else
                            {
                                trimHeight = Math.Max(1, (height * trimWidth) / width);
                            }
                        }
                        else if (fixMode == 2)
                        {
                            // Mode 2 covers the box instead, enlarging the side with the smaller
                            // ratio; 200x100 into 100x100 makes the width 200*100/100 = 200,
                            // giving 200x100. Unlike mode 1, there is no one-pixel minimum here.
                            int width = this.width;
                            float widthRatio = ((float) trimWidth) / ((float) width);
                            int height = this.height;
                            float heightRatio = ((float) trimHeight) / ((float) height);
                            if (widthRatio > heightRatio)
                            {
                                trimHeight = (height * trimWidth) / width;
                            }
                            else
                            {
                                trimWidth = (width * trimHeight) / height;
                            }
                        }
                        clg.trim_width = trimWidth;
                        clg.trim_height = trimHeight;
                    }
                    // Horizontal alignment: 0 keeps the image at the left edge, 1 centres it and 2
                    // aligns it right; centring 200 pixels in a 100-wide canvas gives (100-200)/2
                    // = -50, which drops 50 columns from each side.
                    switch (clg.trim_1w_style)
                    {
                        case 0:
                            clg.trim_left = 0;
                            break;

                        case 1:
                            clg.trim_left = (clg.trim_width - this.width) / 2;
                            break;

                        case 2:
                            clg.trim_left = clg.trim_width - this.width;
                            break;
                    }
                    // Vertical alignment works the same way with trim_1h_style against the top and
                    // bottom edges.
                    switch (clg.trim_1h_style)
                    {
                        case 0:
                            clg.trim_top = 0;
                            break;

                        case 1:
                            clg.trim_top = (clg.trim_height - this.height) / 2;
                            break;

                        case 2:
                            clg.trim_top = clg.trim_height - this.height;
                            break;
                    }
                    break;
                }
                // Margin mode: the canvas grows by trim_2left and trim_2right across and by
                // trim_2top and trim_2bottom down, with the image offset by the left and top
                // margins; negative margins shrink it instead.
                case 1:
                {
                    int left = clg.trim_2left;
                    clg.trim_left = left;
                    int top = clg.trim_2top;
                    clg.trim_top = top;
                    clg.trim_width = ((clg.trim_2right + this.width) + left);
                    clg.trim_height = ((clg.trim_2bottom + this.height) + top);
                    break;
                }
                // Rounds each side to a multiple of a power of two. trim_3mode 0 to 3 rounds up to
                // steps of 2, 4, 8 or 16, so width 37 in mode 2 becomes (37+7)/8*8 = 40. Modes
                // from 4 round down with step 2 << (mode-4), and a side that would round to 0
                // takes the step itself, so width 5 in mode 6 becomes 8.
                case 2:
                {
                    int roundMode = clg.trim_3mode;
                    int roundedWidth;
                    int roundedHeight;
                    if (roundMode < 4)
                    {
                        int step = 2 << roundMode;
                        int mask = step - 1;
                        roundedWidth = ((this.width + mask) / step) * step;
                        roundedHeight = ((this.height + mask) / step) * step;
                    }
                    else
                    {
                        int step = 2 << (roundMode - 4);
                        roundedWidth = (this.width / step) * step;
                        roundedHeight = (this.height / step) * step;
                        roundedWidth = (roundedWidth != 0) ? roundedWidth : step;
                        roundedHeight = (roundedHeight != 0) ? roundedHeight : step;
                    }
                    clg.trim_top = 0;
                    clg.trim_left = 0;
                    clg.trim_width = roundedWidth;
                    clg.trim_height = roundedHeight;
                    break;
                }
                // Scales by trim_4size percent, then rounds each side up to a power of two as
                // ruijo_size does; a nonzero trim_4mode makes the canvas square using the larger
                // side. 300x100 at 50% is 150x50, rounds to 256x64 and squares to 256x256.
                case 3:
                {
                    int percent = clg.trim_4size;
                    int newWidth = trim_size(this.width, percent);
                    int newHeight = trim_size(this.height, percent);
                    int powerWidth = 1;
                    if (newWidth > 1)
                    {
                        do
                        {
                            powerWidth = powerWidth << 1;
                        }
                        while (newWidth > powerWidth);
                    }
                    int powerHeight = 1;
                    if (newHeight > 1)
                    {
                        do
                        {
                            powerHeight = powerHeight << 1;
                        }
                        while (newHeight > powerHeight);
                    }
                    if (clg.trim_4mode != 0)
                    {
                        if (powerWidth < powerHeight)
                        {
                            powerWidth = powerHeight;
                        }
                        else
                        {
                            powerHeight = powerWidth;
                        }
                    }
                    clg.trim_top = 0;
                    clg.trim_left = 0;
                    clg.trim_width = powerWidth;
                    clg.trim_height = powerHeight;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a new new_w*new_h buffer where destination (j, i) takes source (j-img_left,
        /// i-img_top), and positions outside the source get clgbase.CLG.back_color for ARGB or
        /// index 0 for indexed images. With img_left 10, destination column 10 takes source column
        /// 0. The palette is kept, and the old buffer is freed only after the copy.
        /// </summary>
        public unsafe void image_triming(int img_left, int img_top, int new_w, int new_h)
        {
            if (this.image_type == IMGTYP.ARGB)
            {
                uint backColor = clgbase.CLG.back_color;
                uint* newArgb = (uint*) Module1.malloc((uint) ((new_w * new_h) * 4));
                for (int i = 0; i < new_h; i++)
                {
                    int srcY = i - img_top;
                    for (int j = 0; j < new_w; j++)
                    {
                        int srcX = j - img_left;
                        if ((srcX >= 0) && (srcX < this.width) && (srcY >= 0) && (srcY < this.height))
                        {
                            newArgb[(i * new_w) + j] = this.argb_buff[(srcY * this.width) + srcX];
                        }
                        else
                        {
                            newArgb[(i * new_w) + j] = backColor;
                        }
                    }
                }
                Module1.free((void*) this.argb_buff);
                this.argb_buff = newArgb;
            }
            else
            {
                // Padding here is index 0, so uncovered areas show whatever color the first
                // palette entry holds.
                int* newIndex = (int*) Module1.malloc((uint) ((new_w * new_h) * 4));
                for (int i = 0; i < new_h; i++)
                {
                    int srcY = i - img_top;
                    for (int j = 0; j < new_w; j++)
                    {
                        int srcX = j - img_left;
                        if ((srcX >= 0) && (srcX < this.width) && (srcY >= 0) && (srcY < this.height))
                        {
                            newIndex[(i * new_w) + j] = this.index_buff[(srcY * this.width) + srcX];
                        }
                        else
                        {
                            newIndex[(i * new_w) + j] = 0;
                        }
                    }
                }
                Module1.free((void*) this.index_buff);
                this.index_buff = newIndex;
            }
            this.width = new_w;
            this.height = new_h;
        }

        /// <summary>
        /// The parameter shadows the field of the same name; true frees the image through
        /// image_delete.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool flag)
        {
            if (flag == true)
            {
                this.image_delete();
            }
        }

        /// <summary>
        /// image_delete's flag check makes repeated Dispose calls do nothing after the first.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
