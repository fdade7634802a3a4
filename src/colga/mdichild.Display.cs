using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace colga
{
	public partial class mdichild
	{
		// Grid line colours (ARGB) by grid_type: dark, light, grey.
		private static readonly uint[] grid_color = new uint[] { 0x80000000u, 0x80FFFFFFu, 0xFF808080u };

		/// <summary>
		/// Makes the GL context of a panel: GetDC on its window, a double-buffered 32-bit RGBA
		/// pixel format, then the rendering context. mdichild and aviwindow both use it.
		/// </summary>
		internal unsafe static HGLRC__* gl_context_create(Control panel, out HDC__* dc)
		{
			tagPIXELFORMATDESCRIPTOR pfd = default(tagPIXELFORMATDESCRIPTOR);
			pfd.nSize = (ushort)sizeof(tagPIXELFORMATDESCRIPTOR);
			pfd.nVersion = 1;
			// PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL | PFD_DOUBLEBUFFER, PFD_TYPE_RGBA
			pfd.dwFlags = 37u;
			pfd.iPixelType = 0;
			pfd.cColorBits = 32;
			pfd.cAlphaBits = 8;
			pfd.cDepthBits = 16;
			dc = Module1.GetDC((HWND__*)panel.Handle.ToPointer());
			int format = Module1.ChoosePixelFormat(dc, &pfd);
			Module1.SetPixelFormat(dc, format, &pfd);
			return Module1.wglCreateContext(dc);
		}

		/// <summary>
		/// Draws width x height pixels of a view: the background pattern under the image, the
		/// image zoomed by zoom_table[zoom_level] with its top-left at (left, top) of the view,
		/// blended by alpha, and the grid lines when grid_mode is on and a pixel is over 2 wide.
		/// draw_type: 0 ARGB, 1 RGB opaque, 2 alpha as grey, 3 RGB with only alpha 0 transparent,
		/// 4 RGB as grey. With no image only the empty view is painted. work holds width x height
		/// pixels; bg is allocated here for the pattern.
		/// </summary>
		internal unsafe static void image_draw(HDC__* dc, HGLRC__* rc, int width, int height, image_info img, int zoom_level, int grid_mode, int draw_type, int left, int top, ref uint tex, ref uint* bg, uint* work, ImageList bglist)
		{
			Module1.wglMakeCurrent(dc, rc);
			Module1.glViewport(0, 0, width, height);
			Module1.glMatrixMode(5889u);
			Module1.glLoadIdentity();
			Module1.glOrtho(0.0, (double)width, (double)height, 0.0, -1.0, 1.0);
			Module1.glMatrixMode(5888u);
			Module1.glLoadIdentity();
			Module1.glDisable(2929u);
			Module1.glClearColor(0.827f, 0.827f, 0.827f, 1f);
			Module1.glClearDepth(1.0);
			Module1.glClear(16640u);
			if (img != null && img.flag != 0)
			{
				float zoom = clgbase.zoom_table[zoom_level];
				int imgRight = Math.Min(width, (int)(double)(img.width * zoom) + left);
				int imgBottom = Math.Min(height, (int)(double)(img.height * zoom) + top);
				// The pattern is tiled from the image's top-left corner under the image only.
				Bitmap pattern = (Bitmap)bglist.Images[clgbase.CLG.background_type];
				int pw = pattern.Width;
				int ph = pattern.Height;
				if (bg == null)
				{
					bg = (uint*)Module1.malloc((uint)(pw * ph * 4));
				}
				BitmapData bitmapData = pattern.LockBits(new Rectangle(0, 0, pw, ph), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				for (int y = 0; y < ph; y++)
				{
					uint* src = (uint*)((byte*)bitmapData.Scan0.ToPointer() + y * bitmapData.Stride);
					for (int x = 0; x < pw; x++)
					{
						bg[y * pw + x] = src[x] | 4278190080u;
					}
				}
				pattern.UnlockBits(bitmapData);
				pattern.Dispose();
				if (tex == 0u)
				{
					fixed (uint* texp = &tex)
					{
						Module1.glGenTextures(1, texp);
					}
				}
				Module1.glBindTexture(3553u, tex);
				Module1.glTexParameteri(3553u, 10240u, 9728);
				Module1.glTexParameteri(3553u, 10241u, 9728);
				Module1.glTexParameteri(3553u, 10242u, 10497);
				Module1.glTexParameteri(3553u, 10243u, 10497);
				Module1.glTexImage2D(3553u, 0, 6408, pw, ph, 0, 32993u, 5121u, (void*)bg);
				Module1.glEnable(3553u);
				Module1.glColor4ub(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
				Module1.glBegin(7u);
				Module1.glTexCoord2f((float)(-left) / pw, (float)(-top) / ph);
				Module1.glVertex2f(0f, 0f);
				Module1.glTexCoord2f((float)(imgRight - left) / pw, (float)(-top) / ph);
				Module1.glVertex2f((float)imgRight, 0f);
				Module1.glTexCoord2f((float)(imgRight - left) / pw, (float)(imgBottom - top) / ph);
				Module1.glVertex2f((float)imgRight, (float)imgBottom);
				Module1.glTexCoord2f((float)(-left) / pw, (float)(imgBottom - top) / ph);
				Module1.glVertex2f(0f, (float)imgBottom);
				Module1.glEnd();
				Module1.glDisable(3553u);
				// The view is built bottom row first, as glDrawPixels reads it from the window's
				// bottom-left corner; pixels outside the image stay transparent.
				for (int y = 0; y < height; y++)
				{
					uint* dst = work + (height - 1 - y) * width;
					int sy = (int)((float)(y - top) / zoom);
					for (int x = 0; x < width; x++)
					{
						int sx = (int)((float)(x - left) / zoom);
						if (y >= imgBottom || x >= imgRight || sx >= img.width || sy >= img.height)
						{
							dst[x] = 0u;
							continue;
						}
						uint c = img.get_pos_color(sy * img.width + sx);
						uint a = c >> 24;
						switch (draw_type)
						{
						case 1:
							c |= 4278190080u;
							break;
						case 2:
							c = (a * 65793u) | 4278190080u;
							break;
						case 3:
							c = ((a == 0u) ? 0u : (c | 4278190080u));
							break;
						case 4:
							c = ((((c >> 16) & 255u) * 77u + ((c >> 8) & 255u) * 150u + (c & 255u) * 29u) >> 8) * 65793u | (c & 4278190080u);
							break;
						}
						dst[x] = c;
					}
				}
				Module1.glEnable(3042u);
				Module1.glBlendFunc(770u, 771u);
				Module1.glDrawPixels(width, height, 32993u, 5121u, (void*)work);
				if (grid_mode != 0 && zoom > 2f)
				{
					uint gc = mdichild.grid_color[(uint)clgbase.CLG.grid_type % 3u];
					Module1.glColor4ub((byte)(gc >> 16), (byte)(gc >> 8), (byte)gc, (byte)(gc >> 24));
					Module1.glLineWidth(1f);
					Module1.glBegin(1u);
					for (int i = 1; i < img.width; i++)
					{
						float gx = (float)(int)(double)(i * zoom + left) + 0.5f;
						if (gx > 0f && gx < imgRight)
						{
							Module1.glVertex2f(gx, 0f);
							Module1.glVertex2f(gx, (float)imgBottom);
						}
					}
					for (int j = 1; j < img.height; j++)
					{
						float gy = (float)(int)(double)(j * zoom + top) + 0.5f;
						if (gy > 0f && gy < imgBottom)
						{
							Module1.glVertex2f(0f, gy);
							Module1.glVertex2f((float)imgRight, gy);
						}
					}
					Module1.glEnd();
				}
				Module1.glDisable(3042u);
			}
			Module1.glFlush();
			Module1.SwapBuffers(dc);
		}

		public unsafe void imageRePaint()
		{
			image_info img = this.image;
			if (img != null && this.hRC != null)
			{
				mdichild.image_draw(this.hDC, this.hRC, this.panel2.Width, this.panel2.Height, img, img.zoom_scale_level, img.grid_mode, img.draw_type, this.panel1.Left, this.panel1.Top, ref this.transparent_tex, ref mdichild.bg_image_buf, mdichild.primbuf, mdichild.imageList_backGrpond);
			}
		}

		private unsafe void mdichild_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (this.hRC != null)
			{
				// Deleting the context frees transparent_tex with it.
				Module1.wglMakeCurrent(null, null);
				Module1.wglDeleteContext(this.hRC);
				this.hRC = null;
				this.transparent_tex = 0u;
				// Under Mono panel2's window is already destroyed here; the DC knows its window.
				Module1.ReleaseDC(null, this.hDC);
				this.hDC = null;
			}
			IDisposable disposable = this.image;
			if (disposable != null)
			{
				disposable.Dispose();
			}
			this.image = null;
			IEnumerator enumerator = this.undo_list.GetEnumerator();
			while (enumerator.MoveNext())
			{
				((IDisposable)enumerator.Current).Dispose();
			}
			this.undo_list.Clear();
			this.undo_pos = 0;
		}
	}
}
