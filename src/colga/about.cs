using System;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// バージョン情報
	/// </summary>
	public class about : System.Windows.Forms.Form
	{
		public about() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(300, 120);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "about";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}
	}
}
