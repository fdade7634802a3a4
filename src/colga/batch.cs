using System;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// バッチ処理ダイアログ
	/// </summary>
	public class batch : System.Windows.Forms.Form
	{
		public colga.ConvTrim fconvtrim;
		public colga.ConvOption fgensyokuopt;

		public System.Windows.Forms.ComboBox comboBox1;
		public System.Windows.Forms.ComboBox comboBox2;
		public System.Windows.Forms.CheckBox checkBox1;
		public System.Windows.Forms.CheckBox checkBox2;
		public System.Windows.Forms.TextBox textBox1;

		public batch() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(400, 300);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "batch";
			this.ShowInTaskbar = false;
			this.Text = "バッチ処理";
			this.ResumeLayout(false);
		}
	}
}
