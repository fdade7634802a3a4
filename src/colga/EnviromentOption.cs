/*
 * A modal dialog that edits the shared clgbase.CLG settings. Each time it becomes visible, it
 * copies those settings into its controls. It writes them back only when OK is pressed; cancelling
 * leaves them untouched. Colours are edited as eight-digit ARGB hex text, which the two 選択...
 * buttons can fill from a colour dialog while keeping the typed alpha. Combo box positions are
 * stored directly as indices and enum values.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// 環境設定オプションダイアログ
	/// </summary>
	public class EnviromentOption : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.CheckBox checkBox3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.NumericUpDown numericUpDown2;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.ComboBox comboBox5;
		private System.Windows.Forms.ColorDialog colorDialog1;

		public EnviromentOption() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.checkBox3 = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.numericUpDown2 = new System.Windows.Forms.NumericUpDown();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.comboBox5 = new System.Windows.Forms.ComboBox();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1: 透過対象色 (nuki_*)
			// 
			this.groupBox1.Controls.AddRange( new System.Windows.Forms.Control[] {
				this.checkBox1, this.label1, this.textBox1, this.button1, this.label2, this.numericUpDown1, this.checkBox2, this.checkBox3 } );
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Size = new System.Drawing.Size(416, 122);
			this.groupBox1.Text = "透過対象色";
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(12, 20);
			this.checkBox1.Text = "指定した色を透過対象にする";
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(30, 47);
			this.label1.Text = "色 (ARGB)";
			this.textBox1.Location = new System.Drawing.Point(96, 44);
			this.textBox1.MaxLength = 8;
			this.textBox1.Size = new System.Drawing.Size(72, 19);
			this.button1.Location = new System.Drawing.Point(172, 42);
			this.button1.Size = new System.Drawing.Size(50, 23);
			this.button1.Text = "選択...";
			this.button1.Click += new System.EventHandler( this.button_color_Click );
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(240, 47);
			this.label2.Text = "許容範囲";
			this.numericUpDown1.Location = new System.Drawing.Point(300, 44);
			this.numericUpDown1.Maximum = new decimal(255);
			this.numericUpDown1.Size = new System.Drawing.Size(60, 19);
			this.checkBox2.AutoSize = true;
			this.checkBox2.Location = new System.Drawing.Point(12, 72);
			this.checkBox2.Text = "アルファが0の色を透過対象にする";
			this.checkBox3.AutoSize = true;
			this.checkBox3.Location = new System.Drawing.Point(12, 96);
			this.checkBox3.Text = "パレットの0番目を透過対象にする";
			// 
			// バックカラー (back_color)
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 149);
			this.label3.Text = "バックカラー (ARGB)";
			this.textBox2.Location = new System.Drawing.Point(138, 146);
			this.textBox2.MaxLength = 8;
			this.textBox2.Size = new System.Drawing.Size(72, 19);
			this.button2.Location = new System.Drawing.Point(214, 144);
			this.button2.Size = new System.Drawing.Size(50, 23);
			this.button2.Text = "選択...";
			this.button2.Click += new System.EventHandler( this.button_color_Click );
			// 
			// 表示 (grid_type, background_type)
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 181);
			this.label4.Text = "グリッド";
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Items.AddRange( new object[] { "暗い線", "明るい線", "灰色の線" } );
			this.comboBox1.Location = new System.Drawing.Point(108, 178);
			this.comboBox1.Size = new System.Drawing.Size(100, 20);
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(220, 181);
			this.label5.Text = "背景パターン";
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox2.Items.AddRange( new object[] { "パターン1", "パターン2", "パターン3", "パターン4", "パターン5" } );
			this.comboBox2.Location = new System.Drawing.Point(300, 178);
			this.comboBox2.Size = new System.Drawing.Size(100, 20);
			// 
			// 保存 (jpeg_compress, dds_format, pvr_format)
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(12, 211);
			this.label7.Text = "JPEG品質 (%)";
			this.numericUpDown2.Location = new System.Drawing.Point(108, 208);
			this.numericUpDown2.Minimum = new decimal(1);
			this.numericUpDown2.Maximum = new decimal(100);
			this.numericUpDown2.Size = new System.Drawing.Size(60, 19);
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(12, 241);
			this.label8.Text = "DDS形式";
			this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox4.Items.AddRange( new object[] { "A8R8G8B8", "X8R8G8B8", "A1R5G5B5", "A4R4G4B4", "R5G6B5" } );
			this.comboBox4.Location = new System.Drawing.Point(108, 238);
			this.comboBox4.Size = new System.Drawing.Size(100, 20);
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(220, 241);
			this.label9.Text = "PVR形式";
			this.comboBox5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox5.Items.AddRange( new object[] { "ARGB8888", "ARGB4444", "ARGB1555", "RGB565" } );
			this.comboBox5.Location = new System.Drawing.Point(300, 238);
			this.comboBox5.Size = new System.Drawing.Size(100, 20);
			// 
			// button3, button4
			// 
			this.button3.Location = new System.Drawing.Point(272, 276);
			this.button3.Size = new System.Drawing.Size(75, 23);
			this.button3.Text = "OK";
			this.button3.Click += new System.EventHandler( this.button3_Click );
			this.button4.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button4.Location = new System.Drawing.Point(353, 276);
			this.button4.Size = new System.Drawing.Size(75, 23);
			this.button4.Text = "キャンセル";
			// 
			// EnviromentOption
			// 
			this.AcceptButton = this.button3;
			this.CancelButton = this.button4;
			this.ClientSize = new System.Drawing.Size(440, 311);
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
				this.groupBox1, this.label3, this.textBox2, this.button2, this.label4, this.comboBox1, this.label5, this.comboBox2,
				this.label7, this.numericUpDown2, this.label8, this.comboBox4,
				this.label9, this.comboBox5, this.button3, this.button4 } );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EnviromentOption";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "環境設定";
			this.VisibleChanged += new System.EventHandler( this.EnviromentOption_VisibleChanged );
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		// Form1 shows this form with ShowDialog: each time it appears, the controls take the current settings.
		private void EnviromentOption_VisibleChanged( object sender, System.EventArgs e ) {
			// Hiding also raises this event. Only a show reloads the controls, so edits that were
			// cancelled are replaced on the next show.
			if( this.Visible == false ) return;
			clgbase cbase = clgbase.CLG;
			// X8 gives eight upper-case hex digits with leading zeros, which matches the text
			// boxes' MaxLength of 8; 0x00FF0000 shows as 00FF0000.
			textBox1.Text = cbase.nuki_color.ToString( "X8" );
			ConvTrim.updown_set( numericUpDown1, cbase.nuki_range );
			checkBox1.Checked = ( cbase.nuki_flg_color != 0 );
			checkBox2.Checked = ( cbase.nuki_flg_alpha0 != 0 );
			checkBox3.Checked = ( cbase.nuki_flg_palette0 != 0 );
			textBox2.Text = cbase.back_color.ToString( "X8" );
			// SelectedIndex throws on a value outside the list, so grid_type must be 0 to 2,
			// background_type 0 to 4, dds_format 0 to 4 and pvr_format 0 to 3.
			comboBox1.SelectedIndex = cbase.grid_type;
			comboBox2.SelectedIndex = cbase.background_type;
			ConvTrim.updown_set( numericUpDown2, cbase.jpeg_compress );
			comboBox4.SelectedIndex = (int)cbase.dds_format;
			comboBox5.SelectedIndex = (int)cbase.pvr_format;
		}

		// 色の選択: the alpha typed in the text box is kept
		private void button_color_Click( object sender, System.EventArgs e ) {
			// Both colour buttons share this handler, and the sender decides which text box is
			// read and written.
			TextBox tb = ( sender == button1 ) ? textBox1 : textBox2;
			uint col;
			// If the text is not hex, TryParse leaves col at 0, so the dialog opens on black and
			// the result gets alpha 00.
			uint.TryParse( tb.Text, NumberStyles.HexNumber, null, out col );
			// The dialog is handed the colour forced opaque, since it has no alpha of its own.
			colorDialog1.Color = System.Drawing.Color.FromArgb( (int)( col | 0xFF000000 ) );
			if( colorDialog1.ShowDialog() == DialogResult.OK ) {
				// For example, text 80FF0000 and a chosen green FF00FF00 give 80000000 | 0000FF00
				// = 8000FF00.
				tb.Text = ( ( col & 0xFF000000 ) | ( (uint)colorDialog1.Color.ToArgb() & 0xFFFFFF ) ).ToString( "X8" );
			}
		}

		// OK: the settings take the controls' values; a colour that is no hex number stays as it was.
		private void button3_Click( object sender, System.EventArgs e ) {
			clgbase cbase = clgbase.CLG;
			uint col;
			// An empty or non-hex box fails to parse, so that stored colour stays as it was.
			if( uint.TryParse( textBox1.Text, NumberStyles.HexNumber, null, out col ) ) cbase.nuki_color = col;
			if( uint.TryParse( textBox2.Text, NumberStyles.HexNumber, null, out col ) ) cbase.back_color = col;
			cbase.nuki_range = (uint)ConvTrim.updown_value( numericUpDown1 );
			cbase.nuki_flg_color = checkBox1.Checked ? 1 : 0;
			cbase.nuki_flg_alpha0 = checkBox2.Checked ? 1 : 0;
			cbase.nuki_flg_palette0 = checkBox3.Checked ? 1 : 0;
			cbase.grid_type = comboBox1.SelectedIndex;
			cbase.background_type = comboBox2.SelectedIndex;
			cbase.jpeg_compress = ConvTrim.updown_value( numericUpDown2 );
			cbase.dds_format = (DDSFMT)comboBox4.SelectedIndex;
			cbase.pvr_format = (PVRFMT)comboBox5.SelectedIndex;
			// Setting DialogResult closes the modal dialog and makes ShowDialog return OK.
			this.DialogResult = DialogResult.OK;
		}
	}
}
