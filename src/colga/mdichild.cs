/*
 * An MDI child window that holds one image_info and shows it through an OpenGL context made on
 * panel2, while panel1, sized to the zoomed image, is what the form scrolls. Resizing, zoom
 * changes and panel1 moves all go through imageReSize, which keeps panel1's offset inside the
 * image and sizes panel2 to the visible part. A mouse-up in standard palette mode recounts colours
 * and pushes a copy of the image onto undo_list, and undo and redo copy those snapshots back.
 * Activation syncs the shared static fpalette and lastActive, and saving ends with a fresh
 * snapshot and a cleared edit_change.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace colga
{
	public partial class mdichild : Form
	{
		/// <summary>
		/// Filled by gl_context_create for panel2 and paired with hRC, the context made for that
		/// same panel.
		/// </summary>
		private unsafe HDC__* hDC;
		private unsafe HGLRC__* hRC;
		public image_info image;
		private static unsafe uint* bg_image_buf;
		private static unsafe uint* primbuf;
		public uint transparent_tex;
		/// <summary>
		/// undo_add trims undo_list to at most this many snapshots.
		/// </summary>
		private static int UNDO_MAX = 33;
		/// <summary>
		/// Index 0 holds the newest snapshot and undo_pos is the index of the one matching the
		/// current image, so undo moves to higher indices and redo to lower ones.
		/// </summary>
		private ArrayList undo_list;
		private int undo_pos;
		/// <summary>
		/// Nonzero means unsaved changes. undo_add sets it, DoSaveFile clears it, and FormClosing
		/// checks it.
		/// </summary>
		public int edit_change;
		/// <summary>
		/// Cascades opened windows: a window opened when the count is 2 goes to (36, 36), and the
		/// eleventh wraps back to (12, 12).
		/// </summary>
		private static int start_count;
		public static mdichild lastActive;
		public static formpalette fpalette;
		public static ImageList imageList_backGrpond;
		public int draw_count;
		/// <summary>
		/// pen_sw, pen_x and pen_y are all -1 while no stroke is in progress. pen_draw draws from
		/// (pen_x, pen_y) to the new point.
		/// </summary>
		public int pen_sw;
		public int pen_x;
		public int pen_y;
		public Panel panel1;
		public Panel panel2;
		public SaveFileDialog saveFileDialog1;
		private IContainer components;
		public unsafe mdichild()
		{
			this.InitializeComponent();
			this.undo_list = new ArrayList();
			this.undo_pos = 0;
			this.pen_x = -1;
			this.pen_y = -1;
			this.pen_sw = -1;
			// primbuf is static and sized once for the primary screen at four bytes per pixel.
			if (mdichild.primbuf == null)
			{
				Rectangle bounds = Screen.PrimaryScreen.Bounds;
				mdichild.primbuf = (uint*)Module1.malloc((uint)(bounds.Height * bounds.Width << 2));
			}
			// InitializeComponent must run first, because the context is created on panel2.
			this.hRC = mdichild.gl_context_create(this.panel2, out this.hDC);
		}
		private void DisposeComponents()
		{
			IContainer container = this.components;
			if (container != null)
			{
				container.Dispose();
			}
			// Clears lastActive when it is this window, so colour carry-over never reads a closed
			// window and a window that failed to open leaves the active one as it was.
			if (mdichild.lastActive == this)
			{
				mdichild.lastActive = null;
			}
		}
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(mdichild));
			this.panel1 = new Panel();
			this.panel2 = new Panel();
			this.saveFileDialog1 = new SaveFileDialog();
			base.SuspendLayout();
			this.panel1.BackColor = Color.Transparent;
			this.panel1.BackgroundImageLayout = ImageLayout.None;
			this.panel1.CausesValidation = false;
			this.panel1.Location = new Point(0, 0);
			this.panel1.Margin = new Padding(0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(320, 240);
			this.panel1.TabIndex = 0;
			this.panel1.LocationChanged += this.panel1_LocationChanged;
			this.panel2.BackColor = Color.Transparent;
			this.panel2.BackgroundImageLayout = ImageLayout.None;
			this.panel2.Location = new Point(0, 0);
			this.panel2.Margin = new Padding(0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new Size(320, 240);
			this.panel2.TabIndex = 1;
			this.panel2.Paint += this.panel2_Paint;
			this.panel2.MouseMove += this.panel2_MouseMove;
			this.panel2.MouseDown += this.panel2_MouseDown;
			this.panel2.MouseUp += this.panel2_MouseUp;
			this.saveFileDialog1.DefaultExt = "bmp";
			this.saveFileDialog1.Filter = "ビットマップファイル(bmp)|*.bmp|JPEGファイル(jpg)|*.jpg|PNGファイル(png)|*.png|TIFFファイル(tif)|*.tif|GIFファイル(gif)|*.gif|Targaファイル(tga)|*.tga|DDSファイル(dds)|*.dds|PVRファイル(pvr)|*.pvr";
			this.saveFileDialog1.Title = "イメージ保存";
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			base.AutoScroll = true;
			base.AutoValidate = AutoValidate.EnablePreventFocusChange;
			base.BackColor = Color.LightGray;
			this.BackgroundImageLayout = ImageLayout.None;
			base.ClientSize = new Size(355, 248);
			base.Controls.Add(this.panel2);
			base.Controls.Add(this.panel1);
			base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			base.KeyPreview = true;
			base.MinimumSize = new Size(128, 96);
			base.Name = "mdichild";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.Manual;
			base.Activated += this.mdichild_Activated;
			base.FormClosed += this.mdichild_FormClosed;
			base.FormClosing += this.mdichild_FormClosing;
			base.Resize += this.mdichild_Resize;
			base.ResumeLayout(false);
		}
		/// <summary>
		/// Returns 1 while lastActive is set, which lasts until that window's components are
		/// disposed.
		/// </summary>
		public static int check_mdi()
		{
			return (mdichild.lastActive != null) ? 1 : 0;
		}
		/// <summary>
		/// panel1's offset is clamped between (view - image) and 0. With a 300-pixel-wide view, an
		/// 800-pixel-wide image and left = -600, 300 - (-600) = 900 &gt; 800, so left becomes -500
		/// and the image's right edge lines up with the view's right edge.
		/// </summary>
		public void imageReSize()
		{
			clgbase clg = clgbase.CLG;
			image_info img = this.image;
			if (img != null)
			{
				float zoom = clgbase.zoom_table[img.zoom_scale_level];
				img = this.image;
				int imgWidth = (int)(double)(img.width * zoom);
				int imgHeight = (int)(double)(img.height * zoom);
				int viewWidth;
				int viewHeight;
				if (imgWidth > base.ClientSize.Width)
				{
					viewWidth = base.ClientSize.Width;
				}
				else
				{
					viewWidth = imgWidth;
				}
				if (imgHeight > base.ClientSize.Height)
				{
					viewHeight = base.ClientSize.Height;
				}
				else
				{
					viewHeight = imgHeight;
				}
				// Under Mono the client area still holds the scroll bars; the view is what they leave.
				viewWidth = Math.Min(viewWidth, base.ClientSize.Width - (base.VScroll ? SystemInformation.VerticalScrollBarWidth : 0));
				viewHeight = Math.Min(viewHeight, base.ClientSize.Height - (base.HScroll ? SystemInformation.HorizontalScrollBarHeight : 0));
				int left = this.panel1.Left;
				int top = this.panel1.Top;
				if (viewWidth - left > imgWidth)
				{
					left = viewWidth - imgWidth;
				}
				if (left > 0)
				{
					left = 0;
				}
				if (viewHeight - top > imgHeight)
				{
					top = viewHeight - imgHeight;
				}
				if (top > 0)
				{
					top = 0;
				}
				this.panel1.Location = new Point(left, top);
				Rectangle clientRectangle = base.ClientRectangle;
				Rectangle bounds = base.ClientRectangle;
				// panel2 stays at the client origin and covers only the visible part of the zoomed
				// image.
				this.panel2.Bounds = new Rectangle(bounds.Left, clientRectangle.Top, viewWidth, viewHeight);
			}
		}
		/// <summary>
		/// Returns 0 when the file loaded (flag nonzero and the type known) and -1 otherwise. The
		/// window size follows the zoomed image plus 24 by 48 only when that image is under 800 by
		/// 600, and it uses the global zoom_level, not the image's own.
		/// </summary>
		public int childFileOpen(string filename)
		{
			image_info img = new image_info(filename);
			this.image = img;
			// On failure this.image still holds the failed image_info.
			if (img.flag != 0 && img.image_type != (IMGTYP)(-1))
			{
				base.Left = (mdichild.start_count % 10 + 1) * 12;
				base.Top = (mdichild.start_count % 10 + 1) * 12;
				float zoom = clgbase.zoom_table[clgbase.CLG.zoom_level];
				img = this.image;
				int width = (int)(double)(img.width * zoom);
				int height = (int)(double)(img.height * zoom);
				if (width < 800)
				{
					base.Width = width + 24;
				}
				if (height < 600)
				{
					base.Height = height + 48;
				}
				mdichild.start_count++;
				return 0;
			}
			return -1;
		}
		/// <summary>
		/// Draws a line from (pen_x, pen_y) to (x, y) by calling pen_draw_sub once per step along
		/// the longer axis and rounding the other coordinate by adding 0.5 and truncating. From
		/// (2,1) to (6,3), the slope is 0.5 and the points are (2,1), (3,2), (4,2), (5,3) and
		/// (6,3). A colour index out of range resets the pen state instead.
		/// </summary>
		private void pen_draw(int x, int y, int color_pos, int pen_width, int pen_mode)
		{
			if (color_pos >= 0)
			{
				image_info img = this.image;
				IMGTYP imageType = img.image_type;
				// For type 0 the index is checked against the pixel count, and for other types
				// against color_num.
				if ((int)imageType == 0 || color_pos < img.color_num)
				{
					if ((int)imageType != 0 || color_pos < img.height * img.width)
					{
						int startX = this.pen_x;
						int dx = x - startX;
						int startY = this.pen_y;
						int dy = y - startY;
						// Comparing squares picks the major axis. Ties go to the y branch, where
						// dx = dy = 0 draws the single point.
						if (dx * dx > dy * dy)
						{
							float slope = (float)dy / (float)dx;
							if (dx >= 0)
							{
								for (int px = startX; px <= x; px++)
								{
									this.pen_draw_sub(px, (int)(double)((px - this.pen_x) * slope + this.pen_y + 0.5f), color_pos, pen_width, pen_mode);
								}
							}
							else
							{
								// Walking backward from x still measures from pen_x, so the same
								// pixels are set as in a forward walk.
								for (int px = x; px <= this.pen_x; px++)
								{
									this.pen_draw_sub(px, (int)(double)((px - this.pen_x) * slope + this.pen_y + 0.5f), color_pos, pen_width, pen_mode);
								}
							}
						}
						else
						{
							float slope;
							if (dy == 0)
							{
								slope = 0f;
							}
							else
							{
								slope = (float)dx / (float)dy;
							}
							if (dy >= 0)
							{
								for (int py = startY; py <= y; py++)
								{
									int baseX = this.pen_x;
									int px = (int)(double)((py - this.pen_y) * slope + baseX + 0.5f);
									if (slope == 0f)
									{
										px = baseX;
									}
									this.pen_draw_sub(px, py, color_pos, pen_width, pen_mode);
								}
							}
							else
							{
								for (int py = y; py <= this.pen_y; py++)
								{
									this.pen_draw_sub((int)(double)((py - this.pen_y) * slope + this.pen_x + 0.5f), py, color_pos, pen_width, pen_mode);
								}
							}
						}
						// The end point becomes the start of the next segment.
						this.pen_x = x;
						this.pen_y = y;
						return;
					}
				}
			}
			this.pen_x = -1;
			this.pen_y = -1;
			this.pen_sw = -1;
		}
		/// <summary>
		/// Sizes panel1 to the zoomed image before imageReSize, since the clamping reads panel1's
		/// position against that size.
		/// </summary>
		public void mdichild_zoom_change()
		{
			clgbase clg = clgbase.CLG;
			float zoom = clgbase.zoom_table[this.image.zoom_scale_level];
			image_info img = this.image;
			int width = (int)(double)(img.width * zoom);
			int height = (int)(double)(img.height * zoom);
			this.panel1.Width = width;
			this.panel1.Height = height;
			this.imageReSize();
			this.imageRePaint();
			mdichild.fpalette.info_update();
		}
		/// <summary>
		/// Carries colours between windows. Going from an indexed image to an ARGB one copies the
		/// palette entries at the selected indices into the direct colour slots. Going from ARGB to
		/// indexed clears both selections to -1 and sets fixed default colours.
		/// </summary>
		private unsafe void mdichild_Activated(object sender, EventArgs e)
		{
			clgbase clg = clgbase.CLG;
			if (mdichild.lastActive != null)
			{
				image_info lastImage = mdichild.lastActive.image;
				if (lastImage != null)
				{
					if (lastImage.image_type != IMGTYP.ARGB)
					{
						image_info current = this.image;
						if (current != null && current.image_type == IMGTYP.ARGB)
						{
							int pos1 = mdichild.fpalette.color1_pos;
							if (pos1 >= 0 && pos1 < lastImage.color_num)
							{
								mdichild.fpalette.color1_pos_color = ((uint*)lastImage.color)[pos1];
							}
							int pos2 = mdichild.fpalette.color2_pos;
							if (pos2 >= 0)
							{
								image_info source = mdichild.lastActive.image;
								if (pos2 < source.color_num)
								{
									mdichild.fpalette.color2_pos_color = ((uint*)source.color)[pos2];
								}
							}
						}
					}
					else
					{
						image_info current = this.image;
						if (current != null && current.image_type != IMGTYP.ARGB)
						{
							mdichild.fpalette.color1_pos = -1;
							mdichild.fpalette.color2_pos = -1;
							mdichild.fpalette.color1_pos_color = 4294967295u;
							mdichild.fpalette.color2_pos_color = 4278190080u;
						}
					}
				}
			}
			// draw_type values above 3 all select radioButton10.
			clg.zoom_level = this.image.zoom_scale_level;
			mdichild.lastActive = this;
			int draw_type = this.image.draw_type;
			if (draw_type == 0)
			{
				mdichild.fpalette.radioButton6.Checked = true;
			}
			else if (draw_type == 1)
			{
				mdichild.fpalette.radioButton7.Checked = true;
			}
			else if (draw_type == 2)
			{
				mdichild.fpalette.radioButton8.Checked = true;
			}
			else if (draw_type == 3)
			{
				mdichild.fpalette.radioButton9.Checked = true;
			}
			else
			{
				mdichild.fpalette.radioButton10.Checked = true;
			}
			mdichild.fpalette.info_update();
		}
		/// <summary>
		/// Access violations from the repaint are logged to debug output and do not escape the
		/// paint handler.
		/// </summary>
		private void panel2_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				this.imageRePaint();
			}
			catch (AccessViolationException ex)
			{
				Debug.WriteLine("error" + ex.Message + ex.Source);
			}
		}
		private void mdichild_Resize(object sender, EventArgs e)
		{
			this.imageReSize();
		}
		private void panel1_LocationChanged(object sender, EventArgs e)
		{
			this.imageReSize();
			// The scroll position is reset only when it lies beyond panel1's extent on either
			// axis.
			if (base.AutoScrollPosition.X >= -this.panel1.Width && base.AutoScrollPosition.Y >= -this.panel1.Height)
			{
				return;
			}
			// Mono moves the panels before it stores the new scroll position, so the reset waits
			// until the move that raised this event is over.
			base.BeginInvoke((MethodInvoker)delegate
			{
				this.AutoScrollPosition = new Point(0, 0);
			});
		}
		/// <summary>
		/// Writes through the pointers, and returns without writing for a button other than left or
		/// right in standard mode, or for other palette types, so callers must preset the outputs.
		/// In ARGB images colpos is slot 0 or 1 rather than a palette index, and PLTTYP_SUB_RIGHT
		/// always takes the secondary settings whatever the button.
		/// </summary>
		private unsafe void check_colpos_type(MouseButtons btn, int* colpos, int* pen_width, int* pen_mode)
		{
			PLTTYP_TYPE paletteType = mdichild.fpalette.palette_type;
			bool secondary;
			if (paletteType == PLTTYP_TYPE.PLTTYP_STANDARD)
			{
				if (btn == MouseButtons.Left)
				{
					secondary = false;
				}
				else if (btn == MouseButtons.Right)
				{
					secondary = true;
				}
				else
				{
					return;
				}
			}
			else if (paletteType == PLTTYP_TYPE.PLTTYP_SUB_RIGHT)
			{
				secondary = true;
			}
			else
			{
				return;
			}
			if (!secondary)
			{
				if (this.image.image_type == IMGTYP.ARGB)
				{
					*colpos = 0;
				}
				else
				{
					*colpos = mdichild.fpalette.color1_pos;
				}
				*pen_width = mdichild.fpalette.comboBox1.SelectedIndex;
				*pen_mode = mdichild.fpalette.comboBox3.SelectedIndex;
			}
			else
			{
				if (this.image.image_type == IMGTYP.ARGB)
				{
					*colpos = 1;
				}
				else
				{
					*colpos = mdichild.fpalette.color2_pos;
				}
				*pen_width = mdichild.fpalette.comboBox2.SelectedIndex;
				*pen_mode = mdichild.fpalette.comboBox4.SelectedIndex;
			}
		}
		/// <summary>
		/// Only the standard palette type commits a snapshot, but every mouse-up ends the stroke.
		/// </summary>
		private void panel2_MouseUp(object sender, MouseEventArgs e)
		{
			if (mdichild.fpalette.palette_type == PLTTYP_TYPE.PLTTYP_STANDARD)
			{
				this.image.set_color_cnt();
				mdichild.fpalette.info_update();
				this.undo_add();
			}
			this.pen_x = -1;
			this.pen_y = -1;
			this.pen_sw = -1;
		}
		/// <summary>
		/// Drops the undone snapshots at indices 0 to undo_pos-1, inserts a copy of the current
		/// image at the front, then disposes the oldest ones beyond UNDO_MAX. With 5 entries and
		/// undo_pos 2, two are dropped and the insert brings the list back to 4.
		/// </summary>
		public void undo_add()
		{
			int removed = 0;
			if (0 < this.undo_pos)
			{
				do
				{
					IDisposable entry = (image_info)this.undo_list[0];
					if (entry != null)
					{
						entry.Dispose();
					}
					this.undo_list.RemoveAt(0);
					removed++;
				}
				while (removed < this.undo_pos);
			}
			this.undo_pos = 0;
			this.undo_list.Insert(0, new image_info(this.image));
			while (this.undo_list.Count > mdichild.UNDO_MAX)
			{
				IDisposable entry = (image_info)this.undo_list[this.undo_list.Count - 1];
				if (entry != null)
				{
					entry.Dispose();
				}
				this.undo_list.RemoveAt(this.undo_list.Count - 1);
			}
			this.edit_change = 1;
		}
		/// <summary>
		/// Needs at least two entries. The image becomes a copy of the older snapshot, so the list
		/// entry survives being edited, and the current zoom level carries over.
		/// </summary>
		public void undo_image()
		{
			int last = this.undo_list.Count - 1;
			int pos = this.undo_pos;
			if (pos < last)
			{
				this.undo_pos = pos + 1;
				image_info current = this.image;
				int zoom_scale_level = current.zoom_scale_level;
				IDisposable disposable = current;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				image_info restored = new image_info((image_info)this.undo_list[this.undo_pos]);
				this.image = restored;
				restored.zoom_scale_level = zoom_scale_level;
				this.mdichild_zoom_change();
			}
		}
		/// <summary>
		/// Moves toward newer snapshots by the same copy-and-keep-zoom steps as undo_image.
		/// </summary>
		public void redo_image()
		{
			int pos = this.undo_pos;
			if (pos > 0)
			{
				this.undo_pos = pos - 1;
				image_info current = this.image;
				int zoom_scale_level = current.zoom_scale_level;
				IDisposable disposable = current;
				if (disposable != null)
				{
					disposable.Dispose();
				}
				image_info restored = new image_info((image_info)this.undo_list[this.undo_pos]);
				this.image = restored;
				restored.zoom_scale_level = zoom_scale_level;
				this.mdichild_zoom_change();
			}
		}
		public void save_image(int mode)
		{
			// Mode 0 overwrites the current file only when it exists and its format is one that
			// save_to_file writes (0 to 7). Otherwise the Save As dialog is shown.
			if (mode == 0 && File.Exists(base.Text) && this.image.format <= IMGFMT.PVR)
			{
				image_info img = this.image;
				this.DoSaveFile(this, img, (int)img.format, base.Text);
			}
			else if (this.OpenSaveDialog(base.Text) == DialogResult.OK)
			{
				// FilterIndex is 1-based, and the filter order bmp to pvr maps to formats 0 to 7.
				int file_format = this.saveFileDialog1.FilterIndex - 1;
				this.DoSaveFile(this, this.image, file_format, this.saveFileDialog1.FileName);
			}
		}
		/// <summary>
		/// If the name is not a usable path, the ArgumentException is logged and the dialog keeps
		/// its previous directory and name. A CLIPBOARD format keeps the previous filter index.
		/// </summary>
		public DialogResult OpenSaveDialog(string fname)
		{
			try
			{
				string directoryName = Path.GetDirectoryName(fname);
				this.saveFileDialog1.InitialDirectory = directoryName;
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fname);
				this.saveFileDialog1.FileName = directoryName + "\\" + fileNameWithoutExtension;
			}
			catch (ArgumentException ex)
			{
				Debug.WriteLine(ex.Message + " : 新規保存");
			}
			IMGFMT format = this.image.format;
			if (format == IMGFMT.UNKNOWN)
			{
				this.saveFileDialog1.FilterIndex = 1;
			}
			else if (format != IMGFMT.CLIPBOARD)
			{
				this.saveFileDialog1.FilterIndex = (int)format + 1;
			}
			return this.saveFileDialog1.ShowDialog();
		}
		/// <summary>
		/// The format and the window title change only for formats 0 to 6, so a format 7 save
		/// leaves both as they were.
		/// </summary>
		private void DoSaveFile(mdichild child, image_info ii, int file_format, string filename)
		{
			ii.save_to_file((IMGFMT)file_format, filename);
			if (0 <= file_format && file_format <= 6)
			{
				ii.format = (IMGFMT)file_format;
				child.Text = filename;
			}
			// undo_add sets edit_change, so clearing it afterwards is what marks the window saved.
			child.undo_add();
			child.mdichild_zoom_change();
			child.edit_change = 0;
		}
		private void mdichild_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.edit_change != 0)
			{
				// Yes saves, No closes without saving, and Cancel keeps the window open.
				DialogResult dialogResult = MessageBox.Show(base.Text + "\nウィンドウを閉じる前に変更を保存しますか？", "セーブ", MessageBoxButtons.YesNoCancel);
				if (dialogResult == DialogResult.Cancel)
				{
					e.Cancel = true;
				}
				else if (dialogResult != DialogResult.No)
				{
					this.save_image(0);
					// A Save As left with キャンセル leaves edit_change set, and the window stays.
					e.Cancel = (this.edit_change != 0);
				}
			}
		}
		/// <summary>
		/// Disposing runs DisposeComponents, which clears lastActive, and the finally block still
		/// calls base.Dispose if that throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.DisposeComponents();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
