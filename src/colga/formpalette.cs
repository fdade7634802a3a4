using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// パレットウィンドウ
	/// </summary>
	public class formpalette : System.Windows.Forms.Form
	{
		public int color1_pos = -1;
		public int color2_pos = -1;
		public uint color1_pos_color = 0xFFFFFFFF;
		public uint color2_pos_color = 0xFF000000;
		public PLTTYP_TYPE palette_type = PLTTYP_TYPE.PLTTYP_STANDARD;

		public System.Windows.Forms.ComboBox comboBox1;
		public System.Windows.Forms.ComboBox comboBox2;
		public System.Windows.Forms.ComboBox comboBox3;
		public System.Windows.Forms.ComboBox comboBox4;
		public System.Windows.Forms.RadioButton radioButton6;
		public System.Windows.Forms.RadioButton radioButton7;
		public System.Windows.Forms.RadioButton radioButton8;
		public System.Windows.Forms.RadioButton radioButton9;
		public System.Windows.Forms.RadioButton radioButton10;

		public formpalette() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.comboBox3 = new System.Windows.Forms.ComboBox();
			this.comboBox4 = new System.Windows.Forms.ComboBox();
			this.radioButton6 = new System.Windows.Forms.RadioButton();
			this.radioButton7 = new System.Windows.Forms.RadioButton();
			this.radioButton8 = new System.Windows.Forms.RadioButton();
			this.radioButton9 = new System.Windows.Forms.RadioButton();
			this.radioButton10 = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// formpalette
			// 
			this.ClientSize = new System.Drawing.Size(180, 320);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "formpalette";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "パレット";
			this.ResumeLayout(false);
		}

		// アクティブなイメージの情報を更新
		public void info_update() {
		}
	}
}
