/*
 * Runs the palette tool window. panel1 draws the active image's palette as a 16-column grid, and
 * clicking it picks the left or right button colour. panel2 shows those two colours and, for ARGB
 * images, edits their RGB in a colour dialog. info_update fills the image summary and repaints
 * both panels. The display buttons set draw_type on CLG and on the active image, and closing the
 * window only hides it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// パレットウィンドウ
	/// </summary>
	public class formpalette : System.Windows.Forms.Form
	{
		/// <summary>
		/// A value of -1 means no entry is picked, and panel1_Paint then draws no frame for that
		/// button.
		/// </summary>
		public int color1_pos = -1;				// 左ボタンのパレット位置 (-1 なし)
		public int color2_pos = -1;				// 右ボタンのパレット位置 (-1 なし)
		public uint color1_pos_color = 0xFFFFFFFF;	// 左ボタンの色 (ARGB)
		public uint color2_pos_color = 0xFF000000;	// 右ボタンの色 (ARGB)
		public PLTTYP_TYPE palette_type = PLTTYP_TYPE.PLTTYP_STANDARD;

		/// <summary>
		/// Sixteen cells of 10 px make 160 px, which fits the 161 px panel1 with a 1 px gray gap
		/// between cells.
		/// </summary>
		private static int CELL = 10;			// パレット 1 色の大きさ (16 x 16 色)

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		public System.Windows.Forms.ComboBox comboBox1;
		public System.Windows.Forms.ComboBox comboBox2;
		public System.Windows.Forms.ComboBox comboBox3;
		public System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.GroupBox groupBox1;
		public System.Windows.Forms.RadioButton radioButton6;
		public System.Windows.Forms.RadioButton radioButton7;
		public System.Windows.Forms.RadioButton radioButton8;
		public System.Windows.Forms.RadioButton radioButton9;
		public System.Windows.Forms.RadioButton radioButton10;
		private System.Windows.Forms.ColorDialog colorDialog1;

		public formpalette() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButton6 = new System.Windows.Forms.RadioButton();
			this.radioButton7 = new System.Windows.Forms.RadioButton();
			this.radioButton8 = new System.Windows.Forms.RadioButton();
			this.radioButton9 = new System.Windows.Forms.RadioButton();
			this.radioButton10 = new System.Windows.Forms.RadioButton();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1 パレット
			// 
			this.panel1.BackColor = System.Drawing.Color.Gray;
			this.panel1.Location = new System.Drawing.Point(8, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(161, 161);
			this.panel1.TabIndex = 0;
			this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel1_Paint);
			this.panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
			// 
			// panel2 選択色 (左ボタン、右ボタン)
			// 
			this.panel2.BackColor = System.Drawing.Color.Gray;
			this.panel2.Location = new System.Drawing.Point(8, 174);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(161, 24);
			this.panel2.TabIndex = 1;
			this.panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.panel2_Paint);
			this.panel2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel2_MouseDown);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 207);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(20, 16);
			this.label1.Text = "左";
			// 
			// comboBox1 左ボタンの太さ
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Items.AddRange(new object[] { "1", "2", "3", "4", "5", "6", "7", "8" });
			this.comboBox1.Location = new System.Drawing.Point(30, 204);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(52, 20);
			this.comboBox1.TabIndex = 2;
			// 
			// comboBox3 左ボタンの描画モード
			// 
			this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox3.Items.AddRange(new object[] { "通常", "RGBのみ" });
			this.comboBox3.Location = new System.Drawing.Point(88, 204);
			this.comboBox3.Name = "comboBox3";
			this.comboBox3.Size = new System.Drawing.Size(81, 20);
			this.comboBox3.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 233);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(20, 16);
			this.label2.Text = "右";
			// 
			// comboBox2 右ボタンの太さ
			// 
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox2.Items.AddRange(new object[] { "1", "2", "3", "4", "5", "6", "7", "8" });
			this.comboBox2.Location = new System.Drawing.Point(30, 230);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(52, 20);
			this.comboBox2.TabIndex = 4;
			// 
			// comboBox4 右ボタンの描画モード
			// 
			this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox4.Items.AddRange(new object[] { "通常", "RGBのみ" });
			this.comboBox4.Location = new System.Drawing.Point(88, 230);
			this.comboBox4.Name = "comboBox4";
			this.comboBox4.Size = new System.Drawing.Size(81, 20);
			this.comboBox4.TabIndex = 5;
			// 
			// checkBox1 パレットモード
			// 
			this.checkBox1.Location = new System.Drawing.Point(8, 256);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(161, 20);
			this.checkBox1.TabIndex = 6;
			this.checkBox1.Text = "両ボタンとも右の色で描く";
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// groupBox1 表示モード
			// 
			this.groupBox1.Controls.Add(this.radioButton6);
			this.groupBox1.Controls.Add(this.radioButton7);
			this.groupBox1.Controls.Add(this.radioButton8);
			this.groupBox1.Controls.Add(this.radioButton9);
			this.groupBox1.Controls.Add(this.radioButton10);
			this.groupBox1.Location = new System.Drawing.Point(8, 280);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(161, 78);
			this.groupBox1.TabIndex = 7;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "表示";
			// 
			// radioButton6 .. radioButton10 (draw_type 0-4)
			// 
			this.radioButton6.Checked = true;
			this.radioButton6.Location = new System.Drawing.Point(6, 16);
			this.radioButton6.Name = "radioButton6";
			this.radioButton6.Size = new System.Drawing.Size(74, 18);
			this.radioButton6.Text = "ARGB";
			this.radioButton6.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			this.radioButton7.Location = new System.Drawing.Point(82, 16);
			this.radioButton7.Name = "radioButton7";
			this.radioButton7.Size = new System.Drawing.Size(74, 18);
			this.radioButton7.Text = "RGB";
			this.radioButton7.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			this.radioButton8.Location = new System.Drawing.Point(6, 35);
			this.radioButton8.Name = "radioButton8";
			this.radioButton8.Size = new System.Drawing.Size(74, 18);
			this.radioButton8.Text = "アルファ";
			this.radioButton8.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			this.radioButton9.Location = new System.Drawing.Point(82, 35);
			this.radioButton9.Name = "radioButton9";
			this.radioButton9.Size = new System.Drawing.Size(74, 18);
			this.radioButton9.Text = "抜き";
			this.radioButton9.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			this.radioButton10.Location = new System.Drawing.Point(6, 54);
			this.radioButton10.Name = "radioButton10";
			this.radioButton10.Size = new System.Drawing.Size(74, 18);
			this.radioButton10.Text = "グレー";
			this.radioButton10.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// label3 イメージ情報
			// 
			this.label3.Location = new System.Drawing.Point(8, 362);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(161, 60);
			// 
			// colorDialog1
			// 
			this.colorDialog1.FullOpen = true;
			// 
			// formpalette
			// 
			this.ClientSize = new System.Drawing.Size(177, 426);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.comboBox3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBox2);
			this.Controls.Add(this.comboBox4);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label3);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "formpalette";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "パレット";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.formpalette_FormClosing);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			// 太さ 1、通常モードから始める
			this.comboBox1.SelectedIndex = 0;
			this.comboBox2.SelectedIndex = 0;
			this.comboBox3.SelectedIndex = 0;
			this.comboBox4.SelectedIndex = 0;
		}

		// Mono では、親より先に表示した MDI 子ウィンドウは、ウィンドウがなければ親と一緒に表示され、隠しても取り消せない。
		// そこで最初の表示でウィンドウを作って隠れたままにし、親の表示前にもう一度表示されたらウィンドウを捨てて親と一緒に表示させる
		protected override void SetVisibleCore( bool value ) {
			base.SetVisibleCore( value );
			if( value == true && MdiParent != null && MdiParent.Visible == false ) {
				if( IsHandleCreated == false ) CreateHandle();
				else DestroyHandle();
			}
		}

		// アクティブなイメージ (なければ null)
		private static image_info active_image() {
			// There is no active image while mdichild.lastActive is null.
			if( mdichild.lastActive == null ) return null;
			return mdichild.lastActive.image;
		}

		// アクティブなイメージの情報を更新
		public void info_update() {
			image_info img = active_image();
			// An image whose flag is 0 is shown like no image, with an empty label.
			if( img == null || img.flag == 0 ) {
				label3.Text = "";
			}
			else {
				string type;
				int ncol;
				if( img.image_type == IMGTYP.ARGB ) {
					// ARGB は使われている色を数える
					type = "ARGB";
					// Each pixel's full 32-bit value is added, so one RGB at two alphas counts
					// twice; a 2x2 image holding A, A, B, C gives 3.
					HashSet<uint> cols = new HashSet<uint>();
					unsafe {
						for( int i = 0; i < img.width * img.height; i++ ) cols.Add( img.argb_buff[i] );
					}
					ncol = cols.Count;
				}
				else {
					type = ( img.image_type == IMGTYP.INDEX16 ) ? "16色パレット" : "256色パレット";
					// Palette images report color_num rather than counting the entries their
					// pixels use.
					ncol = img.color_num;
				}
				// The percentage is rounded by adding 0.5 before truncating: 0.125 gives 12.5 +
				// 0.5 = 13, shown as 13%.
				label3.Text = "サイズ : " + img.width + " x " + img.height + "\n"
					+ "タイプ : " + type + "\n"
					+ "色数 : " + ncol + "\n"
					+ "倍率 : " + (int)( clgbase.zoom_table[img.zoom_scale_level] * 100 + 0.5f ) + "%";
			}
			// Both panels repaint even when the label is cleared, so the grid and swatches follow
			// the newly active image.
			panel1.Invalidate();
			panel2.Invalidate();
		}

		private static Color opaque( uint argb ) {
			// The alpha is forced to 255 so that transparent entries still show their RGB.
			return Color.FromArgb( (int)( argb | 0xFF000000 ) );
		}

		// パレット描画 (パレットイメージのみ)
		private unsafe void panel1_Paint( object sender, PaintEventArgs e ) {
			image_info img = active_image();
			if( img == null || img.image_type == IMGTYP.ARGB || img.color == null ) return;
			for( int i = 0; i < img.color_num && i < 256; i++ ) {
				using( SolidBrush br = new SolidBrush( opaque( img.color[i] ) ) ) {
					// Entry i sits at column i % 16 and row i / 16; entry 37 fills the 9x9 square
					// at (51, 21).
					e.Graphics.FillRectangle( br, ( i % 16 ) * CELL + 1, ( i / 16 ) * CELL + 1, CELL - 1, CELL - 1 );
				}
			}
			// 選択中の位置を枠で示す (左 赤、右 青)
			if( color1_pos >= 0 ) e.Graphics.DrawRectangle( Pens.Red, ( color1_pos % 16 ) * CELL, ( color1_pos / 16 ) * CELL, CELL, CELL );
			// The blue frame is drawn 1 px inside the red one, so both stay visible when both
			// buttons pick the same entry.
			if( color2_pos >= 0 ) e.Graphics.DrawRectangle( Pens.Blue, ( color2_pos % 16 ) * CELL + 1, ( color2_pos / 16 ) * CELL + 1, CELL - 2, CELL - 2 );
		}

		// パレットクリック 左ボタンで左の色、右ボタンで右の色を選ぶ
		private unsafe void panel1_MouseDown( object sender, MouseEventArgs e ) {
			image_info img = active_image();
			if( img == null || img.image_type == IMGTYP.ARGB || img.color == null ) return;
			// This reverses the paint layout: a click at (53, 24) gives row 2, column 5, so entry
			// 37.
			int pos = ( e.Y / CELL ) * 16 + e.X / CELL;
			// Without the X test, a click right of column 15 would wrap into the next row; cells
			// past color_num are ignored.
			if( e.X >= 16 * CELL || pos >= img.color_num ) return;
			if( e.Button == MouseButtons.Left ) {
				color1_pos = pos;
				// The uint is copied, so a later change to this palette entry does not reach the
				// stored colour until it is clicked again.
				color1_pos_color = img.color[pos];
			}
			else if( e.Button == MouseButtons.Right ) {
				color2_pos = pos;
				color2_pos_color = img.color[pos];
			}
			panel1.Invalidate();
			panel2.Invalidate();
		}

		// 選択色描画 (左半分 左ボタン、右半分 右ボタン)
		private void panel2_Paint( object sender, PaintEventArgs e ) {
			// With width 161, half is 80: the left swatch spans x 1-78 and the right swatch spans
			// x 81-159.
			int half = panel2.Width / 2;
			using( SolidBrush br = new SolidBrush( opaque( color1_pos_color ) ) ) {
				e.Graphics.FillRectangle( br, 1, 1, half - 2, panel2.Height - 2 );
			}
			using( SolidBrush br = new SolidBrush( opaque( color2_pos_color ) ) ) {
				e.Graphics.FillRectangle( br, half + 1, 1, panel2.Width - half - 2, panel2.Height - 2 );
			}
		}

		// 選択色クリック ARGB イメージの色を色ダイアログで選ぶ (アルファはそのまま)
		private void panel2_MouseDown( object sender, MouseEventArgs e ) {
			image_info img = active_image();
			// The dialog opens only with no active image or an ARGB image; palette images pick
			// their colours in panel1.
			if( img != null && img.image_type != IMGTYP.ARGB ) return;
			bool left = ( e.X < panel2.Width / 2 );
			uint col = left ? color1_pos_color : color2_pos_color;
			colorDialog1.Color = opaque( col );
			if( colorDialog1.ShowDialog() != DialogResult.OK ) return;
			// The original alpha byte is kept: 0x80123456 with pure red chosen becomes 0x80FF0000.
			col = ( col & 0xFF000000 ) | ( (uint)colorDialog1.Color.ToArgb() & 0x00FFFFFF );
			if( left ) color1_pos_color = col;
			else color2_pos_color = col;
			panel2.Invalidate();
		}

		// パレットモード
		private void checkBox1_CheckedChanged( object sender, EventArgs e ) {
			// This only records the mode; nothing is repainted here.
			if( checkBox1.Checked ) palette_type = PLTTYP_TYPE.PLTTYP_SUB_RIGHT;
			else palette_type = PLTTYP_TYPE.PLTTYP_STANDARD;
		}

		// 表示モード radioButton6-10 が draw_type 0-4
		private void radioButton_CheckedChanged( object sender, EventArgs e ) {
			RadioButton rb = (RadioButton)sender;
			if( rb.Checked == false ) return;
			// CheckedChanged also fires for the button being unchecked, and the early return skips
			// it. The array position gives the mode, so radioButton8 sets 2.
			int type = Array.IndexOf( new RadioButton[] { radioButton6, radioButton7, radioButton8, radioButton9, radioButton10 }, rb );
			// 次に開くイメージも同じモードにする
			clgbase.CLG.draw_type = type;
			image_info img = active_image();
			if( img != null ) {
				img.draw_type = type;
				mdichild.lastActive.imageRePaint();
			}
		}

		// 閉じるボタンでは隠すだけ (表示->パレットウィンドウで再表示)
		private void formpalette_FormClosing( object sender, FormClosingEventArgs e ) {
			// Other close reasons, such as the parent form closing, let the window close.
			if( e.CloseReason == CloseReason.UserClosing ) {
				e.Cancel = true;
				Visible = false;
			}
		}
	}
}
