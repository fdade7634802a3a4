/*
 * A batch dialog that collects existing file paths, from drag-and-drop or a multi-select open
 * dialog, into a list. It then converts each file in list order and saves it beside the source or
 * in a chosen subfolder. The conversion kind (colour reduction, trimming, scaling or none) and the
 * output format come from the two combo boxes. Their parameters come from the shared clgbase.CLG
 * settings, which the option buttons edit through fgensyokuopt and fconvtrim. Each row's second
 * column records skip, load failure or completion.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace colga
{
	/// <summary>
	/// バッチ処理ダイアログ
	/// </summary>
	public class batch : System.Windows.Forms.Form
	{
		/// <summary>
		/// Both must be assigned before the option buttons are pressed, because the dialog only
		/// calls through them.
		/// </summary>
		public colga.ConvTrim fconvtrim;
		public colga.ConvOption fgensyokuopt;

		// comboBox2 の並び（保存ダイアログと同じ IMGFMT 順）の拡張子
		private static string[] format_ext = { ".bmp", ".jpg", ".png", ".tif", ".gif", ".tga", ".dds", ".pvr" };

		public System.Windows.Forms.ComboBox comboBox1;
		public System.Windows.Forms.ComboBox comboBox2;
		public System.Windows.Forms.CheckBox checkBox1;
		public System.Windows.Forms.CheckBox checkBox2;
		public System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Button button5;
		private System.Windows.Forms.Button button6;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;

		public batch() {
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.comboBox2 = new System.Windows.Forms.ComboBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.checkBox2 = new System.Windows.Forms.CheckBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.button5 = new System.Windows.Forms.Button();
			this.button6 = new System.Windows.Forms.Button();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.AllowDrop = true;
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.listView1.Location = new System.Drawing.Point(8, 8);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(464, 160);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView1_DragEnter);
			this.listView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView1_DragDrop);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "ファイル";
			this.columnHeader1.Width = 360;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "結果";
			this.columnHeader2.Width = 96;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 180);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 20);
			this.label1.Text = "変換";
			// 
			// comboBox1
			// 
			this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox1.Items.AddRange(new object[] {
            "減色",
            "サイズ変更",
            "拡大、縮小",
            "変換しない"});
			this.comboBox1.Location = new System.Drawing.Point(96, 176);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(160, 20);
			this.comboBox1.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 208);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 20);
			this.label2.Text = "保存形式";
			// 
			// comboBox2
			// 
			this.comboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox2.Items.AddRange(new object[] {
            "ビットマップファイル(bmp)",
            "JPEGファイル(jpg)",
            "PNGファイル(png)",
            "TIFFファイル(tif)",
            "GIFファイル(gif)",
            "Targaファイル(tga)",
            "DDSファイル(dds)",
            "PVRファイル(pvr)"});
			this.comboBox2.Location = new System.Drawing.Point(96, 204);
			this.comboBox2.Name = "comboBox2";
			this.comboBox2.Size = new System.Drawing.Size(160, 20);
			this.comboBox2.TabIndex = 2;
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(8, 236);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(120, 20);
			this.checkBox1.TabIndex = 3;
			this.checkBox1.Text = "出力フォルダ";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(136, 234);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(336, 19);
			this.textBox1.TabIndex = 4;
			// 
			// checkBox2
			// 
			this.checkBox2.Location = new System.Drawing.Point(8, 262);
			this.checkBox2.Name = "checkBox2";
			this.checkBox2.Size = new System.Drawing.Size(200, 20);
			this.checkBox2.TabIndex = 5;
			this.checkBox2.Text = "上書きする前に確認する";
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(264, 176);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(100, 24);
			this.button1.TabIndex = 6;
			this.button1.Text = "ファイル追加";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(372, 176);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(100, 24);
			this.button2.TabIndex = 7;
			this.button2.Text = "リストをクリア";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(264, 206);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(100, 24);
			this.button3.TabIndex = 8;
			this.button3.Text = "減色オプション";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(372, 206);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(100, 24);
			this.button4.TabIndex = 9;
			this.button4.Text = "サイズオプション";
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// button5
			// 
			this.button5.Location = new System.Drawing.Point(288, 288);
			this.button5.Name = "button5";
			this.button5.Size = new System.Drawing.Size(88, 24);
			this.button5.TabIndex = 10;
			this.button5.Text = "実行";
			this.button5.Click += new System.EventHandler(this.button5_Click);
			// 
			// button6
			// 
			this.button6.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button6.Location = new System.Drawing.Point(384, 288);
			this.button6.Name = "button6";
			this.button6.Size = new System.Drawing.Size(88, 24);
			this.button6.TabIndex = 11;
			this.button6.Text = "閉じる";
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "全てのファイル|*.*";
			this.openFileDialog1.Multiselect = true;
			this.openFileDialog1.Title = "イメージを開く";
			// 
			// batch
			// 
			this.AllowDrop = true;
			this.CancelButton = this.button6;
			this.ClientSize = new System.Drawing.Size(480, 320);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.comboBox2);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.checkBox2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.button5);
			this.Controls.Add(this.button6);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "batch";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "バッチ処理";
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView1_DragEnter);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.listView1_DragDrop);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		// 変換するファイルをリストに追加
		private void add_files( string[] files ) {
			foreach( string file in files ) {
				// Paths that are not existing files, such as folders, are dropped. Each added row
				// gets an empty result sub-item so that SubItems[1] exists for button5_Click.
				if( System.IO.File.Exists( file ) ) listView1.Items.Add( file ).SubItems.Add( "" );
			}
		}

		private void listView1_DragEnter( object sender, System.Windows.Forms.DragEventArgs e ) {
			// Without setting Effect the drop is refused. The form has the same handlers, so
			// dropping outside the list also works.
			if( e.Data.GetDataPresent( DataFormats.FileDrop ) ) e.Effect = DragDropEffects.Copy;
		}

		private void listView1_DragDrop( object sender, System.Windows.Forms.DragEventArgs e ) {
			if( e.Data.GetDataPresent( DataFormats.FileDrop ) ) add_files( (string[])e.Data.GetData( DataFormats.FileDrop ) );
		}

		// ファイル追加
		private void button1_Click( object sender, System.EventArgs e ) {
			if( openFileDialog1.ShowDialog() == DialogResult.OK ) add_files( openFileDialog1.FileNames );
		}

		// リストをクリア
		private void button2_Click( object sender, System.EventArgs e ) {
			listView1.Items.Clear();
		}

		// 減色オプション
		private void button3_Click( object sender, System.EventArgs e ) {
			fgensyokuopt.OpenGenshokuDialog();
		}

		// サイズ変更(0)、拡大、縮小(1) のオプション
		private void button4_Click( object sender, System.EventArgs e ) {
			// Index 2 (拡大、縮小) opens option page 1; any other choice opens page 0.
			fconvtrim.OpenTrimOptionDialog( comboBox1.SelectedIndex == 2 ? 1 : 0 );
		}

		// 実行: 各ファイルをメニューと同じ手順で変換し、選んだ形式で保存する
		private void button5_Click( object sender, System.EventArgs e ) {
			clgbase cbase = clgbase.CLG;
			// A format must be selected, because format indexes format_ext directly.
			int format = comboBox2.SelectedIndex;

			foreach( ListViewItem item in listView1.Items ) {
				string src = item.Text;
				string dir = System.IO.Path.GetDirectoryName( src );
				if( checkBox1.Checked ) {
					// 相対パスは元ファイルのフォルダから
					dir = System.IO.Path.Combine( dir, textBox1.Text );
					System.IO.Directory.CreateDirectory( dir );
				}
				string dst = System.IO.Path.Combine( dir, System.IO.Path.GetFileNameWithoutExtension( src ) + format_ext[format] );

				// When asking is on, a No answer marks the row スキップ and leaves the file. When it
				// is off, existing files are overwritten.
				if( checkBox2.Checked && System.IO.File.Exists( dst )
					&& MessageBox.Show( dst + "\n上書きしますか？", "バッチ処理", MessageBoxButtons.YesNo ) != DialogResult.Yes ) {
					item.SubItems[1].Text = "スキップ";
					continue;
				}

				image_info im = new image_info( src );
				// A flag of 0 or an image type of -1 counts as a failed read: the row is marked
				// and nothing is saved.
				if( im.flag == 0 || im.image_type == (IMGTYP)(-1) ) {
					item.SubItems[1].Text = "読み込み失敗";
					continue;
				}
				// Index 3 (変換しない) matches no branch, so the image is saved unconverted in the new
				// format.
				if( comboBox1.SelectedIndex == 0 ) {
					im.image_to_index( cbase.target_color );
				}
				else if( comboBox1.SelectedIndex == 1 || comboBox1.SelectedIndex == 2 ) {
					// trim_calc runs before both resize kinds; scaling uses only trim_width and
					// trim_height.
					im.trim_calc();
					if( comboBox1.SelectedIndex == 1 ) im.image_triming( cbase.trim_left, cbase.trim_top, cbase.trim_width, cbase.trim_height );
					else im.image_scaling( cbase.trim_width, cbase.trim_height );
				}
				im.save_to_file( (IMGFMT)format, dst );
				im.Dispose();
				item.SubItems[1].Text = "完了";
			}
		}
	}
}
