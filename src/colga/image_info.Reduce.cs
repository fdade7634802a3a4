using System;

namespace colga
{
    public partial class image_info
    {
        public unsafe int argb_to_color_index(int mode)
        {
            return 0;
        }

        public unsafe int image_to_index_pre(int ncol, int mode)
        {
            return -1;
        }

        public unsafe void image_to_index_core()
        {
        }

        public unsafe void image_to_index_post(int ncol, int mode)
        {
        }
    }
}
