using System;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// 変換トリムダイアログ
	/// </summary>
	public class ConvTrim : System.Windows.Forms.Form
	{
		public ConvTrim() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(320, 240);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ConvTrim";
			this.ShowInTaskbar = false;
			this.Text = "サイズ変更";
			this.ResumeLayout(false);
		}

		// mode 0: サイズ変更, 1: 拡大、縮小
		public DialogResult OpenTrimOptionDialog( int mode ) {
			return DialogResult.Cancel;
		}
	}
}
