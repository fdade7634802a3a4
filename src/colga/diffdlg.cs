using System;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// リストビュー
	/// </summary>
	public class diffdlg : System.Windows.Forms.Form
	{
		public string f1_dir = "";
		public string f2_dir = "";

		public diffdlg() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			this.ClientSize = new System.Drawing.Size(400, 300);
			this.Name = "diffdlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "リストビュー";
			this.ResumeLayout(false);
		}
	}
}
