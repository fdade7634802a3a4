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
        public int flag;
        public int width;
        public int height;
        public int is_alpha;
        public int color_num;
        public IMGTYP image_type;
        public IMGFMT format;
        public unsafe uint* argb_buff;
        public unsafe int* index_buff;
        public unsafe uint* color;
        public unsafe int* color_cnt;
        public int zoom_scale_level;
        public int grid_mode;
        public int draw_type;

        public unsafe image_info(image_info ii)
        {
            int num4;
            int num = ii.height * ii.width;
            if (ii.image_type != IMGTYP.ARGB)
            {
                int num3;
                this.index_buff = (int*) Module1.malloc((uint) (num * 4));
                for (num3 = 0; num3 < num; num3++)
                {
                    this.index_buff[num3] = ii.index_buff[num3];
                }
                int num2 = ii.color_num;
                if (num2 < 0x100)
                {
                    num2 = 0x100;
                }
                this.color = (uint*) Module1.malloc((uint) (num2 * 4));
                this.color_cnt = (int*) Module1.malloc((uint) (num2 * 4));
                for (num4 = 0; num4 < num2; num4++)
                {
                    if (num4 < ii.color_num)
                    {
                        this.color[num4] = ii.color[num4];
                        this.color_cnt[num4] = ii.color_cnt[num4];
                    }
                    else
                    {
                        this.color[num4] = 0;
                        this.color_cnt[num4] = 0;
                    }
                }
            }
            else
            {
                this.argb_buff = (uint*) Module1.malloc((uint) (num * 4));
                for (num4 = 0; num4 < num; num4++)
                {
                    this.argb_buff[num4] = ii.argb_buff[num4];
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

        public image_info(string filename)
        {
            this.image_type = (IMGTYP) (-1);
            this.file_to_image(filename);
        }

        private void release()
        {
            this.image_delete();
        }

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
            int num = -1;
            if (((filename == null) || (filename == "")) && (Clipboard.ContainsImage() == true))
            {
                System.Drawing.Image clipImage = Clipboard.GetImage() ?? (System.Drawing.Image) Clipboard.GetData("colga.Image");
                if (clipImage != null)
                {
                    this.image_create(clipImage);
                    this.format = IMGFMT.CLIPBOARD;
                    num = 0;
                }
            }
            if (num == -1)
            {
                fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                num = this.file_load_png(fileStream);
                if (num == -1)
                {
                    num = this.file_load_bmp(fileStream);
                }
            }
            string extension = Path.GetExtension(filename);
            if (num == -1)
            {
                if (string.Compare(extension, ".tga", true) == 0)
                {
                    num = this.file_load_tga(fileStream);
                }
                if ((num == -1) && (string.Compare(extension, ".dds", true) == 0))
                {
                    num = this.file_load_dds(fileStream);
                }
                if ((num == -1) && (string.Compare(extension, ".pvr", true) == 0))
                {
                    num = this.file_load_pvr(fileStream);
                }
                if (num == -1)
                {
                    try
                    {
                        fileStream.Seek(0L, SeekOrigin.Begin);
                        this.image_create(System.Drawing.Image.FromStream(fileStream));
                    }
                    catch (ArgumentException exception1)
                    {
                        MessageBox.Show(filename + "\n" + "画像を開くことが出来ませんでした" + " : " + exception1.Message, "エラー", MessageBoxButtons.OK);
                    }
                }
            }
            if (fileStream != null)
            {
                fileStream.Close();
            }
        }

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

        private unsafe int diff_and_set_min_color2(image_info ii, int idx1, int idx2)
        {
            colorgroup* numPtr2;
            colorgroup* pColGroup = (colorgroup*) (((byte*) Module1.color_groups) + (idx1 * 0x30));
            colorgroup* numPtr = numPtr2 = (colorgroup*) (((byte*) Module1.color_groups) + (idx2 * 0x30));
            if (pColGroup->locked == 0 && numPtr2->locked == 0)
            {
                float num = numPtr->max_g - pColGroup->max_g;
                if (Module1.merge_distance < num)
                {
                    return -1;
                }
                float num2 = numPtr->max_r - pColGroup->max_r;
                float num3 = numPtr->max_b - pColGroup->max_b;
                float num4 = numPtr->max_a - pColGroup->max_a;
                float num5 = ((num2 * num2) + (num * num)) + (num3 * num3) + (num4 * num4);
                float num6 = Module1.merge_distance;
                if ((num6 * num6) >= num5)
                {
                    Module1.merge_colorgroup(ii, Module1.color_groups, idx1, idx2);
                    return 1;
                }
                return 0;
            }
            return -1;
        }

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

        public static int trim_size(int len, int percent)
        {
            int num;
            int num2 = len * percent;
            float num3 = num2 * 0.01f;
            if (num3 > (num = num2 / 100))
            {
                num++;
            }
            return num;
        }

        public static int ruijo_size(int l)
        {
            int num = 1;
            if (l > 1)
            {
                do
                {
                    num = num << 1;
                }
                while (l > num);
            }
            return num;
        }

        public static int ruijo_size_min(int l)
        {
            int num = 1;
            if (l >= 1)
            {
                do
                {
                    num = num << 1;
                }
                while (l >= num);
            }
            return (num / 2);
        }

        public unsafe uint get_pos_color(int pos)
        {
            if (this.image_type == IMGTYP.ARGB)
            {
                return this.argb_buff[pos];
            }
            return this.color[this.index_buff[pos]];
        }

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

        public unsafe void image_to_index(int ncol)
        {
            int num = this.argb_to_color_index(0);
            if (num > 0)
            {
                this.color_num = num;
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
            BitmapData bitmapdata = image.LockBits(rectangle, ImageLockMode.ReadWrite, pf);
            System.IntPtr scan0 = bitmapdata.Scan0;
            switch (this.image_type)
            {
                case IMGTYP.ARGB:
                {
                    uint* numPtr3 = (uint*) scan0.ToPointer();
                    for (int num8 = 0; num8 < this.height; num8++)
                    {
                        for (int num9 = 0; num9 < this.width; num9++)
                        {
                            numPtr3[((bitmapdata.Stride * num8) / 4) + num9] = this.argb_buff[(this.width * num8) + num9];
                        }
                    }
                    break;
                }
                case IMGTYP.INDEX256:
                {
                    byte* numPtr2 = (byte*) scan0.ToPointer();
                    for (int m = 0; m < this.height; m++)
                    {
                        for (int n = 0; n < bitmapdata.Stride; n++)
                        {
                            if (n < this.width)
                            {
                                byte num6 = (byte) this.index_buff[(this.width * m) + n];
                                numPtr2[n + (bitmapdata.Stride * m)] = num6;
                            }
                            else
                            {
                                numPtr2[n + (bitmapdata.Stride * m)] = 0;
                            }
                        }
                    }
                    ColorPalette palette2 = image.Palette;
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
                    byte* numPtr = (byte*) scan0.ToPointer();
                    for (int i = 0; i < this.height; i++)
                    {
                        for (int j = 0; j < this.width; j++)
                        {
                            byte* dst = numPtr + (((bitmapdata.Stride * i * 2) + j) / 2);
                            int index = this.index_buff[(this.width * i) + j];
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
                    EncoderParameter parameter3 = new EncoderParameter(quality, (long) clgbase.CLG.jpeg_compress);
                    encoderParams.Param[0] = parameter3;
                    image.Save(filename, encoderInfo, encoderParams);
                    break;
                }
                case IMGFMT.TIFF:
                {
                    ImageCodecInfo encoder2 = this.GetEncoderInfo("image/tiff");
                    System.Drawing.Imaging.Encoder colorDepth = System.Drawing.Imaging.Encoder.ColorDepth;
                    EncoderParameters parameters2 = new EncoderParameters(1);
                    switch (this.image_type)
                    {
                        case IMGTYP.ARGB:
                        {
                            EncoderParameter parameter = new EncoderParameter(colorDepth, (long) 0x20L);
                            parameters2.Param[0] = parameter;
                            break;
                        }
                        case IMGTYP.INDEX256:
                        {
                            EncoderParameter parameterp5 = new EncoderParameter(colorDepth, (long) 0x20L);
                            parameters2.Param[0] = parameterp5;
                            break;
                        }
                        default:
                        {
                            EncoderParameter parameterp6 = new EncoderParameter(colorDepth, (long) 0x20L);
                            parameters2.Param[0] = parameterp6;
                            break;
                        }
                    }
                    image.Save(filename, encoder2, parameters2);
                    break;
                }
                case IMGFMT.GIF:
                {
                    ImageCodecInfo encoder3 = this.GetEncoderInfo("image/gif");
                    EncoderParameters parameters3 = new EncoderParameters(4);
                    parameters3.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Version, (long) 10L);
                    parameters3.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.RenderMethod, (long) 11L);
                    parameters3.Param[2] = new EncoderParameter(System.Drawing.Imaging.Encoder.ScanMethod, (long) 8L);
                    switch (this.image_type)
                    {
                        case IMGTYP.ARGB:
                        {
                            EncoderParameter parameterp9 = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (long) 8L);
                            parameters3.Param[3] = parameterp9;
                            break;
                        }
                        case IMGTYP.INDEX256:
                        {
                            EncoderParameter parameterp10 = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (long) 8L);
                            parameters3.Param[3] = parameterp10;
                            break;
                        }
                        default:
                        {
                            EncoderParameter parameterp11 = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, (long) 8L);
                            parameters3.Param[3] = parameterp11;
                            break;
                        }
                    }
                    image.Save(filename, encoder3, parameters3);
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

        public unsafe void flip_and_rotate(int mode)
        {
            int width = this.width;
            int height = this.height;
            int[] numArray = new int[height * width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int pos = (y * width) + x;
                    if (this.image_type == IMGTYP.ARGB)
                    {
                        numArray[pos] = (int) this.argb_buff[pos];
                    }
                    else
                    {
                        numArray[pos] = this.index_buff[pos];
                    }
                }
            }
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    int num14;
                    int index = (i * width) + j;
                    switch (mode)
                    {
                        case 0:
                            num14 = (j * height) + ((height - i) - 1);
                            break;

                        case 1:
                            num14 = (((width - j) - 1) * height) + i;
                            break;

                        case 2:
                            num14 = (((height - i) - 1) * width) + j;
                            break;

                        case 3:
                            num14 = (((i + 1) * width) - j) - 1;
                            break;

                        default:
                            num14 = (j * height) + ((height - i) - 1);
                            break;
                    }
                    if (this.image_type == IMGTYP.ARGB)
                    {
                        this.argb_buff[num14] = (uint) numArray[index];
                    }
                    else
                    {
                        this.index_buff[num14] = numArray[index];
                    }
                }
            }
            if ((mode == 0) || (mode == 1))
            {
               this.width = height;
               this.height = width;
            }
        }

        public void trim_calc()
        {
            clgbase clgbase3 = clgbase.CLG;
            int num7;
            switch (clgbase3.trim_mode)
            {
                case 0:
                {
                    int num3 = clgbase3.trim_1kotei_mode;
                    if (num3 == 0)
                    {
                        if (clgbase3.trim_1size_type == 0)
                        {
                            clgbase3.trim_width = clgbase3.trim_1width;
                            clgbase3.trim_height = clgbase3.trim_1height;
                        }
                        else
                        {
                            num7 = clgbase3.trim_1width;
                            int num35 = this.width * num7;
                            float num36 = num35 * 0.01f;
                            int num37 = num35 / 0x64;
                            if (num36 > num37)
                            {
                                num37++;
                            }
                            clgbase3.trim_width = num37;
                            num7 = clgbase3.trim_1height;
                            int num38 = this.height * num7;
                            float num39 = num38 * 0.01f;
                            int num40 = num38 / 0x64;
                            if (num39 > num40)
                            {
                                num40++;
                            }
                            clgbase3.trim_height = num40;
                        }
                    }
                    else
                    {
                        int num4;
                        int num5;
                        if (clgbase3.trim_1size_type == 0)
                        {
                            num4 = clgbase3.trim_1width;
                            num5 = clgbase3.trim_1height;
                        }
                        else
                        {
                            num7 = clgbase3.trim_1width;
                            int num9 = this.width * num7;
                            float num8 = num9 * 0.01f;
                            int num = num9 / 0x64;
                            if (num8 > num)
                            {
                                num++;
                            }
                            num4 = num;
                            num7 = clgbase3.trim_1height;
                            int num10 = this.height * num7;
                            float num11 = num10 * 0.01f;
                            int num2 = num10 / 0x64;
                            if (num11 > num2)
                            {
                                num2++;
                            }
                            num5 = num2;
                        }
                        if (num3 == 1)
                        {
                            int width = this.width;
                            float num12 = ((float) num4) / ((float) width);
                            int height = this.height;
                            float num13 = ((float) num5) / ((float) height);
                            // The shorter side keeps at least one pixel, e.g. a 16x1 strip fitted to
                            // 4x4 becomes 4x1.
                            if (num12 > num13)
                            {
                                num4 = Math.Max(1, (width * num5) / height);
                            }
                            else
                            {
                                num5 = Math.Max(1, (height * num4) / width);
                            }
                        }
                        else if (num3 == 2)
                        {
                            int num17 = this.width;
                            float num18 = ((float) num4) / ((float) num17);
                            int num19 = this.height;
                            float num20 = ((float) num5) / ((float) num19);
                            if (num18 > num20)
                            {
                                num5 = (num19 * num4) / num17;
                            }
                            else
                            {
                                num4 = (num17 * num5) / num19;
                            }
                        }
                        clgbase3.trim_width = num4;
                        clgbase3.trim_height = num5;
                    }
                    switch (clgbase3.trim_1w_style)
                    {
                        case 0:
                            clgbase3.trim_left = 0;
                            break;

                        case 1:
                            clgbase3.trim_left = (clgbase3.trim_width - this.width) / 2;
                            break;

                        case 2:
                            clgbase3.trim_left = clgbase3.trim_width - this.width;
                            break;
                    }
                    switch (clgbase3.trim_1h_style)
                    {
                        case 0:
                            clgbase3.trim_top = 0;
                            break;

                        case 1:
                            clgbase3.trim_top = (clgbase3.trim_height - this.height) / 2;
                            break;

                        case 2:
                            clgbase3.trim_top = clgbase3.trim_height - this.height;
                            break;
                    }
                    break;
                }
                case 1:
                {
                    int left = clgbase3.trim_2left;
                    clgbase3.trim_left = left;
                    int top = clgbase3.trim_2top;
                    clgbase3.trim_top = top;
                    clgbase3.trim_width = ((clgbase3.trim_2right + this.width) + left);
                    clgbase3.trim_height = ((clgbase3.trim_2bottom + this.height) + top);
                    break;
                }
                case 2:
                {
                    int num22 = clgbase3.trim_3mode;
                    int num23;
                    int num24;
                    if (num22 < 4)
                    {
                        int num33 = 2 << num22;
                        int num34 = num33 - 1;
                        num23 = ((this.width + num34) / num33) * num33;
                        num24 = ((this.height + num34) / num33) * num33;
                    }
                    else
                    {
                        int num27 = 2 << (num22 - 4);
                        num23 = (this.width / num27) * num27;
                        num24 = (this.height / num27) * num27;
                        int num28 = (num23 != 0) ? num23 : num27;
                        num23 = num28;
                        int num29 = (num24 != 0) ? num24 : num27;
                        num24 = num29;
                    }
                    clgbase3.trim_top = 0;
                    clgbase3.trim_left = 0;
                    clgbase3.trim_width = num23;
                    clgbase3.trim_height = num24;
                    break;
                }
                case 3:
                {
                    int num30 = clgbase3.trim_4size;
                    num7 = this.width * num30;
                    float num15 = num7 * 0.01f;
                    int num16 = num7 / 0x64;
                    if (num15 > num16)
                    {
                        num16++;
                    }
                    num7 = this.height * num30;
                    float num31 = num7 * 0.01f;
                    int num17 = num7 / 0x64;
                    if (num31 > num17)
                    {
                        num17++;
                    }
                    int num19 = 1;
                    if (num16 > 1)
                    {
                        do
                        {
                            num19 = num19 << 1;
                        }
                        while (num16 > num19);
                    }
                    int numInit5 = num19;
                    int num21 = 1;
                    if (num17 > 1)
                    {
                        do
                        {
                            num21 = num21 << 1;
                        }
                        while (num17 > num21);
                    }
                    int numInit6 = num21;
                    if (clgbase3.trim_4mode != 0)
                    {
                        if (num19 < num21)
                        {
                            numInit5 = num21;
                        }
                        else
                        {
                            numInit6 = num19;
                        }
                    }
                    clgbase3.trim_top = 0;
                    clgbase3.trim_left = 0;
                    clgbase3.trim_width = numInit5;
                    clgbase3.trim_height = numInit6;
                    break;
                }
            }
        }

        public unsafe void image_triming(int img_left, int img_top, int new_w, int new_h)
        {
            if (this.image_type == IMGTYP.ARGB)
            {
                uint backColor = clgbase.CLG.back_color;
                uint* numPtr = (uint*) Module1.malloc((uint) ((new_w * new_h) * 4));
                for (int i = 0; i < new_h; i++)
                {
                    int num2 = i - img_top;
                    for (int j = 0; j < new_w; j++)
                    {
                        int num11 = j - img_left;
                        if ((num11 >= 0) && (num11 < this.width) && (num2 >= 0) && (num2 < this.height))
                        {
                            numPtr[(i * new_w) + j] = this.argb_buff[(num2 * this.width) + num11];
                        }
                        else
                        {
                            numPtr[(i * new_w) + j] = backColor;
                        }
                    }
                }
                Module1.free((void*) this.argb_buff);
                this.argb_buff = numPtr;
            }
            else
            {
                int* numPtr4 = (int*) Module1.malloc((uint) ((new_w * new_h) * 4));
                for (int i = 0; i < new_h; i++)
                {
                    int num9 = i - img_top;
                    for (int j = 0; j < new_w; j++)
                    {
                        int num11 = j - img_left;
                        if ((num11 >= 0) && (num11 < this.width) && (num9 >= 0) && (num9 < this.height))
                        {
                            numPtr4[(i * new_w) + j] = this.index_buff[(num9 * this.width) + num11];
                        }
                        else
                        {
                            numPtr4[(i * new_w) + j] = 0;
                        }
                    }
                }
                Module1.free((void*) this.index_buff);
                this.index_buff = numPtr4;
            }
            this.width = new_w;
            this.height = new_h;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool flag)
        {
            if (flag == true)
            {
                this.image_delete();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
