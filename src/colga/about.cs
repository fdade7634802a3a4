/*
 * Shows an About box whose caption and first label reuse the title of the first open form. Its
 * second label shows the assembly version, filled in when the form loads.
 */
using System;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// バージョン情報
	/// </summary>
	public class about : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;

		public about() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(268, 20);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 44);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(268, 20);
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(204, 84);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 24);
			this.button1.TabIndex = 0;
			this.button1.Text = "OK";
			// 
			// about
			// 
			this.AcceptButton = this.button1;
			this.ClientSize = new System.Drawing.Size(300, 120);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "about";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.about_Load);
			this.ResumeLayout(false);
		}

		// タイトルはメインウィンドウのものを使う
		private void about_Load( object sender, System.EventArgs e ) {
			// OpenForms[0] is the earliest opened form that is still open.
			string title = Application.OpenForms[0].Text;
			this.Text = title + " について";
			label1.Text = title;
			label2.Text = "Version " + typeof( about ).Assembly.GetName().Version.ToString();
		}
	}
}
