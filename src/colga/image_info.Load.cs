/*
 * Decodes PNG, BMP, TGA, DDS and PVR files, or an already loaded System.Drawing image, into the
 * instance's unmanaged pixel buffers. Each file loader checks its header and returns -1 on
 * anything it does not take. Otherwise it calls image_alloc to set the size, type and buffers,
 * fills either argb_buff (one 0xAARRGGBB uint per pixel, top row first) or index_buff plus the
 * color palette, then ends with image_load_end and returns 0. The BMP, TGA, DDS and PVR loaders
 * read the whole file through read_all and decode it with get_le. Their true-colour data goes
 * through mask_to_argb, mostly via masked_pixels_load.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace colga
{
    public partial class image_info
    {
        // A little-endian value of n bytes (1 to 4) at p.
        private static uint get_le(byte[] d, int p, int n)
        {
            // Bytes are folded from the last to the first, so the byte at p ends up lowest: bytes
            // 0x34 0x12 with n 2 give 0x1234.
            uint v = 0;
            for (int i = n - 1; i >= 0; i--)
            {
                v = (v << 8) | d[p + i];
            }
            return v;
        }

        // The whole file from its start; the stream is left at 0 for the next loader.
        private static byte[] read_all(FileStream fs)
        {
            // Rewinding first means earlier reads of fs do not matter.
            fs.Seek(0L, SeekOrigin.Begin);
            byte[] d = new byte[fs.Length];
            int pos = 0;
            while (pos < d.Length)
            {
                // Read may return fewer bytes than asked, so the loop carries on from pos; a
                // return of 0 stops it and leaves the rest of d zero.
                int n = fs.Read(d, pos, d.Length - pos);
                if (n <= 0) break;
                pos += n;
            }
            fs.Seek(0L, SeekOrigin.Begin);
            return d;
        }

        // A zero-terminated name for the C runtime (fopen_s, libpng's version string).
        private static byte[] c_string(string s)
        {
            // The appended \0 becomes a zero byte, so the pinned array can be passed as a C
            // string.
            return Encoding.Default.GetBytes(s + "\0");
        }

        // The channel under mask m scaled to 0-255; none when the mask is empty.
        private static uint mask_to_8bit(uint v, uint m, uint none)
        {
            if (m == 0) return none;
            // s becomes the position of the mask's lowest set bit and max the channel's full
            // value, and the field is scaled with rounding: for m 0x1F and a field of 16, (16 *
            // 255 + 15) / 31 gives 132.
            int s = 0;
            while (((m >> s) & 1) == 0) s++;
            uint max = m >> s;
            return ((((v & m) >> s) * 255) + (max / 2)) / max;
        }

        // Masks in the order r, g, b, a; an empty alpha mask gives opaque pixels.
        private static uint mask_to_argb(uint v, uint[] m)
        {
            // Each channel lands in its ARGB byte; an empty colour mask gives 0 for that channel.
            return (mask_to_8bit(v, m[3], 0xFF) << 24) | (mask_to_8bit(v, m[0], 0) << 16) | (mask_to_8bit(v, m[1], 0) << 8) | mask_to_8bit(v, m[2], 0);
        }

        private unsafe void image_alloc(int w, int h, IMGTYP type, int ncol, IMGFMT fmt)
        {
            // flag 1 marks the image as loaded; argb_to_color_index and image_to_index_pre return
            // early while it is 0.
            this.flag = 1;
            this.width = w;
            this.height = h;
            this.image_type = type;
            this.color_num = ncol;
            this.format = fmt;
            this.is_alpha = 0;
            if (type == IMGTYP.ARGB)
            {
                this.argb_buff = (uint*) Module1.malloc((uint) ((w * h) * 4));
                return;
            }
            // Indexed images get one int per pixel and a palette of at least 256 entries, so any
            // 8-bit index stays inside it even when ncol is smaller; every entry starts opaque
            // black with a count of 0.
            this.index_buff = (int*) Module1.malloc((uint) ((w * h) * 4));
            int size = (ncol < 0x100) ? 0x100 : ncol;
            this.color = (uint*) Module1.malloc((uint) (size * 4));
            this.color_cnt = (int*) Module1.malloc((uint) (size * 4));
            for (int i = 0; i < size; i++)
            {
                this.color[i] = 0xFF000000;
                this.color_cnt[i] = 0;
            }
        }

        // Counts the palette and sets is_alpha when a pixel or palette entry is not opaque.
        private unsafe void image_load_end()
        {
            // For ARGB images every pixel is checked; for indexed ones only the first color_num
            // palette entries, not the pixels.
            int count = (this.image_type == IMGTYP.ARGB) ? (this.width * this.height) : this.color_num;
            uint* p = (this.image_type == IMGTYP.ARGB) ? this.argb_buff : this.color;
            this.set_color_cnt();
            for (int i = 0; i < count; i++)
            {
                if ((p[i] >> 24) != 0xFF) this.is_alpha = 1;
            }
        }

        // Pixels of ps bytes each, rows pitch bytes apart from pos, decoded through masks.
        private unsafe void masked_pixels_load(byte[] d, int pos, int pitch, int ps, uint[] m, bool bottom_up)
        {
            for (int y = 0; y < this.height; y++)
            {
                // Bottom-up data stores the last image row first, so row y is read from stored row
                // height - 1 - y: for height 4, y 0 reads stored row 3.
                int row = pos + (pitch * (bottom_up ? (this.height - 1 - y) : y));
                for (int x = 0; x < this.width; x++)
                {
                    // Each pixel is ps little-endian bytes at row + x * ps, turned into ARGB by
                    // the masks.
                    this.argb_buff[(y * this.width) + x] = mask_to_argb(get_le(d, row + (x * ps), ps), m);
                }
            }
        }

        private unsafe int file_load_png(FileStream fs)
        {
            // Only the 8 signature bytes are read through fs, and it is rewound afterwards so it
            // is left at 0.
            byte* sig = stackalloc byte[8];
            fs.Seek(0L, SeekOrigin.Begin);
            for (int i = 0; i < 8; i++) sig[i] = (byte) fs.ReadByte();
            fs.Seek(0L, SeekOrigin.Begin);
            if (Module1.png_sig_cmp(sig, 0, 8) != 0) return -1;
            _iobuf* fp;
            fixed (byte* name = c_string(fs.Name), mode = c_string("rb"), ver = c_string("1.6.39"))
            {
                // The decoder opens the file again by name through the C runtime, so fs serves
                // only for the signature check; a failed open returns -1.
                if (Module1.fopen_s(&fp, (sbyte*) name, (sbyte*) mode) != 0) return -1;
                png_struct_def* png = Module1.png_create_read_struct((sbyte*) ver, null, null, null);
                png_info_def* info = Module1.png_create_info_struct(png);
                Module1.png_init_io(png, fp);
                Module1.png_read_info(png, info);
                uint w, h;
                int depth, ctype, interlace, comp, filter;
                Module1.png_get_IHDR(png, info, &w, &h, &depth, &ctype, &interlace, &comp, &filter);
                // libpng takes these transforms after png_read_info and before png_read_image;
                // 16-bit channels drop to 8 bits and packed 1, 2 and 4-bit samples are spread to
                // one byte each.
                Module1.png_set_strip_16(png);
                Module1.png_set_packing(png);
                byte** rows = (byte**) Module1.malloc((uint) (h * sizeof(byte*)));
                byte* pix = null;
                // Colour type 3 is a palette image: it stays indexed, INDEX16 at depths of 4 bits
                // or less and INDEX256 otherwise.
                if (ctype == 3)
                {
                    png_color_struct* pal;
                    int npal = 0, ntrans = 0;
                    byte* trans = null;
                    png_color_16_struct* tc;
                    Module1.png_get_PLTE(png, info, &pal, &npal);
                    Module1.png_get_tRNS(png, info, &trans, &ntrans, &tc);
                    this.image_alloc((int) w, (int) h, (depth <= 4) ? IMGTYP.INDEX16 : IMGTYP.INDEX256, npal, IMGFMT.PNG);
                    for (int i = 0; i < npal; i++)
                    {
                        // Entries at or past ntrans get alpha 0xFF.
                        uint a = (i < ntrans) ? trans[i] : 0xFFu;
                        this.color[i] = (a << 24) | ((uint) pal[i].red << 16) | ((uint) pal[i].green << 8) | pal[i].blue;
                    }
                    // libpng writes the one-byte indices into this temporary block through rows, w
                    // bytes per row; they are widened into index_buff after the read.
                    pix = (byte*) Module1.malloc(w * h);
                    for (int y = 0; y < h; y++) rows[y] = pix + (y * w);
                }
                else
                {
                    // Everything else becomes 8-bit BGRA, which is ARGB in a little-endian uint.
                    Module1.png_set_expand(png);
                    Module1.png_set_gray_to_rgb(png);
                    // Expand first turns palette, low-depth grey and tRNS data into full channels;
                    // the filler then adds an opaque fourth byte after the colour bytes where
                    // there is no alpha.
                    Module1.png_set_filler(png, 0xFF, 1);
                    Module1.png_set_bgr(png);
                    this.image_alloc((int) w, (int) h, IMGTYP.ARGB, 0, IMGFMT.PNG);
                    // Rows point straight into argb_buff, w uints apart, so the decoder fills the
                    // image in place.
                    for (int y = 0; y < h; y++) rows[y] = (byte*) (this.argb_buff + (y * w));
                }
                Module1.png_read_image(png, rows);
                // The read structures, the C file and the row table are released before pix is
                // copied out; pix stays valid until its own free.
                Module1.png_destroy_read_struct(&png, &info, null);
                Module1.fclose(fp);
                Module1.free(rows);
                if (pix != null)
                {
                    for (int i = 0; i < (w * h); i++) this.index_buff[i] = pix[i];
                    Module1.free(pix);
                }
            }
            this.image_load_end();
            return 0;
        }

        private unsafe int file_load_bmp(FileStream fs)
        {
            byte[] d = read_all(fs);
            // The file must be at least 54 bytes, begin with BM and have an info header of 40
            // bytes or more.
            if ((d.Length < 54) || (d[0] != 'B') || (d[1] != 'M') || (get_le(d, 14, 4) < 40)) return -1;
            int hsize = (int) get_le(d, 14, 4);
            int w = (int) get_le(d, 18, 4);
            int h = (int) get_le(d, 22, 4);
            int bits = (int) get_le(d, 28, 2);
            int comp = (int) get_le(d, 30, 4);
            int pos = (int) get_le(d, 10, 4);
            // A negative height is a top-down bitmap.
            bool bottom_up = h > 0;
            h = Math.Abs(h);
            // Rows are padded to whole 32-bit words: w 3 at 24 bits gives (72 + 31) / 32 * 4 = 12
            // bytes.
            int pitch = (((w * bits) + 31) / 32) * 4;
            if (bits <= 8)
            {
                // Indexed data is taken only at 1, 4 or 8 bits and uncompressed.
                if (((bits != 1) && (bits != 4) && (bits != 8)) || (comp != 0)) return -1;
                // The colours-used count at offset 46 sizes the palette, with 0 meaning 2 to the
                // power bits. The palette follows the info header at 14 + hsize in 4-byte entries,
                // of which 3 bytes are read as 0x00RRGGBB and made opaque.
                int ncol = (int) get_le(d, 46, 4);
                if (ncol == 0) ncol = 1 << bits;
                this.image_alloc(w, h, (bits == 8) ? IMGTYP.INDEX256 : IMGTYP.INDEX16, ncol, IMGFMT.BMP);
                for (int i = 0; i < ncol; i++)
                {
                    this.color[i] = get_le(d, 14 + hsize + (i * 4), 3) | 0xFF000000;
                }
                for (int y = 0; y < h; y++)
                {
                    int row = pos + (pitch * (bottom_up ? (h - 1 - y) : y));
                    for (int x = 0; x < w; x++)
                    {
                        // Pixels are packed from the high bits of each byte: at 4 bits x 0 shifts
                        // by 4 (high nibble) and x 1 by 0 (low nibble) of the same byte.
                        int b = d[row + ((x * bits) / 8)];
                        this.index_buff[(y * w) + x] = (b >> ((8 - bits) - ((x * bits) % 8))) & ((1 << bits) - 1);
                    }
                }
                this.image_load_end();
                return 0;
            }
            uint[] m;
            // Bit-field compression (3) takes its masks from right after a 40-byte header, reading
            // the alpha mask only when the header is at least 56 bytes. Uncompressed 16-bit uses
            // 5-5-5 masks and 24 or 32-bit the byte masks, with alpha only at 32.
            if ((comp == 3) && (bits != 24))
            {
                m = new uint[] { get_le(d, 54, 4), get_le(d, 58, 4), get_le(d, 62, 4), (hsize >= 56) ? get_le(d, 66, 4) : 0 };
            }
            else if ((comp == 0) && (bits == 16))
            {
                m = new uint[] { 0x7C00, 0x3E0, 0x1F, 0 };
            }
            else if ((comp == 0) && ((bits == 24) || (bits == 32)))
            {
                m = new uint[] { 0xFF0000, 0xFF00, 0xFF, (bits == 32) ? 0xFF000000 : 0 };
            }
            else
            {
                return -1;
            }
            this.image_alloc(w, h, IMGTYP.ARGB, 0, IMGFMT.BMP);
            // Bytes per pixel are bits / 8, so 16, 24 and 32-bit pixels read 2, 3 and 4 bytes.
            this.masked_pixels_load(d, pos, pitch, bits / 8, m, bottom_up);
            // Most 32-bit BMPs leave the fourth byte 0: with no alpha anywhere they are opaque.
            uint all = 0;
            for (int i = 0; i < (w * h); i++) all |= this.argb_buff[i];
            for (int i = 0; (i < (w * h)) && ((all >> 24) == 0); i++) this.argb_buff[i] |= 0xFF000000;
            this.image_load_end();
            return 0;
        }

        // TGA masks for pixels or colour-map entries of the given bits; the descriptor's
        // attribute bits say whether 16 and 32-bit data carry alpha.
        private static uint[] tga_masks(int bits, int desc)
        {
            // The low four descriptor bits give the attribute bit count; 8-bit data is grey,
            // copied into red, green and blue, and 15-bit data has no alpha bit.
            bool alpha = (desc & 15) != 0;
            if (bits == 8) return new uint[] { 0xFF, 0xFF, 0xFF, 0 };
            if (bits <= 16) return new uint[] { 0x7C00, 0x3E0, 0x1F, ((bits == 16) && alpha) ? 0x8000u : 0 };
            return new uint[] { 0xFF0000, 0xFF00, 0xFF, ((bits == 32) && alpha) ? 0xFF000000 : 0 };
        }

        private unsafe int file_load_tga(FileStream fs)
        {
            byte[] d = read_all(fs);
            if (d.Length < 18) return -1;
            // d[0] is the ID length, d[1] the colour-map type and d[2] the image type, followed by
            // the map's first entry, length and entry bits; width, height, pixel bits and
            // descriptor sit at 12, 14, 16 and 17.
            int cmap = d[1], kind = d[2] & 7, cfirst = (int) get_le(d, 3, 2), clen = (int) get_le(d, 5, 2), cbits = d[7];
            int w = (int) get_le(d, 12, 2), h = (int) get_le(d, 14, 2), bits = d[16], desc = d[17];
            // Types 1-3 (colour-mapped, true colour, grey) and 9-11, their RLE forms.
            if ((cmap > 1) || (kind < 1) || (kind > 3) || ((d[2] & ~0xB) != 0) || (w == 0) || (h == 0)) return -1;
            // Colour-mapped images need a map and 8-bit indices; the others take 8, 15, 16, 24 or
            // 32 bits.
            if ((kind == 1) ? ((cmap != 1) || (bits != 8)) : ((bits != 8) && (bits != 15) && (bits != 16) && (bits != 24) && (bits != 32))) return -1;
            // ps and cs are whole bytes per pixel and per map entry, so 15 bits take 2.
            int ps = (bits + 7) / 8, cs = (cbits + 7) / 8;
            // Pixel data starts after the 18-byte header, the ID field and the colour map.
            int pos = 18 + d[0] + ((cmap == 1) ? (clen * cs) : 0);
            byte[] px = new byte[(w * h) * ps];
            if ((d[2] & 8) != 0)
            {
                // RLE packets: the high bit repeats one pixel, otherwise raw pixels follow.
                int o = 0;
                while (o < px.Length)
                {
                    int c = d[pos++];
                    // A packet covers (c & 0x7F) + 1 pixels: 0x82 repeats the next ps bytes 3
                    // times and moves pos past them once, while 0x02 copies 3 separate pixels;
                    // output stops at px.Length even in mid-packet.
                    for (int i = 0; (i <= (c & 0x7F)) && (o < px.Length); i++)
                    {
                        for (int k = 0; k < ps; k++) px[o++] = d[pos + k];
                        if ((c & 0x80) == 0) pos += ps;
                    }
                    if ((c & 0x80) != 0) pos += ps;
                }
            }
            else
            {
                Array.Copy(d, pos, px, 0, px.Length);
            }
            // Descriptor bit 5 clear means the first stored row is the bottom one.
            bool bottom_up = (desc & 0x20) == 0;
            if (kind == 1)
            {
                // The palette spans up to the map's last entry, so entries below cfirst keep
                // image_alloc's opaque black; 16 entries or fewer give INDEX16.
                int ncol = cfirst + clen;
                this.image_alloc(w, h, (ncol <= 16) ? IMGTYP.INDEX16 : IMGTYP.INDEX256, ncol, IMGFMT.TGA);
                uint[] m = tga_masks(cbits, desc);
                for (int i = 0; i < clen; i++)
                {
                    // Map entries are read from the start of the map, right after the ID field,
                    // and decoded like pixels of cbits bits.
                    this.color[cfirst + i] = mask_to_argb(get_le(d, 18 + d[0] + (i * cs), cs), m);
                }
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        // px is flipped row by row for bottom-up data, as in masked_pixels_load.
                        this.index_buff[(y * w) + x] = px[(w * (bottom_up ? (h - 1 - y) : y)) + x];
                    }
                }
            }
            else
            {
                this.image_alloc(w, h, IMGTYP.ARGB, 0, IMGFMT.TGA);
                // 16-bit grey is a grey byte, then an alpha byte.
                this.masked_pixels_load(px, 0, w * ps, ps, ((kind == 3) && (bits == 16)) ? new uint[] { 0xFF, 0xFF, 0xFF, 0xFF00 } : tga_masks(bits, desc), bottom_up);
            }
            this.image_load_end();
            return 0;
        }

        private unsafe int file_load_dds(FileStream fs)
        {
            byte[] d = read_all(fs);
            // The file needs a full 128-byte prefix, the expected 4-byte tag and a header size of
            // 124.
            if ((d.Length < 128) || (get_le(d, 0, 4) != 0x20534444) || (get_le(d, 4, 4) != 124)) return -1;
            uint pf = get_le(d, 80, 4);
            int bits = (int) get_le(d, 88, 4);
            // Only uncompressed RGB surfaces (no FourCC).
            if (((pf & 0x40) == 0) || ((pf & 4) != 0) || ((bits != 16) && (bits != 24) && (bits != 32))) return -1;
            // Height comes before width in the header.
            int w = (int) get_le(d, 16, 4), h = (int) get_le(d, 12, 4);
            // Channel masks come from offsets 92 to 104; the alpha mask counts only when bit 0 of
            // the pixel-format flags is set, and otherwise pixels are opaque.
            uint[] m = new uint[] { get_le(d, 92, 4), get_le(d, 96, 4), get_le(d, 100, 4), ((pf & 1) != 0) ? get_le(d, 104, 4) : 0 };
            this.image_alloc(w, h, IMGTYP.ARGB, 0, IMGFMT.DDS);
            // Pixels follow the 128 bytes of tag and header, top row first, each row rounded up to
            // whole bytes: w 5 at 24 bits gives 15.
            this.masked_pixels_load(d, 128, ((w * bits) + 7) / 8, bits / 8, m, false);
            this.image_load_end();
            return 0;
        }

        // Masks of the legacy PVR pixel types that PVRFMT names, by type number, for headers
        // that leave the masks empty.
        private static readonly uint[][] pvr_type_masks = new uint[][] {
            new uint[] { 0xF00, 0xF0, 0xF, 0xF000 }, new uint[] { 0x7C00, 0x3E0, 0x1F, 0x8000 },
            new uint[] { 0xF800, 0x7E0, 0x1F, 0 }, null, null, new uint[] { 0xFF0000, 0xFF00, 0xFF, 0xFF000000 } };

        private unsafe int file_load_pvr(FileStream fs)
        {
            byte[] d = read_all(fs);
            // Both header forms are at least 52 bytes.
            if (d.Length < 52) return -1;
            int w, h, bits, pos;
            uint[] m;
            if ((get_le(d, 0, 4) == 52) && (get_le(d, 44, 4) == 0x21525650))
            {
                // Legacy header: masks beside the pixel type in the low byte of the flags.
                h = (int) get_le(d, 4, 4);
                w = (int) get_le(d, 8, 4);
                bits = (int) get_le(d, 24, 4);
                m = new uint[] { get_le(d, 28, 4), get_le(d, 32, 4), get_le(d, 36, 4), get_le(d, 40, 4) };
                // Types 0, 1, 2 and 5 have table masks (4-4-4-4, 1-5-5-5, 5-6-5 and 8-8-8-8); 3, 4
                // and any type past the table leave m null, and the file is refused below.
                int type = d[16];
                if ((m[0] | m[1] | m[2]) == 0) m = (type < pvr_type_masks.Length) ? pvr_type_masks[type] : null;
                pos = 52;
            }
            else if (get_le(d, 0, 4) == 0x03525650)
            {
                // Version 3: four channel names, then their bit counts; 0 counts mean compressed.
                // Byte-sized channels lie in memory in the order named, packed ones from the top bit.
                h = (int) get_le(d, 24, 4);
                w = (int) get_le(d, 28, 4);
                // bits is the sum of the four counts, so data with counts of 0 fails the 16, 24 or
                // 32-bit check below.
                bits = d[12] + d[13] + d[14] + d[15];
                m = new uint[4];
                int s = 0;
                // bytes is true when every count is 0 or 8.
                bool bytes = ((d[12] | d[13] | d[14] | d[15]) & ~8) == 0;
                for (int i = 0; i < 4; i++)
                {
                    int n = d[12 + i];
                    // Names r, g, b with counts 5, 6, 5, 0 are packed, so bits is 16 and the
                    // shifts are 11, 5 and 0, giving 0xF800, 0x7E0 and 0x1F; b, g, r, a at 8 each
                    // give blue 0xFF and alpha 0xFF000000.
                    int sh = bytes ? s : (bits - s - n);
                    int c = "rgba".IndexOf((char) d[8 + i]);
                    // Empty channels and those not named r, g, b or a get no mask; the long shift
                    // lets a 32-bit channel build its full mask.
                    if ((n != 0) && (c >= 0)) m[c] = (uint) (((1L << n) - 1) << sh);
                    s += n;
                }
                // Pixel data follows the 52-byte header and the metadata whose size is stored at
                // 48.
                pos = 52 + (int) get_le(d, 48, 4);
            }
            else
            {
                return -1;
            }
            if ((m == null) || ((bits != 16) && (bits != 24) && (bits != 32))) return -1;
            this.image_alloc(w, h, IMGTYP.ARGB, 0, IMGFMT.PVR);
            // Rows are top first and exactly w * bits / 8 bytes long.
            this.masked_pixels_load(d, pos, (w * bits) / 8, bits / 8, m, false);
            this.image_load_end();
            return 0;
        }

        private unsafe void image_create(System.Drawing.Image img)
        {
            // A bitmap is read as it is: drawing it into a copy would lose the colour of
            // transparent pixels.
            Bitmap bitmap = (img as Bitmap) ?? new Bitmap(img);
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // With Format32bppArgb each locked row reads as 0xAARRGGBB uints whatever the bitmap's
            // own format, Stride bytes apart.
            BitmapData bd = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            IMGFMT fmt = IMGFMT.UNKNOWN;
            ImageFormat[] raw = new ImageFormat[] { ImageFormat.Bmp, ImageFormat.Jpeg, ImageFormat.Png, ImageFormat.Tiff, ImageFormat.Gif };
            // fmt is the position of the matching entry in raw cast to IMGFMT, so the order of raw
            // must match IMGFMT's; other formats stay UNKNOWN.
            for (int i = 0; i < raw.Length; i++)
            {
                if (img.RawFormat.Equals(raw[i])) fmt = (IMGFMT) i;
            }
            this.image_alloc(bitmap.Width, bitmap.Height, IMGTYP.ARGB, 0, fmt);
            for (int y = 0; y < this.height; y++)
            {
                uint* src = (uint*) ((byte*) bd.Scan0.ToPointer() + (bd.Stride * y));
                for (int x = 0; x < this.width; x++) this.argb_buff[(y * this.width) + x] = src[x];
            }
            bitmap.UnlockBits(bd);
            // Only a Bitmap made here is disposed; the caller's image stays open.
            if (bitmap != img) bitmap.Dispose();
            this.image_load_end();
        }
    }
}
