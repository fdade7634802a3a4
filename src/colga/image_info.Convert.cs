/*
 * Converts an image_info in place. color_one_calc applies one colour mode, either to every ARGB
 * pixel or to every palette entry. Mode 5 converts the image to ARGB and spreads colour into
 * transparent pixels, and mode 7 moves the target colour to palette entry 0. is_nuki decides
 * target colours from the CLG settings. image_scaling resizes by nearest index for kept palettes
 * and otherwise by a two-pass filter built by scaling_weight. In both cases it swaps in a
 * Module1.malloc buffer and frees the old one.
 */
using System;

namespace colga
{
    public partial class image_info
    {
        // 透過対象色: the environment settings choose which tests count; idx is the palette entry (-1 for ARGB).
        // nuki_range is the largest difference allowed in each of R, G and B.
        private static bool is_nuki(uint col, int idx)
        {
            // The alpha-0 and entry-0 tests come first, so they match even when nuki_flg_color is
            // 0.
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
            // Shifts 0, 8 and 16 compare B, G and R, and alpha is ignored. With nuki_color
            // 0xFFFF00FF and range 8, 0x80F804FA gives the differences -5, 4 and -7, so it
            // matches.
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
            // Rounded integer luma: for pure red, (255 * 299 + 500) / 1000 = 76.
            uint luma = (((((col >> 16) & 0xFF) * 299) + (((col >> 8) & 0xFF) * 587)) + ((col & 0xFF) * 114) + 500) / 1000;
            switch (mode)
            {
                case 0:
                    // Brightness becomes alpha: white gets 255 and black gets 0, and the RGB is
                    // unchanged.
                    return ((luma << 24) | (col & 0xFFFFFF));
                case 1:
                    return (col | 0xFF000000);
                case 2:
                    // Target colours keep their RGB but get alpha 0.
                    return is_nuki(col, idx) ? (col & 0xFFFFFF) : col;
                case 3:
                    // Grey with the alpha kept: opaque red becomes 0xFF4C4C4C.
                    return (((col & 0xFF000000) | (luma << 16)) | (luma << 8)) | luma;
                case 4:
                    // Only the RGB is inverted.
                    return (col ^ 0xFFFFFF);
                case 6:
                    return is_nuki(col, idx) ? clgbase.CLG.back_color : col;
            }
            // Mode 5, mode 7 and unknown modes leave the colour as it is.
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
                // Mode 7 does nothing to ARGB images, which have no palette entry 0.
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
                // Only the entries change and index_buff is untouched, so pixels follow their
                // entry. Passing j lets the entry-0 test match, while ARGB pixels pass -1.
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
            // The lowest matching entry wins.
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
            // The counts swap along with the colours, so each count stays with its colour.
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
                // With target 5, pixels of index 5 become 0, those of index 0 become 5, and the
                // rest are unchanged.
                idx = (idx == target) ? 0 : ((idx == 0) ? target : idx);
                // Any further matching entry stays in the palette, but its pixels and counts move
                // to entry 0.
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
            // A pixel is marked filled when it is queued, so each pixel enters the queue at most
            // once and npix slots suffice.
            int[] queue = new int[npix];
            bool[] filled = new bool[npix];
            int tail = 0;
            for (int i = 0; i < npix; i++)
            {
                // Every pixel with nonzero alpha is a seed and keeps its colour. If all pixels
                // have alpha 0, nothing changes.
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
                    // The row test stops left and right steps from wrapping: with width 4, pixel
                    // 4's left neighbour 3 is on row 0 and is skipped.
                    if ((next < 0) || (next >= npix) || ((k >= 2) && ((next / width) != (cur / width))) || filled[next])
                    {
                        continue;
                    }
                    filled[next] = true;
                    // Breadth-first order gives the fewest steps; on a tie, the neighbour dequeued
                    // first wins.
                    this.argb_buff[next] = this.argb_buff[cur] & 0xFFFFFF;
                    queue[tail++] = next;
                }
            }
        }

        // Weights along one axis: bilinear when enlarging, area average when reducing.
        private static double[][] scaling_weight(int src, int dst, int[] first)
        {
            // first[i] receives the leftmost source index for output i, and the weights of each
            // output sum to 1.
            double[][] weights = new double[dst][];
            for (int i = 0; i < dst; i++)
            {
                if (dst >= src)
                {
                    // Pixel centres are matched. For src 2 and dst 4, i = 1 gives pos 0.25 and the
                    // weights {0.75, 0.25}; i = 3 gives 1.25, clamped to 1, so {0, 1}.
                    double pos = Math.Min(Math.Max((((i + 0.5) * src) / dst) - 0.5, 0.0), (double) (src - 1));
                    // The cap at src - 2 keeps first + 1 in range, and a one-pixel source gets the
                    // single weight 1.
                    first[i] = Math.Min((int) pos, Math.Max(src - 2, 0));
                    double frac = pos - first[i];
                    weights[i] = (src > 1) ? new double[] { 1.0 - frac, frac } : new double[] { 1.0 };
                }
                else
                {
                    // Output i covers the source span [i * src / dst, (i + 1) * src / dst). For
                    // src 3 and dst 2, output 0 weights pixel 0 by 1/1.5 and pixel 1 by 0.5/1.5.
                    double start = (((double) i) * src) / dst;
                    double end = (((double) (i + 1)) * src) / dst;
                    first[i] = (int) start;
                    int stop = Math.Min((int) Math.Ceiling(end), src);
                    weights[i] = new double[stop - first[i]];
                    for (int j = first[i]; j < stop; j++)
                    {
                        weights[i][j - first[i]] = (Math.Min(end, (double) (j + 1)) - Math.Max(start, (double) j)) / (end - start);
                    }
                }
            }
            return weights;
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
                int* idx = (int*) Module1.malloc((uint) ((new_w * new_h) * 4));
                for (int i = 0; i < new_h; i++)
                {
                    // The output row's centre is mapped to a source row: for height 3 and new_h 2,
                    // rows 0 and 1 read source rows 0 and 2.
                    int sy = (((i * 2) + 1) * height) / (new_h * 2);
                    for (int j = 0; j < new_w; j++)
                    {
                        idx[(i * new_w) + j] = this.index_buff[(sy * width) + ((((j * 2) + 1) * width) / (new_w * 2))];
                    }
                }
                Module1.free((void*) this.index_buff);
                this.index_buff = idx;
            }
            else
            {
                int[] first = new int[new_w];
                int[] firstY = new int[new_h];
                double[][] weightX = scaling_weight(width, new_w, first);
                double[][] weightY = scaling_weight(height, new_h, firstY);
                // These are the horizontally filtered source rows as doubles, four channels per
                // pixel, with channel 0 being blue. The second pass filters them vertically.
                double[] horiz = new double[(new_w * height) * 4];
                for (int k = 0; k < height; k++)
                {
                    for (int m = 0; m < new_w; m++)
                    {
                        for (int n = 0; n < weightX[m].Length; n++)
                        {
                            uint c = this.argb_buff[((k * width) + first[m]) + n];
                            for (int ch = 0; ch < 4; ch++)
                            {
                                horiz[(((k * new_w) + m) * 4) + ch] += weightX[m][n] * ((c >> (ch * 8)) & 0xFF);
                            }
                        }
                    }
                }
                uint* argb = (uint*) Module1.malloc((uint) ((new_w * new_h) * 4));
                for (int y = 0; y < new_h; y++)
                {
                    for (int x = 0; x < new_w; x++)
                    {
                        uint pixel = 0;
                        for (int ch = 0; ch < 4; ch++)
                        {
                            // Starting at 0.5 rounds the truncation, and Min clamps to 255; alpha
                            // is averaged like the other channels.
                            double sum = 0.5;
                            for (int n = 0; n < weightY[y].Length; n++)
                            {
                                sum += weightY[y][n] * horiz[((((firstY[y] + n) * new_w) + x) * 4) + ch];
                            }
                            pixel |= ((uint) Math.Min((int) sum, 0xFF)) << (ch * 8);
                        }
                        argb[(y * new_w) + x] = pixel;
                    }
                }
                Module1.free((void*) this.argb_buff);
                this.argb_buff = argb;
            }
            // The size is updated last because both passes read the old width and height.
            this.width = new_w;
            this.height = new_h;
        }
    }
}
