/*
 * Holds the program's settings and shared state as public fields of one object. The constructor
 * publishes that object through the static CLG, and the palette window and the image code read and
 * write the settings there. The enums name the image kinds, file formats, DDS and PVR pixel
 * layouts and the palette mode. zoom_proc steps zoom_level through zoom_table without leaving it.
 */
using System;
using System.IO;

namespace colga
{
    /// <summary>
    /// The palette window treats ARGB as per-pixel colours in argb_buff, and either index type as a
    /// palette image with color and color_num.
    /// </summary>
    public enum IMGTYP
    {
        ARGB = 0,
        INDEX256 = 1,
        INDEX16 = 2
    }

    // The first eight follow the filter order of the save dialog.
    public enum IMGFMT
    {
        BMP = 0,
        JPEG = 1,
        PNG = 2,
        TIFF = 3,
        GIF = 4,
        TGA = 5,
        DDS = 6,
        PVR = 7,
        BITMAP = 8,
        UNKNOWN = 9,
        CLIPBOARD = 10
    }

    public enum DDSFMT
    {
        A8R8G8B8 = 0,
        X8R8G8B8 = 1,
        A1R5G5B5 = 2,
        A4R4G4B4 = 3,
        R5G6B5 = 4
    }

    public enum PVRFMT
    {
        ARGB8888 = 0,
        ARGB4444 = 1,
        ARGB1555 = 2,
        RGB565 = 3
    }

    public enum PLTTYP_TYPE
    {
        PLTTYP_STANDARD = 0,
        PLTTYP_SUB_RIGHT = 1
    }

    /// <summary>
    /// The application's settings and shared state; the instance that Form1 creates is CLG.
    /// </summary>
    public class clgbase
    {
        /// <summary>
        /// Each construction overwrites this, so it refers to the latest instance and stays null
        /// until one exists.
        /// </summary>
        public static clgbase CLG;

        // Zoom factors of the image windows; level 4 is 1:1.
        public static float[] zoom_table = new float[] { 0.125f, 0.25f, 0.5f, 0.75f, 1f, 2f, 3f, 4f, 6f, 8f, 12f, 16f };

        /// <summary>
        /// Index into zoom_table; the start value 4 selects the 1.0 entry.
        /// </summary>
        public int zoom_level = 4;
        public int grid_mode;
        public int grid_type;
        public int argb_unit;
        /// <summary>
        /// The palette window's display buttons write 0-4 here, so newly opened images start in the
        /// last chosen mode.
        /// </summary>
        public int draw_type;
        public int cursor_zoom;
        public int background_type;
        public int jpeg_compress = 90;
        public DDSFMT dds_format = DDSFMT.A8R8G8B8;
        public PVRFMT pvr_format = PVRFMT.ARGB8888;

        /// <summary>
        /// image_info.is_nuki reads these: only the low 24 bits of nuki_color are compared, and a
        /// nuki_range of 0 demands an exact RGB match.
        /// </summary>
        public uint nuki_color = 0xFFFF00FF;
        public uint nuki_range;
        public int nuki_flg_color = 1;
        public int nuki_flg_alpha0 = 1;
        public int nuki_flg_palette0;
        /// <summary>
        /// color_one mode 6 puts this whole value, alpha included, in place of each target colour.
        /// </summary>
        public uint back_color = 0xFF000000;

        public int target_color = 256;
        public int conv_mode;
        public int dither_type;
        public int dither_level = 50;
        public int transparency_mode;

        /// <summary>
        /// When nonzero, image_scaling keeps a paletted image's indexes; when zero, it converts the
        /// image to ARGB first.
        /// </summary>
        public int trim_palette_reserve;

        public int batch_conv_index;
        public int batch_use_out_folder;
        public string batch_out_folder_name = "";
        public int batch_format_type;
        public int batch_over_write_check = 1;

        public int aviren_option1;
        public int aviren_option2;
        public int aviren_option3;

        public string[] image_last_open_log10 = new string[] { "", "", "", "", "", "", "", "", "", "" };
        public int image_last_open_pos;
        public string image_last_open_file;

        // Trim and scale: the result of trim_calc, and the settings of the trim dialog.
        public int trim_or_scaling;
        public int trim_left;
        public int trim_top;
        public int trim_width;
        public int trim_height;
        public int trim_mode;
        public int trim_1kotei_mode;
        public int trim_1size_type;
        public int trim_1width = 256;
        public int trim_1height = 256;
        public int trim_1w_style;
        public int trim_1h_style;
        public int trim_2left;
        public int trim_2top;
        public int trim_2right;
        public int trim_2bottom;
        public int trim_3mode;
        public int trim_4size = 100;
        public int trim_4mode;

        public clgbase()
        {
            clgbase.CLG = this;
        }

        public string get_clg_app_path()
        {
            return Path.GetDirectoryName(typeof(clgbase).Assembly.Location);
        }

        // 0 zooms in, 1 zooms out; the level stays inside zoom_table.
        public void zoom_proc(int mode)
        {
            if (mode == 0)
            {
                // Zooming in from level 4 gives level 5, which is 2x; at level 11 (16x) it stays
                // at 11.
                this.zoom_level = Math.Min(this.zoom_level + 1, zoom_table.Length - 1);
            }
            else
            {
                // Any mode other than 0 zooms out; at level 0 (0.125) it stays there.
                this.zoom_level = Math.Max(this.zoom_level - 1, 0);
            }
        }
    }
}
