using System;
using System.Drawing;
using System.Windows.Forms;

namespace colga
{
	public partial class mdichild
	{
		private unsafe void panel2_MouseDown(object sender, MouseEventArgs e)
		{
			if (this.image != null)
			{
				int colpos = -1;
				int pen_width = 0;
				int pen_mode = 0;
				this.check_colpos_type(e.Button, &colpos, &pen_width, &pen_mode);
				// The stroke starts at the pressed point, so pen_draw dabs only that pixel.
				Point pos = this.pen_pos(e.X, e.Y);
				this.pen_sw = (int)e.Button;
				this.pen_x = pos.X;
				this.pen_y = pos.Y;
				this.pen_draw(pos.X, pos.Y, colpos, pen_width, pen_mode);
				this.imageRePaint();
			}
		}
		private unsafe void panel2_MouseMove(object sender, MouseEventArgs e)
		{
			// pen_sw holds the button of the stroke, -1 when no stroke is going on.
			if (this.pen_sw != -1 && this.image != null)
			{
				int colpos = -1;
				int pen_width = 0;
				int pen_mode = 0;
				this.check_colpos_type((MouseButtons)this.pen_sw, &colpos, &pen_width, &pen_mode);
				Point pos = this.pen_pos(e.X, e.Y);
				this.pen_draw(pos.X, pos.Y, colpos, pen_width, pen_mode);
				this.imageRePaint();
			}
		}
		private Point pen_pos(int mx, int my)
		{
			float zoom = clgbase.zoom_table[this.image.zoom_scale_level];
			// panel2 stays at the top-left of the view while panel1 moves by the scroll, so the
			// pixel under the mouse is its distance from panel1's origin divided by the zoom. For
			// example, at zoom 2 with panel1 at -100, mouse x 30 is pixel 65.
			int x = (int)Math.Floor((mx + this.panel2.Left - this.panel1.Left) / zoom);
			int y = (int)Math.Floor((my + this.panel2.Top - this.panel1.Top) / zoom);
			return new Point(x, y);
		}
		private unsafe void pen_draw_sub(int x, int y, int color_pos, int pen_width, int pen_mode)
		{
			image_info img = this.image;
			// pen_width is the index of the width list, so 0 is one pixel. The dab is a square
			// around the point; even widths reach one pixel further right and down.
			int width = pen_width + 1;
			int left = x - (width - 1) / 2;
			int top = y - (width - 1) / 2;
			uint argb = (color_pos == 0) ? mdichild.fpalette.color1_pos_color : mdichild.fpalette.color2_pos_color;
			for (int py = Math.Max(top, 0); py < top + width && py < img.height; py++)
			{
				for (int px = Math.Max(left, 0); px < left + width && px < img.width; px++)
				{
					int pos = py * img.width + px;
					if (img.image_type != IMGTYP.ARGB)
					{
						img.index_buff[pos] = color_pos;
					}
					else if (pen_mode == 1)
					{
						// Mode 1 (RGBのみ) keeps the pixel's alpha.
						img.argb_buff[pos] = (img.argb_buff[pos] & 0xFF000000u) | (argb & 0x00FFFFFFu);
					}
					else
					{
						img.argb_buff[pos] = argb;
					}
				}
			}
		}
	}
}
