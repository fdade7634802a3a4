using System;
using System.IO;

namespace colga
{
    public partial class image_info
    {
        private unsafe void file_save_bmp(string filename)
        {
        }

        private unsafe void file_save_png(string filename)
        {
        }

        private unsafe void file_save_tga(string filename)
        {
        }

        private unsafe void file_save_dds(string filename)
        {
        }

        private unsafe void file_save_pvr(string filename)
        {
        }
    }
}
