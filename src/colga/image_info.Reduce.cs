/*
 * Reduces an image to a palette of at most ncol colours by merging similar colours.
 * argb_to_color_index gathers the distinct colours with their pixel counts. image_to_index_pre
 * turns each colour into a group held in Module1's shared state. Each image_to_index_core call is
 * one merge pass that widens merge_distance for the next. image_to_index_post builds the palette
 * from the groups, remaps or dithers the pixels and frees the groups. The three image_to_index
 * steps share Module1.color_groups, its counts and merge_distance, so they run in that order on
 * one image at a time.
 */
using System;
using System.Collections.Generic;

namespace colga
{
    public partial class image_info
    {
        // 4x4 ordered dither thresholds (dither_type 2).
        private static readonly byte[] bayer4 = new byte[] { 0, 8, 2, 10, 12, 4, 14, 6, 3, 11, 1, 9, 15, 7, 13, 5 };

        /// <summary>
        /// Gathers the image's distinct colours: color holds them (at least 256 entries),
        /// color_cnt their pixel counts and index_buff each pixel's entry. argb_buff is freed but
        /// the type stays, so an ARGB image can be rebuilt by image_to_argb. Returns the number.
        /// </summary>
        public unsafe int argb_to_color_index(int mode)
        {
            if (this.flag == 0)
            {
                return 0;
            }
            int npix = this.width * this.height;
            // Colours get indices in order of first appearance: pixels A, B, A give entries 0, 1,
            // 0 and counts 2 and 1.
            Dictionary<uint, int> colors = new Dictionary<uint, int>();
            // The scan ends before free_buffers runs, so the old buffers are still in place while
            // every pixel is read.
            int* idx = (int*) Module1.malloc((uint) (npix * 4));
            for (int i = 0; i < npix; i++)
            {
                uint c = this.get_pos_color(i);
                int k;
                if (!colors.TryGetValue(c, out k))
                {
                    k = colors.Count;
                    colors.Add(c, k);
                }
                idx[i] = k;
            }
            int n = colors.Count;
            // The palette has at least 256 entries; unused ones are 0 with a count of 0.
            int size = Math.Max(n, 0x100);
            uint* col = (uint*) Module1.malloc((uint) (size * 4));
            int* cnt = (int*) Module1.malloc((uint) (size * 4));
            for (int i = 0; i < size; i++)
            {
                col[i] = 0;
                cnt[i] = 0;
            }
            foreach (KeyValuePair<uint, int> pair in colors)
            {
                col[pair.Value] = pair.Key;
            }
            for (int i = 0; i < npix; i++)
            {
                cnt[idx[i]]++;
            }
            this.free_buffers();
            this.index_buff = idx;
            this.color = col;
            this.color_cnt = cnt;
            return n;
        }

        /// <summary>
        /// One group per distinct colour in Module1.color_groups; with transparency_mode 1 the
        /// alpha-0 colours form one locked group that sorts first (max_g -1) and never merges. Sets
        /// color_groups_left, color_groups_target (ncol) and the first merge_distance. Negative
        /// when there is nothing to reduce.
        /// </summary>
        public unsafe int image_to_index_pre(int ncol, int mode)
        {
            int n = this.color_num;
            if (this.flag == 0 || this.color == null || n <= 0 || ncol < 2 || ncol > 0x100)
            {
                return -1;
            }
            // groups has room for every colour; k counts the groups actually made.
            colorgroup* groups = (colorgroup*) Module1.malloc((uint) (n * 0x30));
            bool lockTrans = clgbase.CLG.transparency_mode == 1;
            int k = 0;
            int tr = -1;
            for (int i = 0; i < n; i++)
            {
                uint c = this.color[i];
                // The group is written at slot k before the test, so a merged transparent colour's
                // slot is overwritten by the next colour.
                set_group(groups + k, c, this.color_cnt[i]);
                if (lockTrans && (c >> 24) == 0)
                {
                    if (tr >= 0)
                    {
                        // Later alpha-0 colours fold into the first one's group and get no slot:
                        // colours X, T1, T2, Y (T at alpha 0) give groups X, T1 (locked), Y and k
                        // 3.
                        Module1.merge_colorgroup(this, groups, tr, k);
                        continue;
                    }
                    tr = k;
                    groups[k].locked = 1;
                }
                k++;
            }
            if (tr >= 0)
            {
                // max_g holds the second converted value from set_group; -1 there is what sorts
                // the locked group first.
                groups[tr].max_g = -1f;
            }
            Module1.color_groups = groups;
            Module1.color_groups_cnt = k;
            Module1.color_groups_left = k;
            Module1.color_groups_target = ncol;
            // The first pass merges within distance 1.
            Module1.merge_distance = 1f;
            return 0;
        }

        /// <summary>
        /// One merge pass: sorts the groups with Module1.compare_colorgroup, merges every later
        /// group within merge_distance of each group (the luma order ends the scan), stops once
        /// color_groups_target groups are left, then widens merge_distance.
        /// </summary>
        public unsafe void image_to_index_core()
        {
            sort_groups(Module1.color_groups, Module1.color_groups_cnt);
            // After the sort only the first color_groups_left entries take part in this pass.
            Module1.color_groups_cnt = Module1.color_groups_left;
            int n = Module1.color_groups_cnt;
            colorgroup* groups = Module1.color_groups;
            for (int i = 0; i < n && Module1.color_groups_left > Module1.color_groups_target; i++)
            {
                if (groups[i].cnt == 0)
                {
                    continue;
                }
                for (int j = i + 1; j < n; j++)
                {
                    if (groups[j].cnt == 0)
                    {
                        continue;
                    }
                    // A negative result ends the scan for group i, and the inner loop also stops
                    // once the target is met, so no extra merge happens.
                    if (this.diff_and_set_min_color2(this, i, j) < 0 || Module1.color_groups_left <= Module1.color_groups_target)
                    {
                        break;
                    }
                }
            }
            // Each pass widens the distance by a quarter: 1, 1.25, 1.5625 and so on.
            Module1.merge_distance *= 1.25f;
        }

        /// <summary>
        /// Makes the palette from the groups' mean colours (the locked transparent group first)
        /// and maps every pixel to its nearest entry, with no dither (0), error diffusion (1) or
        /// ordered dither (2) as strong as dither_level (percent). The image becomes INDEX16 when
        /// ncol is 16 or fewer, INDEX256 otherwise.
        /// </summary>
        public unsafe void image_to_index_post(int ncol, int mode)
        {
            sort_groups(Module1.color_groups, Module1.color_groups_cnt);
            int k = Module1.color_groups_left;
            int size = Math.Max(k, 0x100);
            uint* pal = (uint*) Module1.malloc((uint) (size * 4));
            int* pcnt = (int*) Module1.malloc((uint) (size * 4));
            // pw holds the four converted floats of each palette entry, in the form nearest
            // compares.
            float* pw = (float*) Module1.malloc((uint) (k * 16));
            int locked = -1;
            for (int g = 0; g < size; g++)
            {
                pal[g] = 0;
                pcnt[g] = 0;
                if (g < k)
                {
                    colorgroup* gr = Module1.color_groups + g;
                    // Mean channels are rounded by adding 0.5 before the cast: a mean of 127.6
                    // becomes 128.
                    pal[g] = ((uint) (gr->ave_a + 0.5f) << 24) | ((uint) (gr->ave_r + 0.5f) << 16) | ((uint) (gr->ave_g + 0.5f) << 8) | (uint) (gr->ave_b + 0.5f);
                    Module1.argb_to_wxyz_work(pal[g], pw + (g * 4));
                    if (gr->locked != 0)
                    {
                        locked = g;
                    }
                }
            }
            int n = this.color_num;
            float* cw = (float*) Module1.malloc((uint) (n * 16));
            for (int i = 0; i < n; i++)
            {
                Module1.argb_to_wxyz_work(this.color[i], cw + (i * 4));
            }
            int dither = clgbase.CLG.dither_type;
            float level = clgbase.CLG.dither_level * 0.01f;
            int w = this.width;
            int npix = w * this.height;
            // Without dither each original colour is mapped once and pixels are remapped through
            // map, so the calls to nearest grow with colours, not pixels.
            if (dither == 0)
            {
                int* map = (int*) Module1.malloc((uint) (n * 4));
                for (int i = 0; i < n; i++)
                {
                    // Alpha-0 colours go to the locked entry, which nearest skips for all others,
                    // so no visible colour maps to it.
                    map[i] = (locked >= 0 && (this.color[i] >> 24) == 0) ? locked : nearest(cw + (i * 4), pw, k, locked);
                }
                for (int p = 0; p < npix; p++)
                {
                    this.index_buff[p] = map[this.index_buff[p]];
                }
                Module1.free((void*) map);
            }
            else
            {
                // Error rows for this line and the next, four floats per pixel, one spare each side.
                float* err = (float*) Module1.malloc((uint) ((w + 2) * 32));
                for (int i = 0; i < (w + 2) * 8; i++)
                {
                    err[i] = 0f;
                }
                float* v = stackalloc float[4];
                for (int y = 0; y < this.height; y++)
                {
                    float* cur = err + ((y & 1) * (w + 2) * 4);
                    float* nxt = err + (((y + 1) & 1) * (w + 2) * 4);
                    for (int i = 0; i < (w + 2) * 4; i++)
                    {
                        nxt[i] = 0f;
                    }
                    for (int x = 0; x < w; x++)
                    {
                        int p = (y * w) + x;
                        int s = this.index_buff[p];
                        // Transparent pixels take the locked entry and neither receive nor pass on
                        // error.
                        if (locked >= 0 && (this.color[s] >> 24) == 0)
                        {
                            this.index_buff[p] = locked;
                            continue;
                        }
                        // Pixel x sits at slot x + 1, so the spare slots catch error sent past
                        // either edge.
                        float* e = cur + ((x + 1) * 4);
                        for (int ch = 0; ch < 4; ch++)
                        {
                            v[ch] = cw[(s * 4) + ch] + e[ch];
                        }
                        if (dither == 2)
                        {
                            // The threshold is centred and added to the second channel only: at
                            // level 1 it runs from (0 - 7.5) * 4 = -30 to (15 - 7.5) * 4 = 30, and
                            // in this mode no error is spread.
                            v[1] += (bayer4[((y & 3) * 4) + (x & 3)] - 7.5f) * 4f * level;
                        }
                        int q = nearest(v, pw, k, locked);
                        this.index_buff[p] = q;
                        if (dither == 1)
                        {
                            for (int ch = 0; ch < 4; ch++)
                            {
                                // The error is split in sixteenths, 7 to the right, 3 below left,
                                // 5 below and 1 below right, and scaled by level: at 100 percent
                                // the whole error moves on.
                                float d = (v[ch] - pw[(q * 4) + ch]) * level * 0.0625f;
                                e[ch + 4] += d * 7f;
                                nxt[(x * 4) + ch] += d * 3f;
                                nxt[((x + 1) * 4) + ch] += d * 5f;
                                nxt[((x + 2) * 4) + ch] += d;
                            }
                        }
                    }
                }
                Module1.free((void*) err);
            }
            for (int p = 0; p < npix; p++)
            {
                // Counts come from the final indices, dithered or not.
                pcnt[this.index_buff[p]]++;
            }
            // index_buff is set aside and nulled so free_buffers leaves it alone, then put back
            // with the new palette.
            int* idx = this.index_buff;
            this.index_buff = null;
            this.free_buffers();
            Module1.free((void*) cw);
            Module1.free((void*) pw);
            Module1.free((void*) Module1.color_groups);
            Module1.color_groups = null;
            this.index_buff = idx;
            this.color = pal;
            this.color_cnt = pcnt;
            this.color_num = k;
            // The type follows ncol, not the number of entries left.
            this.image_type = (ncol <= 0x10) ? IMGTYP.INDEX16 : IMGTYP.INDEX256;
            this.flag = 1;
        }

        private unsafe void free_buffers()
        {
            // Pointers are nulled after freeing so a later call does not free them again.
            Module1.free((void*) this.argb_buff);
            Module1.free((void*) this.index_buff);
            Module1.free((void*) this.color);
            Module1.free((void*) this.color_cnt);
            this.argb_buff = null;
            this.index_buff = null;
            this.color = null;
            this.color_cnt = null;
        }

        private static unsafe void set_group(colorgroup* g, uint c, int cnt)
        {
            // max_a, max_g, max_b and max_r take the four converted values in that order, while
            // the ave fields start at the colour's own 8-bit channels.
            float* wxyz = stackalloc float[4];
            Module1.argb_to_wxyz_work(c, wxyz);
            g->locked = 0;
            g->max_a = wxyz[0];
            g->max_g = wxyz[1];
            g->max_b = wxyz[2];
            g->max_r = wxyz[3];
            g->ave_a = c >> 24;
            g->ave_r = (c >> 16) & 0xFF;
            g->ave_g = (c >> 8) & 0xFF;
            g->ave_b = c & 0xFF;
            g->cnt = cnt;
        }

        private static unsafe void sort_groups(colorgroup* g, int n)
        {
            // The groups are copied to a managed array for Array.Sort and back; that sort is not
            // stable, so groups that compare equal may swap places.
            colorgroup[] a = new colorgroup[n];
            for (int i = 0; i < n; i++)
            {
                a[i] = g[i];
            }
            Array.Sort(a, (x, y) => Module1.compare_colorgroup(&x, &y));
            for (int i = 0; i < n; i++)
            {
                g[i] = a[i];
            }
        }

        // The palette entry closest to v (alpha, luma, Cb, Cr), leaving out entry skip.
        private static unsafe int nearest(float* v, float* pw, int k, int skip)
        {
            int best = 0;
            float min = float.MaxValue;
            for (int g = 0; g < k; g++)
            {
                float* p = pw + (g * 4);
                float d0 = v[0] - p[0];
                float d1 = v[1] - p[1];
                float d2 = v[2] - p[2];
                float d3 = v[3] - p[3];
                float d = (d0 * d0) + (d1 * d1) + (d2 * d2) + (d3 * d3);
                // The strict < keeps the lowest index on ties; if every entry is skipped, as when
                // k is 1 and that entry is skip, 0 is still returned.
                if (d < min && g != skip)
                {
                    min = d;
                    best = g;
                }
            }
            return best;
        }
    }
}
