using System;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// 減色オプションダイアログ
	/// </summary>
	public class ConvOption : System.Windows.Forms.Form
	{
		public ConvOption() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(320, 240);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ConvOption";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "減色オプション";
			this.ResumeLayout(false);
		}

		public DialogResult OpenGenshokuDialog() {
			return DialogResult.Cancel;
		}
	}
}
