/*
 * Lists two folders side by side: the text in each box names a folder, and the list box under it
 * shows the names of the files in that folder. Setting f1_dir or f2_dir changes the box text and
 * so refreshes its list.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// リストビュー: 二つのフォルダとその中のファイル
	/// </summary>
	public class diffdlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.ListBox listBox2;

		public string f1_dir {
			get { return textBox1.Text; }
			set { textBox1.Text = value; }
		}

		public string f2_dir {
			get { return textBox2.Text; }
			set { textBox2.Text = value; }
		}

		public diffdlg() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.listBox2 = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(4, 4);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(192, 19);
			this.textBox1.TabIndex = 0;
			this.textBox1.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(204, 4);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(192, 19);
			this.textBox2.TabIndex = 1;
			this.textBox2.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// listBox1
			// 
			this.listBox1.Location = new System.Drawing.Point(4, 28);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(192, 268);
			this.listBox1.TabIndex = 2;
			// 
			// listBox2
			// 
			this.listBox2.Location = new System.Drawing.Point(204, 28);
			this.listBox2.Name = "listBox2";
			this.listBox2.Size = new System.Drawing.Size(192, 268);
			this.listBox2.TabIndex = 3;
			// 
			// diffdlg
			// 
			this.ClientSize = new System.Drawing.Size(400, 300);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.textBox2);
			this.Controls.Add(this.listBox1);
			this.Controls.Add(this.listBox2);
			this.Name = "diffdlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "リストビュー";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		// フォルダが変わったらファイル一覧を作り直す
		private void textBox_TextChanged( object sender, System.EventArgs e ) {
			ListBox list = ( sender == textBox1 ) ? listBox1 : listBox2;
			list.Items.Clear();
			// A path that is not an existing folder leaves the list empty, and GetFiles adds files
			// but not subfolders.
			if( System.IO.Directory.Exists( ((TextBox)sender).Text ) ) {
				foreach( string file in System.IO.Directory.GetFiles( ((TextBox)sender).Text ) ) {
					list.Items.Add( System.IO.Path.GetFileName( file ) );
				}
			}
		}
	}
}
