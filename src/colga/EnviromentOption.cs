using System;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// 環境設定オプションダイアログ
	/// </summary>
	public class EnviromentOption : System.Windows.Forms.Form
	{
		public EnviromentOption() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(320, 240);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "EnviromentOption";
			this.ShowInTaskbar = false;
			this.Text = "環境設定";
			this.ResumeLayout(false);
		}
	}
}
