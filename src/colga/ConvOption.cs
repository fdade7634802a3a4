/*
 * Shows a modal dialog for the colour reduction settings kept in clgbase.CLG: the colour count,
 * the dither type and strength, and how fully transparent pixels are treated. OpenGenshokuDialog
 * copies the settings into the controls, shows the form, and writes the settings back only on OK.
 */
using System;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// 減色オプションダイアログ
	/// conv_mode は色数の決め方: 0 数値で指定 (target_color), 1 256色, 2 16色。
	/// </summary>
	public class ConvOption : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.RadioButton radioButton3;
		private System.Windows.Forms.NumericUpDown numericUpDown1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown numericUpDown2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.ComboBox comboBox2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		public ConvOption() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton3 = new System.Windows.Forms.RadioButton();
			this.numericUpDown1 = new System.Windows.Forms.NumericUpDown();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.numericUpDown2 = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown2)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButton1);
			this.groupBox1.Controls.Add(this.numericUpDown1);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.radioButton2);
			this.groupBox1.Controls.Add(this.radioButton3);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(296, 76);
			this.groupBox1.Text = "減色後の色数";
			// 
			// radioButton1
			// 
			this.radioButton1.Location = new System.Drawing.Point(12, 20);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(100, 20);
			this.radioButton1.Text = "色数を指定";
			// 
			// numericUpDown1
			// 
			this.numericUpDown1.Location = new System.Drawing.Point(116, 20);
			this.numericUpDown1.Maximum = new decimal(new int[] { 256, 0, 0, 0 });
			this.numericUpDown1.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
			this.numericUpDown1.Name = "numericUpDown1";
			this.numericUpDown1.Size = new System.Drawing.Size(64, 19);
			this.numericUpDown1.Value = new decimal(new int[] { 256, 0, 0, 0 });
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(184, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(24, 16);
			this.label1.Text = "色";
			// 
			// radioButton2
			// 
			this.radioButton2.Location = new System.Drawing.Point(12, 46);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(80, 20);
			this.radioButton2.Text = "256色";
			// 
			// radioButton3
			// 
			this.radioButton3.Location = new System.Drawing.Point(116, 46);
			this.radioButton3.Name = "radioButton3";
			this.radioButton3.Size = new System.Drawing.Size(80, 20);
			this.radioButton3.Text = "16色";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.comboBox1);
			this.groupBox2.Controls.Add(this.label2);
			this.groupBox2.Controls.Add(this.numericUpDown2);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Location = new System.Drawing.Point(12, 96);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(296, 52);
			this.groupBox2.Text = "ディザ";
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Items.AddRange(new object[] { "なし", "誤差拡散", "組織的ディザ" });
			this.comboBox1.Location = new System.Drawing.Point(12, 20);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(120, 20);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(148, 22);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(36, 16);
			this.label2.Text = "強さ";
			// 
			// numericUpDown2
			// 
			this.numericUpDown2.Location = new System.Drawing.Point(188, 20);
			this.numericUpDown2.Name = "numericUpDown2";
			this.numericUpDown2.Size = new System.Drawing.Size(56, 19);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(248, 22);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(24, 16);
			this.label3.Text = "%";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.comboBox2);
			this.groupBox3.Location = new System.Drawing.Point(12, 156);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(296, 52);
			this.groupBox3.Text = "透明ピクセル (α=0)";
			// 
			// comboBox2
			// 
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox2.Items.AddRange(new object[] { "他の色と同じに扱う", "透明色1色にまとめる" });
			this.comboBox2.Location = new System.Drawing.Point(12, 20);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(200, 20);
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(148, 220);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.Text = "OK";
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(233, 220);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.Text = "キャンセル";
			// 
			// ConvOption
			// 
			this.AcceptButton = this.button1;
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(320, 255);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConvOption";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "減色オプション";
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown2)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		// 設定値をダイアログに出し、OK なら設定に戻す
		public DialogResult OpenGenshokuDialog() {
			clgbase cbase = clgbase.CLG;
			radioButton1.Checked = cbase.conv_mode == 0;
			radioButton2.Checked = cbase.conv_mode == 1;
			radioButton3.Checked = cbase.conv_mode == 2;
			// Assigning Value throws if target_color is outside 2 to 256. dither_level likewise
			// has to stay within the default range of numericUpDown2, which is 0 to 100.
			ConvTrim.updown_set( numericUpDown1, cbase.target_color );
			// SelectedIndex throws unless the stored value is -1 or a valid index, so dither_type
			// must be 0 to 2 and transparency_mode 0 or 1.
			comboBox1.SelectedIndex = cbase.dither_type;
			ConvTrim.updown_set( numericUpDown2, cbase.dither_level );
			comboBox2.SelectedIndex = cbase.transparency_mode;

			DialogResult result = this.ShowDialog();
			if( result == DialogResult.OK ) {
				// The fixed choices overwrite target_color with 256 or 16, so the next time the
				// dialog opens, the numeric box shows that value.
				if( radioButton2.Checked ) {
					cbase.conv_mode = 1;
					cbase.target_color = 256;
				}
				else if( radioButton3.Checked ) {
					cbase.conv_mode = 2;
					cbase.target_color = 16;
				}
				else {
					// This branch is also reached when no button is checked, for example when
					// conv_mode was outside 0 to 2, so mode 0 is the fallback.
					cbase.conv_mode = 0;
					cbase.target_color = ConvTrim.updown_value( numericUpDown1 );
				}
				cbase.dither_type = comboBox1.SelectedIndex;
				cbase.dither_level = ConvTrim.updown_value( numericUpDown2 );
				cbase.transparency_mode = comboBox2.SelectedIndex;
			}
			return result;
		}
	}
}
