/*
 * Shows a modal dialog that edits the trim and scaling settings of clgbase.CLG. These cover a
 * target size with unit, fit mode and position, margins for each side, rounding to a multiple, or
 * a power-of-two size, plus palette keeping. The same form serves both trimming and scaling,
 * chosen by the mode argument. Two static helpers write NumericUpDown values through both Value
 * and Text and read them back from Text, and ConvOption uses them too.
 */
using System;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// 変換トリムダイアログ
	/// </summary>
	public class ConvTrim : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.RadioButton radioButton3;
		private System.Windows.Forms.RadioButton radioButton4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.NumericUpDown numericUpDown2;
		private System.Windows.Forms.NumericUpDown numericUpDown3;
		private System.Windows.Forms.NumericUpDown numericUpDown4;
		private System.Windows.Forms.NumericUpDown numericUpDown5;
		private System.Windows.Forms.NumericUpDown numericUpDown6;
		private System.Windows.Forms.NumericUpDown numericUpDown7;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.ComboBox comboBox3;
		private System.Windows.Forms.ComboBox comboBox4;
		private System.Windows.Forms.ComboBox comboBox5;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.CheckBox checkBox2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		public ConvTrim() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton3 = new System.Windows.Forms.RadioButton();
			this.radioButton4 = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.numericUpDown2 = new System.Windows.Forms.NumericUpDown();
			this.numericUpDown3 = new System.Windows.Forms.NumericUpDown();
			this.numericUpDown4 = new System.Windows.Forms.NumericUpDown();
			this.numericUpDown5 = new System.Windows.Forms.NumericUpDown();
			this.numericUpDown6 = new System.Windows.Forms.NumericUpDown();
			this.numericUpDown7 = new System.Windows.Forms.NumericUpDown();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.comboBox5 = new System.Windows.Forms.ComboBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// radioButton1: 固定サイズ (trim_mode 0)
			// 
			this.radioButton1.AutoSize = true;
			this.radioButton1.Location = new System.Drawing.Point(12, 12);
			this.radioButton1.Text = "サイズを指定";
			// 幅、高さ、単位
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(30, 40);
			this.label1.Text = "幅";
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(134, 40);
			this.label2.Text = "高さ";
			this.numericUpDown1.Location = new System.Drawing.Point(56, 37);
			this.numericUpDown1.Maximum = new decimal(65535);
			this.numericUpDown1.Minimum = new decimal(1);
			this.numericUpDown1.Size = new System.Drawing.Size(70, 19);
			this.numericUpDown2.Location = new System.Drawing.Point(166, 37);
			this.numericUpDown2.Maximum = new decimal(65535);
			this.numericUpDown2.Minimum = new decimal(1);
			this.numericUpDown2.Size = new System.Drawing.Size(70, 19);
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Items.AddRange( new object[] { "ピクセル", "パーセント" } );
			this.comboBox1.Location = new System.Drawing.Point(248, 37);
			this.comboBox1.Size = new System.Drawing.Size(100, 20);
			// 合わせ方 (trim_1kotei_mode)
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox2.Items.AddRange( new object[] { "指定したサイズにする", "縦横比を保ち、指定サイズに収める", "縦横比を保ち、指定サイズを覆う" } );
			this.comboBox2.Location = new System.Drawing.Point(30, 64);
			this.comboBox2.Size = new System.Drawing.Size(318, 20);
			// 位置 (trim_1w_style, trim_1h_style)
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(30, 95);
			this.label3.Text = "横位置";
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(164, 95);
			this.label4.Text = "縦位置";
			this.comboBox3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox3.Items.AddRange( new object[] { "左", "中央", "右" } );
			this.comboBox3.Location = new System.Drawing.Point(76, 92);
			this.comboBox3.Size = new System.Drawing.Size(80, 20);
			this.comboBox4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox4.Items.AddRange( new object[] { "上", "中央", "下" } );
			this.comboBox4.Location = new System.Drawing.Point(210, 92);
			this.comboBox4.Size = new System.Drawing.Size(80, 20);
			// 
			// radioButton2: 余白 (trim_mode 1)
			// 
			this.radioButton2.AutoSize = true;
			this.radioButton2.Location = new System.Drawing.Point(12, 124);
			this.radioButton2.Text = "上下左右にピクセルを追加 (負の数で削除)";
			this.label5.AutoSize = this.label6.AutoSize = this.label7.AutoSize = this.label8.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(30, 152);
			this.label5.Text = "左";
			this.label6.Location = new System.Drawing.Point(110, 152);
			this.label6.Text = "上";
			this.label7.Location = new System.Drawing.Point(190, 152);
			this.label7.Text = "右";
			this.label8.Location = new System.Drawing.Point(270, 152);
			this.label8.Text = "下";
			this.numericUpDown3.Location = new System.Drawing.Point(46, 149);
			this.numericUpDown4.Location = new System.Drawing.Point(126, 149);
			this.numericUpDown5.Location = new System.Drawing.Point(206, 149);
			this.numericUpDown6.Location = new System.Drawing.Point(286, 149);
			this.numericUpDown3.Size = this.numericUpDown4.Size = this.numericUpDown5.Size = this.numericUpDown6.Size = new System.Drawing.Size(60, 19);
			this.numericUpDown3.Minimum = this.numericUpDown4.Minimum = this.numericUpDown5.Minimum = this.numericUpDown6.Minimum = new decimal(-65535);
			this.numericUpDown3.Maximum = this.numericUpDown4.Maximum = this.numericUpDown5.Maximum = this.numericUpDown6.Maximum = new decimal(65535);
			// 
			// radioButton3: 倍数 (trim_mode 2, trim_3mode)
			// 
			this.radioButton3.AutoSize = true;
			this.radioButton3.Location = new System.Drawing.Point(12, 182);
			this.radioButton3.Text = "倍数に揃える";
			this.comboBox5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox5.Items.AddRange( new object[] { "2の倍数に切り上げ", "4の倍数に切り上げ", "8の倍数に切り上げ", "16の倍数に切り上げ",
				"2の倍数に切り捨て", "4の倍数に切り捨て", "8の倍数に切り捨て", "16の倍数に切り捨て" } );
			this.comboBox5.Location = new System.Drawing.Point(148, 180);
			this.comboBox5.Size = new System.Drawing.Size(200, 20);
			// 
			// radioButton4: 2の累乗 (trim_mode 3, trim_4size, trim_4mode)
			// 
			this.radioButton4.AutoSize = true;
			this.radioButton4.Location = new System.Drawing.Point(12, 212);
			this.radioButton4.Text = "2の累乗サイズにする";
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(30, 240);
			this.label9.Text = "倍率";
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(128, 240);
			this.label10.Text = "％";
			this.numericUpDown7.Location = new System.Drawing.Point(66, 237);
			this.numericUpDown7.Maximum = new decimal(10000);
			this.numericUpDown7.Minimum = new decimal(1);
			this.numericUpDown7.Size = new System.Drawing.Size(60, 19);
			this.checkBox1.AutoSize = true;
			this.checkBox1.Location = new System.Drawing.Point(166, 239);
			this.checkBox1.Text = "正方形にする";
			// 
			// checkBox2: trim_palette_reserve
			// 
			this.checkBox2.AutoSize = true;
			this.checkBox2.Location = new System.Drawing.Point(12, 272);
			this.checkBox2.Text = "パレットを保持する";
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(12, 300);
			this.label11.Text = "新しい部分はバックカラー (パレット画像は0番) になります";
			// 
			// button1, button2
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(192, 326);
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.Text = "OK";
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(273, 326);
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.Text = "キャンセル";
			// 
			// ConvTrim
			// 
			this.AcceptButton = this.button1;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(360, 361);
			this.Controls.AddRange( new System.Windows.Forms.Control[] {
				this.radioButton1, this.label1, this.numericUpDown1, this.numericUpDown2, this.comboBox1, this.comboBox2,
				this.label2, this.label3, this.label4, this.comboBox3, this.comboBox4, this.radioButton2,
				this.label5, this.label6, this.label7, this.label8, this.numericUpDown3, this.numericUpDown4, this.numericUpDown5, this.numericUpDown6,
				this.radioButton3, this.comboBox5, this.radioButton4, this.label9, this.label10, this.numericUpDown7, this.checkBox1,
				this.checkBox2, this.label11, this.button1, this.button2 } );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConvTrim";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "サイズ変更";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		// The value typed in a NumericUpDown: Mono does not commit typed text to Value when OK is clicked with the mouse.
		internal static int updown_value( NumericUpDown nud ) {
			decimal v;
			// Text that does not parse falls back to Value. Parsed text is clamped to the
			// control's range: 300 typed with a Maximum of 256 gives 256. The int cast then drops
			// any fraction toward zero.
			if( decimal.TryParse( nud.Text, out v ) == false ) return (int)nud.Value;
			return (int)Math.Min( Math.Max( v, nud.Minimum ), nud.Maximum );
		}

		// Sets the value and the text, which Mono leaves as typed when the value does not change.
		internal static void updown_set( NumericUpDown nud, decimal v ) {
			// Value is set first and throws if v lies outside Minimum to Maximum, so callers must
			// pass values within the control's range.
			nud.Value = v;
			nud.Text = v.ToString();
		}

		// mode 0: サイズ変更, 1: 拡大、縮小
		// Shows the settings of clgbase; OK stores them and sets trim_or_scaling to mode, Cancel leaves them.
		public DialogResult OpenTrimOptionDialog( int mode ) {
			clgbase cbase = clgbase.CLG;
			RadioButton[] modes = new RadioButton[] { radioButton1, radioButton2, radioButton3, radioButton4 };

			this.Text = ( mode == 0 ) ? "サイズ変更" : "拡大、縮小";
			// 位置はトリミングでだけ意味を持つ
			comboBox3.Enabled = comboBox4.Enabled = ( mode == 0 );
			// trim_mode indexes the four buttons directly, so a stored value outside 0 to 3 throws
			// IndexOutOfRangeException before the dialog opens.
			modes[cbase.trim_mode].Checked = true;
			// The sizes must lie within 1 to 65535, the margins within -65535 to 65535, and
			// trim_4size within 1 to 10000, or updown_set throws.
			updown_set( numericUpDown1, cbase.trim_1width );
			updown_set( numericUpDown2, cbase.trim_1height );
			comboBox1.SelectedIndex = cbase.trim_1size_type;
			comboBox2.SelectedIndex = cbase.trim_1kotei_mode;
			comboBox3.SelectedIndex = cbase.trim_1w_style;
			comboBox4.SelectedIndex = cbase.trim_1h_style;
			updown_set( numericUpDown3, cbase.trim_2left );
			updown_set( numericUpDown4, cbase.trim_2top );
			updown_set( numericUpDown5, cbase.trim_2right );
			updown_set( numericUpDown6, cbase.trim_2bottom );
			comboBox5.SelectedIndex = cbase.trim_3mode;
			updown_set( numericUpDown7, cbase.trim_4size );
			// Any nonzero stored value shows as checked; on OK both flags are written back as 0 or
			// 1.
			checkBox1.Checked = ( cbase.trim_4mode != 0 );
			checkBox2.Checked = ( cbase.trim_palette_reserve != 0 );

			DialogResult result = this.ShowDialog();
			if( result == DialogResult.OK ) {
				// trim_or_scaling changes only on OK, so Cancel keeps the previous mode as well.
				cbase.trim_or_scaling = mode;
				// One button is checked before the dialog opens, and clicking a radio button
				// cannot clear the group. So the index found is 0 to 3, matching the trim_mode
				// numbering.
				cbase.trim_mode = Array.FindIndex( modes, r => r.Checked );
				cbase.trim_1width = updown_value( numericUpDown1 );
				cbase.trim_1height = updown_value( numericUpDown2 );
				cbase.trim_1size_type = comboBox1.SelectedIndex;
				cbase.trim_1kotei_mode = comboBox2.SelectedIndex;
				cbase.trim_1w_style = comboBox3.SelectedIndex;
				cbase.trim_1h_style = comboBox4.SelectedIndex;
				cbase.trim_2left = updown_value( numericUpDown3 );
				cbase.trim_2top = updown_value( numericUpDown4 );
				cbase.trim_2right = updown_value( numericUpDown5 );
				cbase.trim_2bottom = updown_value( numericUpDown6 );
				// trim_3mode is the list index: 0 to 3 round up to multiples of 2, 4, 8 and 16,
				// and 4 to 7 round down to the same multiples.
				cbase.trim_3mode = comboBox5.SelectedIndex;
				cbase.trim_4size = updown_value( numericUpDown7 );
				cbase.trim_4mode = checkBox1.Checked ? 1 : 0;
				cbase.trim_palette_reserve = checkBox2.Checked ? 1 : 0;
			}
			return result;
		}
	}
}
