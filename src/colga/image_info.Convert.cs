using System;

namespace colga
{
    public partial class image_info
    {
        public unsafe void color_one_calc(int mode)
        {
        }

        public unsafe void image_scaling(int new_w, int new_h)
        {
        }
    }
}
