/*
 * Writes an image_info to disk as BMP, PNG, TGA, DDS or PVR. BMP, TGA, DDS and PVR are built field
 * by field with a BinaryWriter, while PNG goes through native libpng calls on a C file handle.
 * BMP, TGA and PNG read argb_buff for ARGB images, and index_buff plus the color palette for the
 * others. DDS and PVR instead read every pixel through get_pos_color and repack its channels under
 * masks chosen by a global format setting. mask_from_8bit and masked_pixels_save serve only those
 * two formats, and write_all emits runs of 32-bit header fields.
 */
using System;
using System.IO;

namespace colga
{
    public partial class image_info
    {
        // An 8-bit channel scaled into mask m.
        private static uint mask_from_8bit(uint c, uint m)
        {
            // A zero mask drops the channel, and it also keeps the shift search below from looping
            // forever.
            if (m == 0) return 0;
            // s becomes the position of the mask's lowest set bit; for example, 0x7E0 gives s = 5.
            int s = 0;
            while (((m >> s) & 1) == 0) s++;
            // max is the largest value the field can hold, so 0x7E0 gives 63.
            uint max = m >> s;
            // Rescales 0..255 to 0..max with rounding, then shifts the result into place. For
            // example, c = 200 under 0x7E0 gives (200 * 63 + 127) / 255 = 49, which becomes 0x620.
            return (((c * max) + 127) / 255) << s;
        }

        // Every pixel, top row first, as a little-endian value of bits 16 or 32 under masks
        // r, g, b, a.
        private unsafe void masked_pixels_save(BinaryWriter bw, int bits, uint[] m)
        {
            // The pixels are walked in linear order, so rows come out top first, unlike the BMP
            // writer.
            for (int i = 0; i < (this.width * this.height); i++)
            {
                uint c = this.get_pos_color(i);
                // Bits 16-23, 8-15 and 0-7 and the top byte of the colour are taken as red, green,
                // blue and alpha, each scaled into its own mask and then ORed together.
                uint v = mask_from_8bit((c >> 16) & 0xFF, m[0]) | mask_from_8bit((c >> 8) & 0xFF, m[1]) | mask_from_8bit(c & 0xFF, m[2]) | mask_from_8bit(c >> 24, m[3]);
                // A 16-bit format keeps only the low half, which holds every mask in the 16-bit
                // table entries.
                if (bits == 16) bw.Write((ushort) v);
                else bw.Write(v);
            }
        }

        /// <summary>
        /// Writes each value as four little-endian bytes, which is how every header below lays out
        /// its fields.
        /// </summary>
        private static void write_all(BinaryWriter bw, uint[] v)
        {
            for (int i = 0; i < v.Length; i++) bw.Write(v[i]);
        }

        // ARGB as 32-bit (alpha in the fourth byte), INDEX256 as 8-bit and the 16-colour type
        // as 4-bit, with color_num palette entries; rows bottom-up.
        private unsafe void file_save_bmp(string filename)
        {
            // Any type other than ARGB or INDEX256 is written as the 16-colour type, at 4 bits.
            int bits = (this.image_type == IMGTYP.ARGB) ? 32 : ((this.image_type == IMGTYP.INDEX256) ? 8 : 4);
            int ncol = (this.image_type == IMGTYP.ARGB) ? 0 : this.color_num;
            // Each row is padded up to a multiple of 4 bytes. For example, width 5 at 4 bits is 20
            // bits, rounded up to 32, so the pitch is 4; at 8 bits the pitch is 8.
            int pitch = (((this.width * bits) + 31) / 32) * 4;
            // Pixel data starts after the 14-byte file header, the 40-byte info header and 4 bytes
            // for each palette entry.
            int pos = 54 + (ncol * 4);
            using (BinaryWriter bw = new BinaryWriter(File.Create(filename)))
            {
                // After the two-byte signature come the file size, both reserved words as one
                // zero, the pixel offset, the info header size, the width and a positive height,
                // which marks the rows as bottom-up.
                bw.Write((ushort) 0x4D42);
                write_all(bw, new uint[] { (uint) (pos + (pitch * this.height)), 0, (uint) pos, 40, (uint) this.width, (uint) this.height });
                bw.Write((ushort) 1);
                bw.Write((ushort) bits);
                // These are no compression, the image size, the two resolution fields and the
                // palette counts.
                write_all(bw, new uint[] { 0, (uint) (pitch * this.height), 2835, 2835, (uint) ncol, (uint) ncol });
                // Each entry is written as the low three bytes of the colour plus a cleared alpha
                // byte.
                for (int i = 0; i < ncol; i++) bw.Write(this.color[i] & 0xFFFFFF);
                byte[] row = new byte[pitch];
                for (int y = this.height - 1; y >= 0; y--)
                {
                    // Clearing keeps the padding bytes zero and gives the 4-bit case a clean byte
                    // to OR nibbles into.
                    Array.Clear(row, 0, pitch);
                    for (int x = 0; x < this.width; x++)
                    {
                        // p reads the source top-down while rows are written bottom-up. In 4-bit
                        // rows the even x fills the high nibble of byte x / 2 and the odd x fills
                        // the low nibble.
                        int p = (y * this.width) + x;
                        if (bits == 32) BitConverter.GetBytes(this.argb_buff[p]).CopyTo(row, x * 4);
                        else if (bits == 8) row[x] = (byte) this.index_buff[p];
                        else row[x / 2] |= (byte) (this.index_buff[p] << (((x & 1) == 0) ? 4 : 0));
                    }
                    bw.Write(row);
                }
            }
        }

        private unsafe void file_save_png(string filename)
        {
            _iobuf* fp;
            // The file name, the mode and the version string are pinned as C strings, and every
            // pointer into them is used only inside this block.
            fixed (byte* name = c_string(filename), mode = c_string("wb"), ver = c_string("1.6.39"))
            {
                // A failed open throws before any libpng structure is made.
                if (Module1.fopen_s(&fp, (sbyte*) name, (sbyte*) mode) != 0) throw new IOException(filename);
                png_struct_def* png = Module1.png_create_write_struct((sbyte*) ver, null, null, null);
                png_info_def* info = Module1.png_create_info_struct(png);
                Module1.png_init_io(png, fp);
                uint w = (uint) this.width, h = (uint) this.height;
                // Holds one row pointer for each line; the branch below fills it and
                // png_write_image reads it.
                byte** rows = (byte**) Module1.malloc((uint) (h * sizeof(byte*)));
                byte* pix = null;
                if (this.image_type == IMGTYP.ARGB)
                {
                    // RGBA; png_set_bgr takes the rows as the little-endian uints of argb_buff.
                    Module1.png_set_IHDR(png, info, w, h, 8, 6, 0, 0, 0);
                    Module1.png_write_info(png, info);
                    Module1.png_set_bgr(png);
                    // For ARGB the rows point straight into argb_buff, w uints apart, so no pixels
                    // are copied.
                    for (int y = 0; y < h; y++) rows[y] = (byte*) (this.argb_buff + (y * w));
                }
                else
                {
                    // Paletted: 8-bit or 4-bit, the palette's alpha in tRNS up to the last
                    // entry that is not opaque.
                    png_color_struct* pal = stackalloc png_color_struct[0x100];
                    byte* trans = stackalloc byte[0x100];
                    // Only the first ntrans alphas are written; for example, alphas FF, 80, FF
                    // give ntrans = 2.
                    int ntrans = 0;
                    for (int i = 0; i < this.color_num; i++)
                    {
                        uint c = this.color[i];
                        pal[i].red = (byte) (c >> 16);
                        pal[i].green = (byte) (c >> 8);
                        pal[i].blue = (byte) c;
                        trans[i] = (byte) (c >> 24);
                        if (trans[i] != 0xFF) ntrans = i + 1;
                    }
                    // Colour type 3 is paletted, at 8 or 4 bits per index.
                    Module1.png_set_IHDR(png, info, w, h, (this.image_type == IMGTYP.INDEX256) ? 8 : 4, 3, 0, 0, 0);
                    Module1.png_set_PLTE(png, info, pal, this.color_num);
                    if (ntrans > 0) Module1.png_set_tRNS(png, info, trans, ntrans, null);
                    Module1.png_write_info(png, info);
                    // Packing lets each row hold one index per byte even at 4 bits.
                    Module1.png_set_packing(png);
                    // Each index is narrowed to a byte in a w * h buffer, so only its low 8 bits
                    // are kept.
                    pix = (byte*) Module1.malloc(w * h);
                    for (int i = 0; i < (w * h); i++) pix[i] = (byte) this.index_buff[i];
                    for (int y = 0; y < h; y++) rows[y] = pix + (y * w);
                }
                // The rows are written, then the end of the stream, then libpng's state is freed
                // before the file is closed and the buffers are released.
                Module1.png_write_image(png, rows);
                Module1.png_write_end(png, info);
                Module1.png_destroy_write_struct(&png, &info);
                Module1.fclose(fp);
                Module1.free(rows);
                if (pix != null) Module1.free(pix);
            }
        }

        // Uncompressed, top-left origin: ARGB as 32-bit true colour, paletted images as 8-bit
        // indexes into a colour map of color_num 32-bit entries.
        private unsafe void file_save_tga(string filename)
        {
            // Every type other than ARGB, including the 16-colour type, is written as 8-bit
            // indexes.
            bool pal = this.image_type != IMGTYP.ARGB;
            int ncol = pal ? this.color_num : 0;
            using (BinaryWriter bw = new BinaryWriter(File.Create(filename)))
            {
                // The header bytes are an empty ID, a colour-map flag, image type 1
                // (colour-mapped) or 2 (true colour), map start 0, the map length as low byte then
                // high byte, an entry size of 32, and zero x and y origins.
                bw.Write(new byte[] { 0, (byte) (pal ? 1 : 0), (byte) (pal ? 1 : 2), 0, 0, (byte) ncol, (byte) (ncol >> 8), (byte) (pal ? 32 : 0), 0, 0, 0, 0 });
                bw.Write((ushort) this.width);
                bw.Write((ushort) this.height);
                // The descriptor 0x28 sets bit 5, which makes rows top-down, and its low bits give
                // 8 alpha bits.
                bw.Write(new byte[] { (byte) (pal ? 8 : 32), 0x28 });
                for (int i = 0; i < ncol; i++) bw.Write(this.color[i]);
                // Pixels follow in linear order with no row padding, which matches the top-down
                // descriptor.
                for (int i = 0; i < (this.width * this.height); i++)
                {
                    if (pal) bw.Write((byte) this.index_buff[i]);
                    else bw.Write(this.argb_buff[i]);
                }
            }
        }

        // Masks r, g, b, a of the DDSFMT and PVRFMT formats.
        private static readonly uint[][] dds_masks = new uint[][] {
            new uint[] { 0xFF0000, 0xFF00, 0xFF, 0xFF000000 }, new uint[] { 0xFF0000, 0xFF00, 0xFF, 0 },
            new uint[] { 0x7C00, 0x3E0, 0x1F, 0x8000 }, new uint[] { 0xF00, 0xF0, 0xF, 0xF000 }, new uint[] { 0xF800, 0x7E0, 0x1F, 0 } };
        /// <summary>
        /// PVR format index 0 to 3 selects the 8888, 4444, 1555 and 565 masks.
        /// </summary>
        private static readonly uint[][] pvr_masks = new uint[][] { dds_masks[0], dds_masks[3], dds_masks[2], dds_masks[4] };

        // Uncompressed in clgbase.dds_format: a 124-byte header (caps, height, width, pitch,
        // pixel format) after "DDS ".
        private unsafe void file_save_dds(string filename)
        {
            // The configured format indexes dds_masks directly, so its value must lie between 0
            // and 4.
            int fmt = (int) clgbase.CLG.dds_format;
            uint[] m = dds_masks[fmt];
            // Formats numbered up to X8R8G8B8 are written at 32 bits and all the others at 16.
            int bits = (fmt <= (int) DDSFMT.X8R8G8B8) ? 32 : 16;
            using (BinaryWriter bw = new BinaryWriter(File.Create(filename)))
            {
                // The magic is followed by the header size, flags, height, width, bytes per row
                // (width 10 at 16 bits gives 20), then zero depth and mipmap count.
                write_all(bw, new uint[] { 0x20534444, 124, 0x100F, (uint) this.height, (uint) this.width, (uint) ((this.width * bits) / 8), 0, 0 });
                write_all(bw, new uint[11]);
                // These are the pixel-format size 32, flags with the alpha bit set only when an
                // alpha mask exists, no four-character code, the bit count and the four masks,
                // then the caps word and four zero words, which make 124 bytes with the words
                // above.
                write_all(bw, new uint[] { 32, (m[3] != 0) ? 0x41u : 0x40u, 0, (uint) bits, m[0], m[1], m[2], m[3], 0x1000, 0, 0, 0, 0 });
                this.masked_pixels_save(bw, bits, m);
            }
        }

        // Legacy (version 2) PVR header with the pixel type of clgbase.pvr_format: ARGB_8888 (5),
        // ARGB_4444 (0), ARGB_1555 (1) or RGB_565 (2), and its masks; 0x8000 marks alpha.
        private unsafe void file_save_pvr(string filename)
        {
            int fmt = (int) clgbase.CLG.pvr_format;
            uint[] m = pvr_masks[fmt];
            // Maps the format index to the pixel type number stored in the header.
            uint type = new uint[] { 5, 0, 1, 2 }[fmt];
            int bits = (fmt == (int) PVRFMT.ARGB8888) ? 32 : 16;
            using (BinaryWriter bw = new BinaryWriter(File.Create(filename)))
            {
                // The 13 words are the header size 52, height, width, mipmap count 0, type flags,
                // data size in bytes (4 x 4 at 16 bits gives 32), bit count, the four masks, the
                // magic and a surface count of 1.
                write_all(bw, new uint[] { 52, (uint) this.height, (uint) this.width, 0, type | ((m[3] != 0) ? 0x8000u : 0), (uint) (((this.width * this.height) * bits) / 8), (uint) bits, m[0], m[1], m[2], m[3], 0x21525650, 1 });
                this.masked_pixels_save(bw, bits, m);
            }
        }
    }
}
