using System;

namespace colga
{
    public partial class image_info
    {
        // 透過対象色: the environment settings choose which tests count; idx is the palette entry (-1 for ARGB).
        // nuki_range is the largest difference allowed in each of R, G and B.
        private static bool is_nuki(uint col, int idx)
        {
            clgbase clg = clgbase.CLG;
            if ((clg.nuki_flg_alpha0 != 0) && ((col >> 24) == 0))
            {
                return true;
            }
            if ((clg.nuki_flg_palette0 != 0) && (idx == 0))
            {
                return true;
            }
            if (clg.nuki_flg_color == 0)
            {
                return false;
            }
            for (int shift = 0; shift < 24; shift += 8)
            {
                int diff = ((int) ((col >> shift) & 0xFF)) - ((int) ((clg.nuki_color >> shift) & 0xFF));
                if (Math.Abs(diff) > clg.nuki_range)
                {
                    return false;
                }
            }
            return true;
        }

        // One colour of modes 0-4 and 6; the same for a pixel and for a palette entry.
        private static uint color_one(uint col, int idx, int mode)
        {
            uint luma = (((((col >> 16) & 0xFF) * 299) + (((col >> 8) & 0xFF) * 587)) + ((col & 0xFF) * 114) + 500) / 1000;
            switch (mode)
            {
                case 0:
                    return ((luma << 24) | (col & 0xFFFFFF));
                case 1:
                    return (col | 0xFF000000);
                case 2:
                    return is_nuki(col, idx) ? (col & 0xFFFFFF) : col;
                case 3:
                    return (((col & 0xFF000000) | (luma << 16)) | (luma << 8)) | luma;
                case 4:
                    return (col ^ 0xFFFFFF);
                case 6:
                    return is_nuki(col, idx) ? clgbase.CLG.back_color : col;
            }
            return col;
        }

        public unsafe void color_one_calc(int mode)
        {
            int npix = this.width * this.height;
            if (mode == 5)
            {
                // The fill depends on the pixels' places, so a paletted image becomes ARGB first.
                this.image_to_argb();
                this.border_color();
            }
            else if (this.image_type == IMGTYP.ARGB)
            {
                if (mode != 7)
                {
                    for (int i = 0; i < npix; i++)
                    {
                        this.argb_buff[i] = color_one(this.argb_buff[i], -1, mode);
                    }
                }
            }
            else if (mode == 7)
            {
                this.nuki_to_palette0();
            }
            else
            {
                for (int j = 0; j < this.color_num; j++)
                {
                    this.color[j] = color_one(this.color[j], j, mode);
                }
            }
        }

        // The first target entry changes places with entry 0; the pixels of any other target entry go to 0 too.
        private unsafe void nuki_to_palette0()
        {
            int target = -1;
            for (int i = 0; (i < this.color_num) && (target < 0); i++)
            {
                if (is_nuki(this.color[i], i))
                {
                    target = i;
                }
            }
            if (target < 0)
            {
                return;
            }
            uint col0 = this.color[0];
            this.color[0] = this.color[target];
            this.color[target] = col0;
            int cnt0 = this.color_cnt[0];
            this.color_cnt[0] = this.color_cnt[target];
            this.color_cnt[target] = cnt0;
            int npix = this.width * this.height;
            for (int j = 0; j < npix; j++)
            {
                int idx = this.index_buff[j];
                idx = (idx == target) ? 0 : ((idx == 0) ? target : idx);
                if ((idx != 0) && is_nuki(this.color[idx], idx))
                {
                    this.color_cnt[idx]--;
                    this.color_cnt[0]++;
                    idx = 0;
                }
                this.index_buff[j] = idx;
            }
        }

        // Alpha-0 pixels take the RGB of the nearest pixel with alpha (4-neighbour steps), keeping alpha 0.
        private unsafe void border_color()
        {
            int width = this.width;
            int npix = width * this.height;
            int[] queue = new int[npix];
            bool[] filled = new bool[npix];
            int tail = 0;
            for (int i = 0; i < npix; i++)
            {
                if ((this.argb_buff[i] >> 24) != 0)
                {
                    filled[i] = true;
                    queue[tail++] = i;
                }
            }
            for (int j = 0; j < tail; j++)
            {
                int cur = queue[j];
                for (int k = 0; k < 4; k++)
                {
                    int next = (k == 0) ? (cur - width) : ((k == 1) ? (cur + width) : ((k == 2) ? (cur - 1) : (cur + 1)));
                    if ((next < 0) || (next >= npix) || ((k >= 2) && ((next / width) != (cur / width))) || filled[next])
                    {
                        continue;
                    }
                    filled[next] = true;
                    this.argb_buff[next] = this.argb_buff[cur] & 0xFFFFFF;
                    queue[tail++] = next;
                }
            }
        }

        // Weights along one axis: bilinear when enlarging, area average when reducing.
        private static double[][] scaling_weight(int src, int dst, int[] first)
        {
            double[][] numArray = new double[dst][];
            for (int i = 0; i < dst; i++)
            {
                if (dst >= src)
                {
                    double num = Math.Min(Math.Max((((i + 0.5) * src) / dst) - 0.5, 0.0), (double) (src - 1));
                    first[i] = Math.Min((int) num, Math.Max(src - 2, 0));
                    double num2 = num - first[i];
                    numArray[i] = (src > 1) ? new double[] { 1.0 - num2, num2 } : new double[] { 1.0 };
                }
                else
                {
                    double num3 = (((double) i) * src) / dst;
                    double num4 = (((double) (i + 1)) * src) / dst;
                    first[i] = (int) num3;
                    int num5 = Math.Min((int) Math.Ceiling(num4), src);
                    numArray[i] = new double[num5 - first[i]];
                    for (int j = first[i]; j < num5; j++)
                    {
                        numArray[i][j - first[i]] = (Math.Min(num4, (double) (j + 1)) - Math.Max(num3, (double) j)) / (num4 - num3);
                    }
                }
            }
            return numArray;
        }

        public unsafe void image_scaling(int new_w, int new_h)
        {
            // Without パレットを保持する a paletted image is turned to ARGB and gets the filter.
            if (this.image_type != IMGTYP.ARGB && clgbase.CLG.trim_palette_reserve == 0)
            {
                this.image_to_argb();
            }
            int width = this.width;
            int height = this.height;
            if (this.image_type != IMGTYP.ARGB)
            {
                // With パレットを保持する paletted images keep their indexes: the nearest source pixel.
                int* numPtr = (int*) Module1.malloc((uint) ((new_w * new_h) * 4));
                for (int i = 0; i < new_h; i++)
                {
                    int num = (((i * 2) + 1) * height) / (new_h * 2);
                    for (int j = 0; j < new_w; j++)
                    {
                        numPtr[(i * new_w) + j] = this.index_buff[(num * width) + ((((j * 2) + 1) * width) / (new_w * 2))];
                    }
                }
                Module1.free((void*) this.index_buff);
                this.index_buff = numPtr;
            }
            else
            {
                int[] first = new int[new_w];
                int[] numArray2 = new int[new_h];
                double[][] numArray3 = scaling_weight(width, new_w, first);
                double[][] numArray4 = scaling_weight(height, new_h, numArray2);
                double[] numArray5 = new double[(new_w * height) * 4];
                for (int k = 0; k < height; k++)
                {
                    for (int m = 0; m < new_w; m++)
                    {
                        for (int n = 0; n < numArray3[m].Length; n++)
                        {
                            uint num2 = this.argb_buff[((k * width) + first[m]) + n];
                            for (int num3 = 0; num3 < 4; num3++)
                            {
                                numArray5[(((k * new_w) + m) * 4) + num3] += numArray3[m][n] * ((num2 >> (num3 * 8)) & 0xFF);
                            }
                        }
                    }
                }
                uint* numPtr2 = (uint*) Module1.malloc((uint) ((new_w * new_h) * 4));
                for (int num4 = 0; num4 < new_h; num4++)
                {
                    for (int num5 = 0; num5 < new_w; num5++)
                    {
                        uint num6 = 0;
                        for (int num7 = 0; num7 < 4; num7++)
                        {
                            double num8 = 0.5;
                            for (int num9 = 0; num9 < numArray4[num4].Length; num9++)
                            {
                                num8 += numArray4[num4][num9] * numArray5[((((numArray2[num4] + num9) * new_w) + num5) * 4) + num7];
                            }
                            num6 |= ((uint) Math.Min((int) num8, 0xFF)) << (num7 * 8);
                        }
                        numPtr2[(num4 * new_w) + num5] = num6;
                    }
                }
                Module1.free((void*) this.argb_buff);
                this.argb_buff = numPtr2;
            }
            this.width = new_w;
            this.height = new_h;
        }
    }
}
