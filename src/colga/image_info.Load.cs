using System;
using System.Drawing;
using System.IO;

namespace colga
{
    public partial class image_info
    {
        private unsafe int file_load_png(FileStream fs)
        {
            return -1;
        }

        private unsafe int file_load_bmp(FileStream fs)
        {
            return -1;
        }

        private unsafe int file_load_tga(FileStream fs)
        {
            return -1;
        }

        private unsafe int file_load_dds(FileStream fs)
        {
            return -1;
        }

        private unsafe int file_load_pvr(FileStream fs)
        {
            return -1;
        }

        private unsafe void image_create(System.Drawing.Image img)
        {
        }
    }
}
