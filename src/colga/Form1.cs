/*
 * Hosts the application's MDI main window: it creates the palette, AVI and dialog windows,
 * restores and saves their layout and the shared settings in colga.ini beside the application, and
 * routes menu, drag-and-drop and print commands to the image windows. Image commands first call
 * mdichild.check_mdi() and then work on mdichild.lastActive, whose image object does the
 * conversion, after which undo_add and mdichild_zoom_change record and redraw the result. Settings
 * live in the shared clgbase.CLG object, which the handlers read and write directly and which
 * save_ini_file and load_ini_file mirror as key/value line pairs. The constructor must build every
 * tool window before load_ini_file positions them, and Module1.conv_wxyz_init is paired with
 * conv_wxyz_final in Dispose.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Media;
using System.Drawing.Printing;

namespace colga
{
	/// <summary>
	/// Form1 の概要の説明です。
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private colga.formpalette fpalette;	// パレット制御フォーム
		private colga.aviwindow faviwindow;		// ＡＶＩウィンドウ
		private colga.ConvOption fgensyokuopt;	// 減色オプションダイアログ
		private colga.ConvTrim fconvtrim;		// 変換トリムダイアログ
		private colga.EnviromentOption fenvoption;	// 環境設定オプションダイアログ
		/// <summary>
		/// These dialogs are created once in the constructor and kept for the form's lifetime, so a
		/// dialog shown again by a menu command is the same instance with whatever state it was
		/// left in.
		/// </summary>
		private colga.about fabout;
		private colga.batch fbatch;
		private colga.diffdlg fdiffdlg;
		private colga.printImage fprintImage;

		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_00;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_01;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_02;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_03;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_10;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem000;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem001;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem002;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem003;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem004;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem005;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem006;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem100;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem101;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem200;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem201;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem202;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem203;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem390;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem305;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem306;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem307;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1000;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem007;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem330;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem301;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem302;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem303;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem304;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem331;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem310;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem311;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem312;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem313;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem314;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem315;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem316;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem317;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem204;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem205;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem391;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem102;
		private ToolStripMenuItem toolStripMenuItem010;
		private ImageList imageList_backGrpond;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem toolStripMenuItem011;
		private ToolStripMenuItem toolStripMenuItem012;
		private ToolStripMenuItem toolStripMenuItem013;
		private PrintPreviewDialog printPreviewDialog1;
		private PageSetupDialog pageSetupDialog1;
		private ToolStripMenuItem toolStripMenuItem206;
		private ToolStripMenuItem toolStripMenuItem008;
		private mdichild genchild;

		/// <summary>
		/// 必要なデザイン変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Order matters here: the palette, AVI window and dialogs are all created before
		/// load_ini_file, which sets their position and visibility through these fields; the static
		/// fields on aviwindow and mdichild are also filled in here so later windows can reach the
		/// shared palette and background images.
		/// </summary>
		public Form1() {
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();

			// Paired with Module1.conv_wxyz_final in ond, which runs only from Dispose(true).
			Module1.conv_wxyz_init();

			// clgbase の CLGへの代入他
			clgbase  cbase = new clgbase();

			// パレットウィンドウを次に開くウィンドウを作成
			fpalette = new formpalette();
			// MdiParent is set before Show so the palette opens inside the main window's client
			// area rather than as a separate top-level window.
			fpalette.MdiParent = this;
			fpalette.Show();

			// The background pattern list is stored statically before the aviwindow instance is
			// constructed, so it is already set while that constructor runs.
			aviwindow.imageList_backGrpond = this.imageList_backGrpond;


			// ｄｌｌ用ウィンドウを次に作成
			faviwindow = new aviwindow();
			faviwindow.MdiParent = this;
			faviwindow.Show();

			// Static handle to the single AVI window, set after it has been shown.
			aviwindow.g_instance = faviwindow;

			// Every image window created afterwards reads these statics, so they must be set
			// before the first image file is opened.
			mdichild.fpalette = fpalette;
			mdichild.imageList_backGrpond = this.imageList_backGrpond;

			fgensyokuopt = new colga.ConvOption();
			fconvtrim = new colga.ConvTrim();
			fenvoption = new colga.EnviromentOption();

			fbatch = new colga.batch();
			// The batch dialog receives the same trim and colour-reduction dialog instances the
			// menu commands use, so options chosen in either place live in the same objects.
			fbatch.fconvtrim = fconvtrim;
			fbatch.fgensyokuopt = fgensyokuopt;

			fdiffdlg = new colga.diffdlg();

			fprintImage = new colga.printImage();

			fabout = new about();

			// Runs last because it positions and shows or hides fpalette, fdiffdlg, faviwindow and
			// fgensyokuopt, so all of them must already exist.
			load_ini_file();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// With disposing true, ond releases the conversion module and the components; the
			// try/finally makes base.Dispose run even if ond throws.
			if( disposing )
			{
				try{
					ond();
				}
				finally {
					base.Dispose( disposing );
				}
			}
			else {
				// Finalizer path: only the base class cleans up, so conv_wxyz_final is not called
				// here.
				base.Dispose( disposing );
			}
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.toolStripMenuItem_00 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem000 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem010 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem001 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem008 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem002 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem003 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem004 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem011 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem013 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem012 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem005 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem007 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem006 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_01 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem100 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem101 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem102 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_02 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem200 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem201 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem202 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem203 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem204 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem205 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem206 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_03 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem390 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem391 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem330 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem301 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem302 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem303 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem304 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem331 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem310 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem311 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem312 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem313 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem314 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem315 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem316 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem317 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem305 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem306 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem307 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem_10 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1000 = new System.Windows.Forms.ToolStripMenuItem();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.imageList_backGrpond = new System.Windows.Forms.ImageList(this.components);
			this.printPreviewDialog1 = new System.Windows.Forms.PrintPreviewDialog();
			this.pageSetupDialog1 = new System.Windows.Forms.PageSetupDialog();
			this.menuStrip1.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.AutoSize = false;
			this.menuStrip1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_00,
            this.toolStripMenuItem_01,
            this.toolStripMenuItem_02,
            this.toolStripMenuItem_03,
            this.toolStripMenuItem_10});
			this.menuStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.menuStrip1.Size = new System.Drawing.Size(645, 24);
			this.menuStrip1.TabIndex = 0;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// toolStripMenuItem_00
			// 
			this.toolStripMenuItem_00.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem000,
            this.toolStripMenuItem010,
            this.toolStripMenuItem001,
            this.toolStripSeparator1,
            this.toolStripMenuItem008,
            this.toolStripMenuItem002,
            this.toolStripSeparator4,
            this.toolStripMenuItem003,
            this.toolStripMenuItem004,
            this.toolStripSeparator2,
            this.toolStripMenuItem011,
            this.toolStripMenuItem013,
            this.toolStripMenuItem012,
            this.toolStripSeparator6,
            this.toolStripMenuItem005,
            this.toolStripMenuItem007,
            this.toolStripSeparator7,
            this.toolStripMenuItem006});
			this.toolStripMenuItem_00.Name = "toolStripMenuItem_00";
			this.toolStripMenuItem_00.Size = new System.Drawing.Size(68, 20);
			this.toolStripMenuItem_00.Text = "ファイル";
			this.toolStripMenuItem_00.DropDownOpened += new System.EventHandler(this.toolStripMenuItem_00_DropDownOpened);
			// 
			// toolStripMenuItem000
			// 
			this.toolStripMenuItem000.Name = "toolStripMenuItem000";
			this.toolStripMenuItem000.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.toolStripMenuItem000.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem000.Text = "イメージを開く";
			this.toolStripMenuItem000.ToolTipText = "open image file";
			this.toolStripMenuItem000.Click += new System.EventHandler(this.toolStripMenuItem000_Click);
			// 
			// toolStripMenuItem010
			// 
			this.toolStripMenuItem010.Name = "toolStripMenuItem010";
			this.toolStripMenuItem010.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem010.Text = "クリップボードのイメージを開く";
			this.toolStripMenuItem010.Click += new System.EventHandler(this.toolStripMenuItem010_Click);
			// 
			// toolStripMenuItem001
			// 
			this.toolStripMenuItem001.Name = "toolStripMenuItem001";
			this.toolStripMenuItem001.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem001.Text = "イメージを読み直す";
			this.toolStripMenuItem001.ToolTipText = "reload image";
			this.toolStripMenuItem001.Click += new System.EventHandler(this.toolStripMenuItem001_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(253, 6);
			// 
			// toolStripMenuItem008
			// 
			this.toolStripMenuItem008.Name = "toolStripMenuItem008";
			this.toolStripMenuItem008.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem008.Text = "イメージをすべて閉じる";
			this.toolStripMenuItem008.ToolTipText = "close all window";
			this.toolStripMenuItem008.Click += new System.EventHandler(this.toolStripMenuItem008_Click);
			// 
			// toolStripMenuItem002
			// 
			this.toolStripMenuItem002.Name = "toolStripMenuItem002";
			this.toolStripMenuItem002.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.W)));
			this.toolStripMenuItem002.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem002.Text = "イメージを閉じる";
			this.toolStripMenuItem002.ToolTipText = "close current window";
			this.toolStripMenuItem002.Click += new System.EventHandler(this.toolStripMenuItem002_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(253, 6);
			// 
			// toolStripMenuItem003
			// 
			this.toolStripMenuItem003.Name = "toolStripMenuItem003";
			this.toolStripMenuItem003.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.toolStripMenuItem003.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem003.Text = "イメージを保存";
			this.toolStripMenuItem003.ToolTipText = "save current image";
			this.toolStripMenuItem003.Click += new System.EventHandler(this.toolStripMenuItem003_Click);
			// 
			// toolStripMenuItem004
			// 
			this.toolStripMenuItem004.Name = "toolStripMenuItem004";
			this.toolStripMenuItem004.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem004.Text = "イメージを別名で保存";
			this.toolStripMenuItem004.ToolTipText = "save image to another name";
			this.toolStripMenuItem004.Click += new System.EventHandler(this.toolStripMenuItem004_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(253, 6);
			// 
			// toolStripMenuItem011
			// 
			this.toolStripMenuItem011.Name = "toolStripMenuItem011";
			this.toolStripMenuItem011.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem011.Text = "印刷";
			this.toolStripMenuItem011.Click += new System.EventHandler(this.toolStripMenuItem011_Click);
			// 
			// toolStripMenuItem013
			// 
			this.toolStripMenuItem013.Name = "toolStripMenuItem013";
			this.toolStripMenuItem013.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem013.Text = "印刷の前に確認する";
			this.toolStripMenuItem013.Click += new System.EventHandler(this.toolStripMenuItem013_Click);
			// 
			// toolStripMenuItem012
			// 
			this.toolStripMenuItem012.Name = "toolStripMenuItem012";
			this.toolStripMenuItem012.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem012.Text = "最近開いたファイル";
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(253, 6);
			// 
			// toolStripMenuItem005
			// 
			this.toolStripMenuItem005.Name = "toolStripMenuItem005";
			this.toolStripMenuItem005.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem005.Text = "環境設定";
			this.toolStripMenuItem005.ToolTipText = "option";
			this.toolStripMenuItem005.Click += new System.EventHandler(this.toolStripMenuItem005_Click);
			// 
			// toolStripMenuItem007
			// 
			this.toolStripMenuItem007.Name = "toolStripMenuItem007";
			this.toolStripMenuItem007.ShortcutKeys = System.Windows.Forms.Keys.F7;
			this.toolStripMenuItem007.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem007.Text = "バッチ処理";
			this.toolStripMenuItem007.Click += new System.EventHandler(this.toolStripMenuItem007_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(253, 6);
			// 
			// toolStripMenuItem006
			// 
			this.toolStripMenuItem006.Name = "toolStripMenuItem006";
			this.toolStripMenuItem006.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Q)));
			this.toolStripMenuItem006.Size = new System.Drawing.Size(256, 22);
			this.toolStripMenuItem006.Text = "終了";
			this.toolStripMenuItem006.ToolTipText = "apprication exit";
			this.toolStripMenuItem006.Click += new System.EventHandler(this.toolStripMenuItem006_Click);
			// 
			// toolStripMenuItem_01
			// 
			this.toolStripMenuItem_01.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem100,
            this.toolStripMenuItem101,
            this.toolStripSeparator10,
            this.toolStripMenuItem102});
			this.toolStripMenuItem_01.Name = "toolStripMenuItem_01";
			this.toolStripMenuItem_01.Size = new System.Drawing.Size(44, 20);
			this.toolStripMenuItem_01.Text = "編集";
			// 
			// toolStripMenuItem100
			// 
			this.toolStripMenuItem100.Name = "toolStripMenuItem100";
			this.toolStripMenuItem100.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
			this.toolStripMenuItem100.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItem100.Text = "１段階元に戻す";
			this.toolStripMenuItem100.Click += new System.EventHandler(this.toolStripMenuItem100_Click);
			// 
			// toolStripMenuItem101
			// 
			this.toolStripMenuItem101.Name = "toolStripMenuItem101";
			this.toolStripMenuItem101.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Z)));
			this.toolStripMenuItem101.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItem101.Text = "元に戻すを取り消し";
			this.toolStripMenuItem101.Click += new System.EventHandler(this.toolStripMenuItem101_Click);
			// 
			// toolStripSeparator10
			// 
			this.toolStripSeparator10.Name = "toolStripSeparator10";
			this.toolStripSeparator10.Size = new System.Drawing.Size(265, 6);
			// 
			// toolStripMenuItem102
			// 
			this.toolStripMenuItem102.Name = "toolStripMenuItem102";
			this.toolStripMenuItem102.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
			this.toolStripMenuItem102.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItem102.Text = "クリップボードにコピー";
			this.toolStripMenuItem102.Click += new System.EventHandler(this.toolStripMenuItem102_Click);
			// 
			// toolStripMenuItem_02
			// 
			this.toolStripMenuItem_02.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem200,
            this.toolStripMenuItem201,
            this.toolStripMenuItem202,
            this.toolStripSeparator3,
            this.toolStripMenuItem203,
            this.toolStripMenuItem204,
            this.toolStripMenuItem205,
            this.toolStripMenuItem206});
			this.toolStripMenuItem_02.Name = "toolStripMenuItem_02";
			this.toolStripMenuItem_02.Size = new System.Drawing.Size(44, 20);
			this.toolStripMenuItem_02.Text = "表示";
			this.toolStripMenuItem_02.DropDownOpening += new System.EventHandler(this.toolStripMenuItem_02_DropDownOpening);
			// 
			// toolStripMenuItem200
			// 
			this.toolStripMenuItem200.Name = "toolStripMenuItem200";
			this.toolStripMenuItem200.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.G)));
			this.toolStripMenuItem200.Size = new System.Drawing.Size(220, 22);
			this.toolStripMenuItem200.Text = "グリッド表示";
			this.toolStripMenuItem200.Click += new System.EventHandler(this.toolStripMenuItem200_Click);
			// 
			// toolStripMenuItem201
			// 
			this.toolStripMenuItem201.Name = "toolStripMenuItem201";
			this.toolStripMenuItem201.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton) | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
			this.toolStripMenuItem201.Size = new System.Drawing.Size(220, 22);
			this.toolStripMenuItem201.Text = "イメージ拡大";
			this.toolStripMenuItem201.Click += new System.EventHandler(this.toolStripMenuItem201_Click);
			// 
			// toolStripMenuItem202
			// 
			this.toolStripMenuItem202.Name = "toolStripMenuItem202";
			this.toolStripMenuItem202.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
			this.toolStripMenuItem202.Size = new System.Drawing.Size(220, 22);
			this.toolStripMenuItem202.Text = "イメージ縮小";
			this.toolStripMenuItem202.Click += new System.EventHandler(this.toolStripMenuItem201_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(217, 6);
			// 
			// toolStripMenuItem203
			// 
			this.toolStripMenuItem203.Name = "toolStripMenuItem203";
			this.toolStripMenuItem203.Size = new System.Drawing.Size(220, 22);
			this.toolStripMenuItem203.Text = "パレットウィンドウ";
			this.toolStripMenuItem203.Click += new System.EventHandler(this.toolStripMenuItem203_Click);
			// 
			// toolStripMenuItem204
			// 
			this.toolStripMenuItem204.Name = "toolStripMenuItem204";
			this.toolStripMenuItem204.Size = new System.Drawing.Size(220, 22);
			this.toolStripMenuItem204.Text = "開いているウィンドウ";
			// 
			// toolStripMenuItem205
			// 
			this.toolStripMenuItem205.Name = "toolStripMenuItem205";
			this.toolStripMenuItem205.Size = new System.Drawing.Size(220, 22);
			this.toolStripMenuItem205.Text = "リストビュー";
			this.toolStripMenuItem205.Visible = false;
			this.toolStripMenuItem205.Click += new System.EventHandler(this.toolStripMenuItem205_Click);
			// 
			// toolStripMenuItem206
			// 
			this.toolStripMenuItem206.Name = "toolStripMenuItem206";
			this.toolStripMenuItem206.Size = new System.Drawing.Size(220, 22);
			this.toolStripMenuItem206.Text = "AVIウィンドウ";
			this.toolStripMenuItem206.Click += new System.EventHandler(this.toolStripMenuItem206_Click);
			// 
			// toolStripMenuItem_03
			// 
			this.toolStripMenuItem_03.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem390,
            this.toolStripMenuItem391,
            this.toolStripSeparator11,
            this.toolStripMenuItem330,
            this.toolStripMenuItem331,
            this.toolStripSeparator5,
            this.toolStripMenuItem305,
            this.toolStripMenuItem306,
            this.toolStripMenuItem307});
			this.toolStripMenuItem_03.Name = "toolStripMenuItem_03";
			this.toolStripMenuItem_03.Size = new System.Drawing.Size(44, 20);
			this.toolStripMenuItem_03.Text = "変換";
			this.toolStripMenuItem_03.DropDownOpened += new System.EventHandler(this.toolStripMenuItem_03_DropDownOpened);
			// 
			// toolStripMenuItem390
			// 
			this.toolStripMenuItem390.Name = "toolStripMenuItem390";
			this.toolStripMenuItem390.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
			this.toolStripMenuItem390.Size = new System.Drawing.Size(217, 22);
			this.toolStripMenuItem390.Text = "減色";
			this.toolStripMenuItem390.Click += new System.EventHandler(this.toolStripMenuItem390_Click);
			// 
			// toolStripMenuItem391
			// 
			this.toolStripMenuItem391.Name = "toolStripMenuItem391";
			this.toolStripMenuItem391.Size = new System.Drawing.Size(217, 22);
			this.toolStripMenuItem391.Text = "減色オプション設定";
			this.toolStripMenuItem391.Click += new System.EventHandler(this.toolStripMenuItem391_Click);
			// 
			// toolStripSeparator11
			// 
			this.toolStripSeparator11.Name = "toolStripSeparator11";
			this.toolStripSeparator11.Size = new System.Drawing.Size(214, 6);
			// 
			// toolStripMenuItem330
			// 
			this.toolStripMenuItem330.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem301,
            this.toolStripMenuItem302,
            this.toolStripMenuItem303,
            this.toolStripMenuItem304});
			this.toolStripMenuItem330.Name = "toolStripMenuItem330";
			this.toolStripMenuItem330.Size = new System.Drawing.Size(217, 22);
			this.toolStripMenuItem330.Text = "回転、反転";
			// 
			// toolStripMenuItem301
			// 
			this.toolStripMenuItem301.Name = "toolStripMenuItem301";
			this.toolStripMenuItem301.Size = new System.Drawing.Size(178, 22);
			this.toolStripMenuItem301.Text = "右周りに９０°回転";
			this.toolStripMenuItem301.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem302
			// 
			this.toolStripMenuItem302.Name = "toolStripMenuItem302";
			this.toolStripMenuItem302.Size = new System.Drawing.Size(178, 22);
			this.toolStripMenuItem302.Text = "左周りに９０°回転";
			this.toolStripMenuItem302.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem303
			// 
			this.toolStripMenuItem303.Name = "toolStripMenuItem303";
			this.toolStripMenuItem303.Size = new System.Drawing.Size(178, 22);
			this.toolStripMenuItem303.Text = "上下を１８０°反転";
			this.toolStripMenuItem303.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem304
			// 
			this.toolStripMenuItem304.Name = "toolStripMenuItem304";
			this.toolStripMenuItem304.Size = new System.Drawing.Size(178, 22);
			this.toolStripMenuItem304.Text = "左右を１８０°反転";
			this.toolStripMenuItem304.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem331
			// 
			this.toolStripMenuItem331.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem310,
            this.toolStripMenuItem311,
            this.toolStripMenuItem312,
            this.toolStripMenuItem313,
            this.toolStripMenuItem314,
            this.toolStripMenuItem315,
            this.toolStripMenuItem316,
            this.toolStripMenuItem317});
			this.toolStripMenuItem331.Name = "toolStripMenuItem331";
			this.toolStripMenuItem331.Size = new System.Drawing.Size(217, 22);
			this.toolStripMenuItem331.Text = "カラー変換";
			// 
			// toolStripMenuItem310
			// 
			this.toolStripMenuItem310.Name = "toolStripMenuItem310";
			this.toolStripMenuItem310.Size = new System.Drawing.Size(287, 22);
			this.toolStripMenuItem310.Text = "輝度をアルファに書き込み";
			this.toolStripMenuItem310.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem311
			// 
			this.toolStripMenuItem311.Name = "toolStripMenuItem311";
			this.toolStripMenuItem311.Size = new System.Drawing.Size(287, 22);
			this.toolStripMenuItem311.Text = "アルファを全て1にする";
			this.toolStripMenuItem311.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem312
			// 
			this.toolStripMenuItem312.Name = "toolStripMenuItem312";
			this.toolStripMenuItem312.Size = new System.Drawing.Size(287, 22);
			this.toolStripMenuItem312.Text = "[透過対象色]のアルファを0にする";
			this.toolStripMenuItem312.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem313
			// 
			this.toolStripMenuItem313.Name = "toolStripMenuItem313";
			this.toolStripMenuItem313.Size = new System.Drawing.Size(287, 22);
			this.toolStripMenuItem313.Text = "モノクロ";
			this.toolStripMenuItem313.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem314
			// 
			this.toolStripMenuItem314.Name = "toolStripMenuItem314";
			this.toolStripMenuItem314.Size = new System.Drawing.Size(287, 22);
			this.toolStripMenuItem314.Text = "カラーを反転";
			this.toolStripMenuItem314.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem315
			// 
			this.toolStripMenuItem315.Name = "toolStripMenuItem315";
			this.toolStripMenuItem315.Size = new System.Drawing.Size(287, 22);
			this.toolStripMenuItem315.Text = "アルファ0部に不透明境界カラーを取得";
			this.toolStripMenuItem315.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem316
			// 
			this.toolStripMenuItem316.Name = "toolStripMenuItem316";
			this.toolStripMenuItem316.Size = new System.Drawing.Size(287, 22);
			this.toolStripMenuItem316.Text = "[透過対象色]をバックカラーにする";
			this.toolStripMenuItem316.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripMenuItem317
			// 
			this.toolStripMenuItem317.Name = "toolStripMenuItem317";
			this.toolStripMenuItem317.Size = new System.Drawing.Size(287, 22);
			this.toolStripMenuItem317.Text = "[透過対象色]を1パレット目に移動";
			this.toolStripMenuItem317.Click += new System.EventHandler(this.toolStripMenuItem301_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(214, 6);
			// 
			// toolStripMenuItem305
			// 
			this.toolStripMenuItem305.Name = "toolStripMenuItem305";
			this.toolStripMenuItem305.Size = new System.Drawing.Size(217, 22);
			this.toolStripMenuItem305.Text = "ARGBフォーマットに変換";
			this.toolStripMenuItem305.Click += new System.EventHandler(this.toolStripMenuItem305_Click);
			// 
			// toolStripMenuItem306
			// 
			this.toolStripMenuItem306.Name = "toolStripMenuItem306";
			this.toolStripMenuItem306.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.T)));
			this.toolStripMenuItem306.Size = new System.Drawing.Size(217, 22);
			this.toolStripMenuItem306.Text = "サイズ変更";
			this.toolStripMenuItem306.Click += new System.EventHandler(this.toolStripMenuItem306_Click);
			// 
			// toolStripMenuItem307
			// 
			this.toolStripMenuItem307.Name = "toolStripMenuItem307";
			this.toolStripMenuItem307.Size = new System.Drawing.Size(217, 22);
			this.toolStripMenuItem307.Text = "拡大、縮小";
			this.toolStripMenuItem307.Click += new System.EventHandler(this.toolStripMenuItem307_Click);
			// 
			// toolStripMenuItem_10
			// 
			this.toolStripMenuItem_10.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1000});
			this.toolStripMenuItem_10.Name = "toolStripMenuItem_10";
			this.toolStripMenuItem_10.Size = new System.Drawing.Size(56, 20);
			this.toolStripMenuItem_10.Text = "ヘルプ";
			// 
			// toolStripMenuItem1000
			// 
			this.toolStripMenuItem1000.Name = "toolStripMenuItem1000";
			this.toolStripMenuItem1000.Size = new System.Drawing.Size(169, 22);
			this.toolStripMenuItem1000.Text = "COLGA について";
			this.toolStripMenuItem1000.Click += new System.EventHandler(this.toolStripMenuItem1000_Click);
			// 
			// statusStrip1
			// 
			this.statusStrip1.AllowDrop = true;
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
			this.statusStrip1.Location = new System.Drawing.Point(0, 400);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(645, 22);
			this.statusStrip1.SizingGrip = false;
			this.statusStrip1.TabIndex = 1;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// toolStripStatusLabel1
			// 
			this.toolStripStatusLabel1.AutoSize = false;
			this.toolStripStatusLabel1.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(48, 17);
			this.toolStripStatusLabel1.Text = "0";
			this.toolStripStatusLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.DefaultExt = "bmp";
			this.openFileDialog1.Filter = "ビットマップファイル(bmp)|*.bmp|JPEGファイル(jpg)|*.jpg|PNGファイル(png)|*.p" +
			"ng|TIFFファイル(tif)|*.tif|GIFファイル(gif)|*.gif|Targaファイル(tga)|*.tga|全てのファ" +
			"イル|*.*";
			this.openFileDialog1.Multiselect = true;
			this.openFileDialog1.Title = "イメージを開く";
			// 
			// imageList_backGrpond
			// 
			this.imageList_backGrpond.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_backGrpond.ImageStream")));
			this.imageList_backGrpond.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList_backGrpond.Images.SetKeyName(0, "backpattern.BMP");
			this.imageList_backGrpond.Images.SetKeyName(1, "backpattern2.BMP");
			this.imageList_backGrpond.Images.SetKeyName(2, "backpattern3.BMP");
			this.imageList_backGrpond.Images.SetKeyName(3, "backpattern4.BMP");
			this.imageList_backGrpond.Images.SetKeyName(4, "backpattern5.BMP");
			// 
			// printPreviewDialog1
			// 
			this.printPreviewDialog1.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.printPreviewDialog1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.printPreviewDialog1.ClientSize = new System.Drawing.Size(400, 300);
			this.printPreviewDialog1.Enabled = true;
			this.printPreviewDialog1.Icon = ((System.Drawing.Icon)(resources.GetObject("printPreviewDialog1.Icon")));
			this.printPreviewDialog1.Name = "printPreviewDialog1";
			this.printPreviewDialog1.Visible = false;
			// 
			// Form1
			// 
			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
			this.ClientSize = new System.Drawing.Size(645, 422);
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.IsMdiContainer = true;
			this.KeyPreview = true;
			this.MainMenuStrip = this.menuStrip1;
			this.MinimumSize = new System.Drawing.Size(480, 360);
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "COLGA";
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form1_DragDrop);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Form1_DragEnter);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		/// <summary>
		/// Counterpart of the constructor's conv_wxyz_init; the components container also owns the
		/// background image list created in InitializeComponent.
		/// </summary>
		private void ond() {  // 後片付け
			Module1.conv_wxyz_final();
			if( components != null ) components.Dispose();
		}

		/// <summary>
		/// Writes the settings as alternating lines, a key line followed by its value line, which
		/// load_ini_file reads back in pairs; the loader accepts keys in any order, but each value
		/// must sit directly after its key.
		/// </summary>
		private void save_ini_file() {
			bool flgOn = true;

			System.IO.TextWriter twr;
			clgbase cbase = clgbase.CLG;
			string sPath = cbase.get_clg_app_path() + "\\colga.ini";

			// A hidden file is made Normal first because StreamWriter opens the path for
			// overwrite, which Windows refuses on a hidden file.
			if( System.IO.File.Exists( sPath ) == flgOn
					&&
					(System.IO.File.GetAttributes( sPath ) & System.IO.FileAttributes.Hidden) != 0x0 ) {

				System.IO.File.SetAttributes( sPath, System.IO.FileAttributes.Normal );
			}

			twr = new System.IO.StreamWriter( sPath );
			// The version pair is written first; the loader recognises the key but ignores its
			// value.
			twr.WriteLine( "Setting File Version" );
			twr.WriteLine( "1.0" );

			// mainform
			if( WindowState == FormWindowState.Normal ) {
				// In the Normal state the live bounds are saved.
				twr.WriteLine( "MainWindow Left" );
				twr.WriteLine( this.Left );
				twr.WriteLine( "MainWindow Top" );
				twr.WriteLine( this.Top );
				twr.WriteLine( "MainWindow Width" );
				twr.WriteLine( this.Width );
				twr.WriteLine( "MainWindow Height" );
				twr.WriteLine( this.Height );
			}
			else {
				// Maximized or minimized: RestoreBounds gives the normal-state rectangle, so after
				// the next start restoring the window returns to that size instead of the
				// maximized one.
				twr.WriteLine( "MainWindow Left" );
				twr.WriteLine( this.RestoreBounds.Left );
				twr.WriteLine( "MainWindow Top" );
				twr.WriteLine( this.RestoreBounds.Top );
				twr.WriteLine( "MainWindow Width" );
				twr.WriteLine( this.RestoreBounds.Width );
				twr.WriteLine( "MainWindow Height" );
				twr.WriteLine( this.RestoreBounds.Height );
			}
			twr.WriteLine( "MainWindow State" );
			// Written as the enum's integer and cast back on load; it follows the four bounds, so
			// the loader sets the bounds before the state.
			twr.WriteLine( (int)WindowState );

			// palette
			twr.WriteLine( "Palette Disp" );
			// Visibility is stored as 1 or 0; the loader treats any nonzero value as visible.
			if( fpalette.Visible != false ) twr.WriteLine( 1 );
			else twr.WriteLine( 0 );
			twr.WriteLine( "Palette Left" );
			twr.WriteLine( fpalette.Left );
			twr.WriteLine( "Palette Top" );
			twr.WriteLine( fpalette.Top );

			// diffdlg
			twr.WriteLine( "Listview Disp" );
			if( fdiffdlg.Visible != false ) twr.WriteLine( 1 );
			else twr.WriteLine( 0 );
			twr.WriteLine( "Listview Left" );
			twr.WriteLine( fdiffdlg.Left );
			twr.WriteLine( "Listview Top" );
			twr.WriteLine( fdiffdlg.Top );
			twr.WriteLine( "Listview PATH1" );
			// Paths are written as plain lines, so each must be a single line for the key/value
			// pairs after it to stay aligned.
			twr.WriteLine( fdiffdlg.f1_dir );
			twr.WriteLine( "Listview PATH2" );
			twr.WriteLine( fdiffdlg.f2_dir );

			// avi
			twr.WriteLine( "AVI Player Left" );
			twr.WriteLine( faviwindow.Left );
			twr.WriteLine( "AVI Player Top" );
			twr.WriteLine( faviwindow.Top );
			twr.WriteLine( "AVI Player Width" );
			twr.WriteLine( faviwindow.Width );
			twr.WriteLine( "AVI Player Height" );
			twr.WriteLine( faviwindow.Height );
			twr.WriteLine( "AVI Player Disp" );
			if( faviwindow.Visible != false ) twr.WriteLine( 1 );
			else twr.WriteLine( 0 );

			// option
			twr.WriteLine( "Option Left" );
			twr.WriteLine( fgensyokuopt.Left );
			twr.WriteLine( "Option Top" );
			twr.WriteLine( fgensyokuopt.Top );

			twr.WriteLine( "Option ImageZoomLevel" );
			twr.WriteLine( cbase.zoom_level );
			twr.WriteLine( "Option ImageGridMode" );
			twr.WriteLine( cbase.grid_mode );
			twr.WriteLine( "Option GridType" );
			twr.WriteLine( cbase.grid_type );
			twr.WriteLine( "Option ARGBUnit" );
			twr.WriteLine( cbase.argb_unit );
			twr.WriteLine( "Option DrawType" );
			twr.WriteLine( cbase.draw_type );
			twr.WriteLine( "Option CursorZoom" );
			twr.WriteLine( cbase.cursor_zoom );
			twr.WriteLine( "Option BackGroundType" );
			twr.WriteLine( cbase.background_type );
			twr.WriteLine( "Option JpegCompressPercent" );
			twr.WriteLine( cbase.jpeg_compress );
			twr.WriteLine( "Option DDSFormat" );
			twr.WriteLine( (int)(cbase.dds_format) );
			twr.WriteLine( "Option PVRFormat" );
			twr.WriteLine( (int)(cbase.pvr_format) );

			twr.WriteLine( "EnvOption NukiColor" );
			// Colours are written as hex through an int cast: 0xFF00FF00 becomes the int
			// -16711936, which Convert.ToString(..., 16) prints in two's complement as ff00ff00,
			// and the loader's Convert.ToUInt32(..., 16) turns that back into 0xFF00FF00.
			twr.WriteLine( Convert.ToString((int)cbase.nuki_color, 16) );
			twr.WriteLine( "EnvOption NukiRange" );
			twr.WriteLine( cbase.nuki_range );
			twr.WriteLine( "EnvOption NukiFlgColor" );
			twr.WriteLine( cbase.nuki_flg_color );
			twr.WriteLine( "EnvOption NukiFlgAlpha0" );
			twr.WriteLine( cbase.nuki_flg_alpha0 );
			twr.WriteLine( "EnvOption NukiFlgPalette0" );
			twr.WriteLine( cbase.nuki_flg_palette0 );
			twr.WriteLine( "EnvOption BackColor" );
			twr.WriteLine( Convert.ToString((int)cbase.back_color, 16) );

			twr.WriteLine( "Option TargetColor" );
			twr.WriteLine( cbase.target_color );
			twr.WriteLine( "Option TargetColorMode" );
			twr.WriteLine( cbase.conv_mode );
			twr.WriteLine( "Option DitherType" );
			twr.WriteLine( cbase.dither_type );
			twr.WriteLine( "Option DitherLevel" );
			twr.WriteLine( cbase.dither_level );
			twr.WriteLine( "Option TransparencyMode" );
			twr.WriteLine( cbase.transparency_mode );

			twr.WriteLine( "TRIM trim_palette_reserve" );
			twr.WriteLine( cbase.trim_palette_reserve );

			twr.WriteLine( "BATCH batch_conv_index" );
			twr.WriteLine( cbase.batch_conv_index );
			twr.WriteLine( "BATCH batch_use_out_folder" );
			twr.WriteLine( cbase.batch_use_out_folder );
			twr.WriteLine( "BATCH batch_out_folder_name" );
			twr.WriteLine( cbase.batch_out_folder_name );
			twr.WriteLine( "BATCH batch_format_type" );
			twr.WriteLine( cbase.batch_format_type );
			twr.WriteLine( "BATCH batch_over_write_check" );
			twr.WriteLine( cbase.batch_over_write_check );

			twr.WriteLine( "AVIREN aviren_option1" );
			twr.WriteLine( cbase.aviren_option1 );
			twr.WriteLine( "AVIREN aviren_option2" );
			twr.WriteLine( cbase.aviren_option2 );
			twr.WriteLine( "AVIREN aviren_option3" );
			twr.WriteLine( cbase.aviren_option3 );

			// The ten history slots form a ring whose next write position is image_last_open_pos,
			// so starting from that position writes the oldest slot first: with pos 3, key 0 gets
			// slot 3 and key 7 gets slot 0.
			int iCnt = 0;
			do {
				twr.WriteLine( "image_last_open_pos" + iCnt );
				twr.WriteLine( clgbase.CLG.image_last_open_log10[(clgbase.CLG.image_last_open_pos+iCnt) % 10] );

				iCnt = iCnt + 1;
			}while( iCnt < 10 );

			twr.Close();
		}

		/// <summary>
		/// Reads key/value line pairs until the file ends or a key has no value line; keys it does
		/// not know are skipped. Numeric values go through Convert.ToInt32 or ToUInt32, which throw
		/// FormatException on an empty or non-numeric line, and this method has no catch.
		/// </summary>
		private void load_ini_file() {
			bool flgOn = true;
			
			string line, command;
			clgbase cbase = clgbase.CLG;
			string sPath = cbase.get_clg_app_path() + "\\colga.ini";

			System.Drawing.Size szClient;

			System.IO.TextReader trd;
			System.Drawing.Rectangle rt;
			int movable_width, movable_height;

			// Primary screen bounds, used only to pull back a main window whose saved Left or Top
			// lies too far right or down.
			rt = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

			if( System.IO.File.Exists( sPath ) == flgOn ) {
				trd = new System.IO.StreamReader( sPath );
				line = trd.ReadLine();
				// line holds the key and command the value; the next key is read at the bottom of
				// the loop.
				if( line != null ) do {
					command = trd.ReadLine();
					if( command == null  ) break;

					if( String.Compare( line, "Setting File Version" ) == 0 ) {
					}
					else if( String.Compare( line, "MainWindow Left" ) == 0 ) {
						this.Left = Convert.ToInt32( command );
						// A Left beyond 90% of the screen width is replaced by one eighth of it:
						// on a 1920-wide screen the limit is 1728, so a saved 1800 becomes 240.
						// Negative values pass unchanged.
						movable_width = (int)(rt.Width * 0.9f);
						if( this.Left > movable_width ) {
							this.Left = rt.Width / 8;
						}
					}
					else if( String.Compare( line, "MainWindow Top" ) == 0 ) {
						this.Top = Convert.ToInt32( command );
						// Same rule vertically: on a 1080-high screen the limit is 972, so a saved
						// Top of 1000 becomes 135.
						movable_height = (int)(rt.Height * 0.9f);
						if( this.Top > movable_height ) {
							this.Top = rt.Height / 8;
						}
					}
					else if( String.Compare( line, "MainWindow Width" ) == 0 ) {
						this.Width = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "MainWindow Height" ) == 0 ) {
						this.Height = Convert.ToInt32( command );

					}
					else if( String.Compare( line, "MainWindow State" ) == 0 ) {
						// Because the state key follows the four bounds in the file, Maximized is
						// applied after the normal bounds are set, and those bounds become the
						// size to restore to.
						WindowState = (FormWindowState)Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Palette Disp" ) == 0 ) {
						if( Convert.ToInt32( command ) == 0 ) fpalette.Visible = false;
						else fpalette.Visible = true;
					}
					else if( String.Compare( line, "Palette Left" ) == 0 ) {
						// ClientSize is read before the move and written back after it, so the
						// palette ends with the same client area size it had.
						szClient = fpalette.ClientSize;
						fpalette.Left = Convert.ToInt32( command );
						fpalette.ClientSize = szClient;
					}
					else if( String.Compare( line, "Palette Top" ) == 0 ) {
						szClient = fpalette.ClientSize;
						fpalette.Top = Convert.ToInt32( command );
						fpalette.ClientSize = szClient;
					}
					else if( String.Compare( line, "Listview Disp" ) == 0 ) {
						if( Convert.ToInt32( command ) == 0 ) fdiffdlg.Visible = false;
						else fdiffdlg.Visible = true;
					}
					else if( String.Compare( line, "Listview Left" ) == 0 ) {
						szClient = fdiffdlg.ClientSize;
						fdiffdlg.Left = Convert.ToInt32( command );
						fdiffdlg.ClientSize = szClient;
					}
					else if( String.Compare( line, "Listview Top" ) == 0 ) {
						szClient = fdiffdlg.ClientSize;
						fdiffdlg.Top = Convert.ToInt32( command );
						fdiffdlg.ClientSize = szClient;
					}
					else if( String.Compare( line, "Listview PATH1" ) == 0 ) {
						fdiffdlg.f1_dir = command;
					}
					else if( String.Compare( line, "Listview PATH2" ) == 0 ) {
						fdiffdlg.f2_dir = command;
					}
					else if( String.Compare( line, "AVI Player Left" ) == 0 ) {
						faviwindow.Left = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "AVI Player Top" ) == 0 ) {
						faviwindow.Top = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "AVI Player Width" ) == 0 ) {
						faviwindow.Width = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "AVI Player Height" ) == 0 ) {
						faviwindow.Height = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "AVI Player Disp" ) == 0 ) {
						if( Convert.ToInt32( command ) == 0 ) faviwindow.Visible = false;
						else faviwindow.Visible = true;
					}

					else if( String.Compare( line, "Option Left" ) == 0 ) {
						szClient = fgensyokuopt.ClientSize;
						fgensyokuopt.Left = Convert.ToInt32( command );
						fgensyokuopt.ClientSize = szClient;
					}
					else if( String.Compare( line, "Option Top" ) == 0 ) {
						szClient = fgensyokuopt.ClientSize;
						fgensyokuopt.Top = Convert.ToInt32( command );
						fgensyokuopt.ClientSize = szClient;
					}
					else if( String.Compare( line, "Option ImageZoomLevel" ) == 0 ) {
						cbase.zoom_level = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option ImageGridMode" ) == 0 ) {
						cbase.grid_mode = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option GridType" ) == 0 ) {
						cbase.grid_type = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option ARGBUnit" ) == 0 ) {
						cbase.argb_unit = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option DrawType" ) == 0 ) {
						cbase.draw_type = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option CursorZoom" ) == 0 ) {
						cbase.cursor_zoom = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option BackGroundType" ) == 0 ) {
						cbase.background_type = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option JpegCompressPercent" ) == 0 ) {
						cbase.jpeg_compress = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option DDSFormat" ) == 0 ) {
						// The stored integer is cast to DDSFMT without a range check, so an
						// unknown number becomes an undefined enum value rather than an error; the
						// same holds for PVRFMT below.
						cbase.dds_format = (DDSFMT)(Convert.ToInt32( command ));
					}
					else if( String.Compare( line, "Option PVRFormat" ) == 0 ) {
						cbase.pvr_format = (PVRFMT)(Convert.ToInt32( command ));
					}
					else if( String.Compare( line, "EnvOption NukiColor" ) == 0 ) {
						// Hex text as written by save_ini_file, parsed back to the unsigned colour
						// value.
						cbase.nuki_color = Convert.ToUInt32( command, 16 );
					}
					else if( String.Compare( line, "EnvOption NukiRange" ) == 0 ) {
						cbase.nuki_range = Convert.ToUInt32( command );
					}
					else if( String.Compare( line, "EnvOption NukiFlgColor" ) == 0 ) {
						cbase.nuki_flg_color = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "EnvOption NukiFlgAlpha0" ) == 0 ) {
						cbase.nuki_flg_alpha0 = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "EnvOption NukiFlgPalette0" ) == 0 ) {
						cbase.nuki_flg_palette0 = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "EnvOption BackColor" ) == 0 ) {
						cbase.back_color = Convert.ToUInt32( command, 16 );
					}
					else if( String.Compare( line, "Option TargetColor" ) == 0 ) {
						cbase.target_color = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option TargetColorMode" ) == 0 ) {
						cbase.conv_mode = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option DitherType" ) == 0 ) {
						cbase.dither_type = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option DitherLevel" ) == 0 ) {
						cbase.dither_level = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "Option TransparencyMode" ) == 0 ) {
						cbase.transparency_mode = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "TRIM trim_palette_reserve" ) == 0 ) {
						cbase.trim_palette_reserve = Convert.ToInt32( command );
					}

					else if( String.Compare( line, "BATCH batch_conv_index" ) == 0 ) {
						cbase.batch_conv_index = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "BATCH batch_use_out_folder" ) == 0 ) {
						cbase.batch_use_out_folder = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "BATCH batch_out_folder_name" ) == 0 ) {
						cbase.batch_out_folder_name = command;
					}
					else if( String.Compare( line, "BATCH batch_format_type" ) == 0 ) {
						cbase.batch_format_type = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "BATCH batch_over_write_check" ) == 0 ) {
						cbase.batch_over_write_check = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "AVIREN aviren_option1" ) == 0 ) {
						cbase.aviren_option1 = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "AVIREN aviren_option2" ) == 0 ) {
						cbase.aviren_option2 = Convert.ToInt32( command );
					}
					else if( String.Compare( line, "AVIREN aviren_option3" ) == 0 ) {
						cbase.aviren_option3 = Convert.ToInt32( command );
					}

					// Runs for every pair, not just history keys: a key image_last_open_posN puts
					// its value into slot N directly, and an empty value leaves that slot as it
					// was. This method does not restore image_last_open_pos.
					int iCnt = 0;
					do {
						if( String.Compare( line, "image_last_open_pos" + iCnt ) == 0 && String.Compare( command, "" ) != 0 ) {
							clgbase.CLG.image_last_open_log10[iCnt] = command;
						}

						iCnt = iCnt + 1;
					}while( iCnt < 10 );

					line = trd.ReadLine();

				}while( line != null );
				trd.Close();
			}
			// なければデフォルト値
			else {
				// No settings file: the main window opens maximized, the palette is hidden but
				// placed at (520, 40), the colour-reduction dialog at (64, 64), and the comparison
				// list and AVI window are hidden.
				WindowState = FormWindowState.Maximized;

				fpalette.Visible = false;
				szClient = fpalette.ClientSize;
				fpalette.Left = 520;
				fpalette.Top = 40;
				fpalette.ClientSize = szClient;

				szClient = fgensyokuopt.ClientSize;
				fgensyokuopt.Left = 64;
				fgensyokuopt.Top = 64;
				fgensyokuopt.ClientSize = szClient;

				fdiffdlg.Visible = false;
				faviwindow.Visible = false;
			}
		}

		// 最後に開いたファイル名
		private void set_image_last_open( string str ) {
			// The last-opened path is recorded even when it is already in the ring, so the Open
			// dialog starts from it next time.
			clgbase.CLG.image_last_open_file = str;
			
			int iCnt = 0;
			do {
				// A path already present anywhere in the ring returns here, so duplicates are
				// never stored and an existing entry's position is not refreshed.
				if( String.Compare( str, clgbase.CLG.image_last_open_log10[iCnt] ) == 0 ) return;

				iCnt = iCnt + 1;
			}while( iCnt < 10 );

			// Otherwise the path overwrites the slot at the ring position, which then advances
			// with wraparound: with pos 9 the path goes to slot 9 and pos becomes 0.
			clgbase.CLG.image_last_open_log10[clgbase.CLG.image_last_open_pos] = str;
			clgbase.CLG.image_last_open_pos = (clgbase.CLG.image_last_open_pos + 1) % 10;
		}

		// 新規ウィンドウを開く
		private void file_open_new_window( string fname ) {
			mdichild childFrm;

			clgbase cbase = clgbase.CLG;
			// The window gets its title before loading because childFileOpen is passed
			// childFrm.Text; the clipboard command calls this method with a null name.
			childFrm = new mdichild();
			childFrm.MdiParent = this;
			childFrm.Text = fname;

			// A nonzero result from childFileOpen is handled as a failed load: the window is
			// closed before it is ever shown.
			if( childFrm.childFileOpen( childFrm.Text ) != 0 ) {
				childFrm.Close();
				return;
			}
			// After Show, undo_add records the loaded image as the first undo state and
			// edit_change is cleared; the global zoom, grid and draw settings are then copied into
			// the new image before the zoom redraw.
			childFrm.Show();
			childFrm.undo_add();
			childFrm.edit_change = 0;
			childFrm.image.zoom_scale_level = cbase.zoom_level;
			childFrm.image.grid_mode = cbase.grid_mode;
			childFrm.image.draw_type = cbase.draw_type;
			childFrm.mdichild_zoom_change();
		}

		// ファイルを開く
		private void image_files_open( string[] files ) {
			bool flgOn = true;
			int iCnt = 0;
			// Names that are not existing files are skipped without a message; each existing one
			// is added to the history and opened in its own window, in array order.
			if( iCnt < files.Length ) do {
				string filename = files[iCnt];

				if( System.IO.File.Exists( filename ) == flgOn ) {
					set_image_last_open( filename );
					file_open_new_window( filename );
				}

				iCnt = iCnt + 1;
			}while( iCnt < files.Length );
		}

		/// <summary>
		/// Cancel in the confirmation keeps the application open and saves nothing. OK saves the
		/// settings here, because Mono hides the tool windows before FormClosed.
		/// </summary>
		private void Form1_FormClosing( object sender, System.Windows.Forms.FormClosingEventArgs e ) {
			// The question is asked for every close request that reaches this handler, including
			// the Exit menu item, which only calls Close.
			if( System.Windows.Forms.MessageBox.Show(
				"アプリケーションを終了しますか？", "終了確認", System.Windows.Forms.MessageBoxButtons.OKCancel )
				== System.Windows.Forms.DialogResult.Cancel ) {
				e.Cancel = true;
			}
			else save_ini_file();
		}

		private void Form1_FormClosed( object sender, System.Windows.Forms.FormClosedEventArgs e ) {
		}

		// ドラッグエンター
		private void Form1_DragEnter( object sender, System.Windows.Forms.DragEventArgs e ) {
			if( e.Data.GetDataPresent( DataFormats.FileDrop ) ) { // ファイルがドラッグされているなら、
				e.Effect = DragDropEffects.Copy; // マウスカーソルをドロップを許可するカーソルに変える
			}
		}
		// ドラッグドロップ
		private void Form1_DragDrop( object sender, System.Windows.Forms.DragEventArgs e ) {
			// ドラッグ＆ドロップされたファイルのフルパスを文字列配列として取得
			if( e.Data.GetDataPresent( DataFormats.FileDrop ) ) {
				// Dropped files take the same path as the Open dialog, so dropped folders or files
				// that no longer exist fail the File.Exists check and are skipped.
				string[] files = e.Data.GetData( DataFormats.FileDrop ) as string[];

				image_files_open( files );
			}
		}

		// ファイル->イメージを開く
		private void toolStripMenuItem000_Click( object sender, System.EventArgs e ) {
			bool flgOn = true;
			clgbase cbase = clgbase.CLG;

			openFileDialog1.Title = "イメージを開く";
			// When the last-opened file still exists, the dialog starts in its folder with it
			// preselected; otherwise the dialog keeps whatever folder and name it had.
			if( cbase.image_last_open_file != null && System.IO.File.Exists( cbase.image_last_open_file ) == flgOn ) {
				string ldir = System.IO.Path.GetDirectoryName( cbase.image_last_open_file );

				openFileDialog1.InitialDirectory = ldir;
				openFileDialog1.FileName = cbase.image_last_open_file;
			}

			if( openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK ) {
				// FileNames carries every selected file, since the dialog allows multiple
				// selection.
				image_files_open( openFileDialog1.FileNames );
			}
		}

		private void toolStripMenuItem010_Click( object sender, System.EventArgs e ) {
			bool flgOn = true;
			// Only when the clipboard holds an image; file_open_new_window gets a null name, and
			// nothing is added to the history.
			if( System.Windows.Forms.Clipboard.ContainsImage() == flgOn ) {
				file_open_new_window( null );
			}
		}

		// ファイル->イメージを読み直す
		private void toolStripMenuItem001_Click( object sender, System.EventArgs e ) {
			// The commands below read mdichild.lastActive only after check_mdi returns nonzero; a
			// zero result ends here with a message.
			if( mdichild.check_mdi() == 0 ) {
				System.Windows.Forms.MessageBox.Show(
					"読み直す画像を選んでください", "ファイルの読み直し", System.Windows.Forms.MessageBoxButtons.OK );
				return;
			}
			mdichild f = mdichild.lastActive;
			// A file that is gone gets a message, as in the history, and the window keeps its image.
			if( f.Text != "" && System.IO.File.Exists( f.Text ) == false ) {
				System.Windows.Forms.MessageBox.Show( "ファイルが見つかりませんでした\n" + f.Text,
					"ファイルの読み直し", System.Windows.Forms.MessageBoxButtons.OK );
				return;
			}
			// The old image is disposed before childFileOpen replaces it; if the reload fails the
			// window is closed rather than left holding a disposed image.
			if( f.image != null ) f.image.Dispose();
			if( f.childFileOpen( f.Text ) != 0 ) {
				f.Close();
				return;
			}
			// A successful reload is pushed onto the undo list as a new step.
			f.undo_add();
			f.mdichild_zoom_change();
		}
		// ファイル->イメージを閉じる
		private void toolStripMenuItem002_Click( object sender, System.EventArgs e ) {
			if( mdichild.check_mdi() != 0 ) mdichild.lastActive.Close();
		}
		// ファイル->イメージをすべて閉じる
		private void toolStripMenuItem008_Click( object sender, System.EventArgs e ) {
			// Walks from the last child to the first, re-reading MdiChildren each pass, so closing
			// one window cannot shift the indexes still to be visited. The palette and AVI windows
			// are skipped, and every other child is cast to mdichild.
			int iCnt = MdiChildren.Length - 1;
			if( iCnt >= 0 ) do{
				if( MdiChildren[iCnt] != fpalette && MdiChildren[iCnt] != faviwindow ) {
					( (mdichild)(MdiChildren[iCnt]) ).Close();
				}

				iCnt = iCnt - 1;
			}while( iCnt >= 0 );
		}

		private void toolStripMenuItem003_Click( object sender, System.EventArgs e ) {
			// Argument 0 comes from the Save item and 1 from the Save As item.
			if( mdichild.check_mdi() != 0 ) mdichild.lastActive.save_image( 0 );
		}

		private void toolStripMenuItem004_Click( object sender, System.EventArgs e ) {
			if( mdichild.check_mdi() != 0 ) mdichild.lastActive.save_image( 1 );
		}

		// ファイル->環境設定
		private void toolStripMenuItem005_Click( object sender, System.EventArgs e ) {
			// 設定更新
			if( fenvoption.ShowDialog() == DialogResult.OK ) {

				// After OK the active image and the palette info are redrawn so new settings show
				// at once; with no image window nothing is refreshed.
				if( mdichild.check_mdi() != 0 ) {
					mdichild.lastActive.imageRePaint();

					fpalette.info_update();
				}
			}
		}

		// ファイル->終了
		private void toolStripMenuItem006_Click( object sender, System.EventArgs e ) {
			this.Close();
		}

		// ファイル->バッチ処理
		private void toolStripMenuItem007_Click( object sender, System.EventArgs e ) {
			clgbase cbase = clgbase.CLG;

			// Copies the five batch settings into the dialog, shows it modally and copies them
			// back whatever button closed it; the checkboxes map to 1 and 0. Setting SelectedIndex
			// to a value outside the combo's items throws ArgumentOutOfRangeException, so the
			// stored indexes must be valid.
			fbatch.comboBox1.SelectedIndex = cbase.batch_conv_index;
			fbatch.checkBox1.Checked = ( cbase.batch_use_out_folder == 0 ? false : true );
			fbatch.textBox1.Text = cbase.batch_out_folder_name;
			fbatch.comboBox2.SelectedIndex = cbase.batch_format_type;
			fbatch.checkBox2.Checked = ( cbase.batch_over_write_check == 0 ? false : true );

			fbatch.ShowDialog();

			cbase.batch_conv_index = fbatch.comboBox1.SelectedIndex;
			cbase.batch_use_out_folder = ( fbatch.checkBox1.Checked == false ? 0 : 1 );
			cbase.batch_out_folder_name = fbatch.textBox1.Text;
			cbase.batch_format_type = fbatch.comboBox2.SelectedIndex;
			cbase.batch_over_write_check = ( fbatch.checkBox2.Checked == false ? 0 : 1 );
		}


		// 編集->1段階戻す
		private void toolStripMenuItem100_Click( object sender, System.EventArgs e ) {
			if( mdichild.check_mdi() != 0 ) mdichild.lastActive.undo_image();
		}
		// 編集->戻すを取り消し
		private void toolStripMenuItem101_Click( object sender, System.EventArgs e ) {
			if( mdichild.check_mdi() != 0 ) mdichild.lastActive.redo_image();
		}

		// 編集->クリップボードにコピー
		private void toolStripMenuItem102_Click( object sender, System.EventArgs e ) {
			if( mdichild.check_mdi() != 0 ) {
				image_info image = mdichild.lastActive.image;

				// CLIPBOARD with a null path makes save_to_file put the image on the clipboard.
				if( image != null ) image.save_to_file( IMGFMT.CLIPBOARD, null );
			}
		}

		// 表示->グリッド表示
		private void toolStripMenuItem200_Click( object sender, System.EventArgs e ) {
			// Toggles the global grid setting: 1 becomes 0 and any other value becomes 1, so a
			// stored 2 becomes 1.
			if( clgbase.CLG.grid_mode == 1 ) clgbase.CLG.grid_mode = 0;
			else clgbase.CLG.grid_mode = 1;

			// With no image window the AVI window is redrawn instead; otherwise only the active
			// image takes the new grid value, and other open images keep theirs.
			if( mdichild.check_mdi() == 0 ) {
				// ＤＬＬウィンドウ
				faviwindow.imageRePaint();
			}
			else {
				// 通常
				mdichild active = mdichild.lastActive;
				if( active != null ) {
					image_info im = active.image;
					if( im != null ) {
						im.grid_mode = clgbase.CLG.grid_mode;
						active.imageRePaint();  //値のみの変更でリペイント
					}
				}
			}

		}
		// 表示->拡大 縮小
		private void toolStripMenuItem201_Click( object sender, System.EventArgs e ) {
			// sender -> ToolStripMenuItem ダイアログの方ですが
			if( sender == toolStripMenuItem201 ) clgbase.CLG.zoom_proc( 0 );
			else clgbase.CLG.zoom_proc( 1 );
			
			// Both the enlarge and shrink items are wired to this handler; the sender picks
			// zoom_proc(0) or zoom_proc(1), the palette refreshes its info, and the new global
			// zoom level is then copied into the active image only.
			fpalette.info_update();

			if( mdichild.check_mdi() == 0 ) {
				// ＤＬＬウィンドウ
				faviwindow.imageRePaint();
			}
			else {
				// 通常
				mdichild active = mdichild.lastActive;
				if( active != null ) {
					image_info im = active.image;
					if( im != null ) {
						im.zoom_scale_level = clgbase.CLG.zoom_level;
						active.mdichild_zoom_change();  //値のみの変更でリペイント
					}
				}
			}
		}

		// 表示->パレットウィンドウ
		private void toolStripMenuItem203_Click( object sender, System.EventArgs e ) {
			bool flgOn = true;
			// Checked mirrors the palette's visibility as set when the View menu opened, so the
			// click flips the actual state; the item does not toggle its own check mark.
			if( toolStripMenuItem203.Checked == flgOn ) {
				fpalette.Visible = false;
			}
			else {
				fpalette.Visible = true;
			}
		}

		// 表示->リストビュー
		private void toolStripMenuItem205_Click( object sender, System.EventArgs e ) {
			bool flgOn = true;
			// Same toggle for the comparison list window; this menu item is hidden.
			if( toolStripMenuItem205.Checked == flgOn ) {
				fdiffdlg.Visible = false;
			}
			else {
				fdiffdlg.Visible = true;
			}
		}

		// 表示->AVIウィンドウ
		private void toolStripMenuItem206_Click( object sender, System.EventArgs e ) {
			bool flgOn = true;
			if( toolStripMenuItem206.Checked == flgOn ) {
				faviwindow.Visible = false;
			}
			else {
				faviwindow.Visible = true;
			}
		}

		// 変換->減色
		private void toolStripMenuItem390_Click( object sender, System.EventArgs e ) {
			if( mdichild.check_mdi() == 0 ) {
				System.Windows.Forms.MessageBox.Show(
					"減色する画像を選んでください", "エラー", System.Windows.Forms.MessageBoxButtons.OK );
				return;
			}
			mdichild active = mdichild.lastActive;
			image_info im = active.image;

			// A zero flag on the image refuses conversion before the options dialog is shown.
			if( im.flag == 0 ) {
				System.Windows.Forms.MessageBox.Show(
					"開いたファイルに問題があり変換できません", "エラー", System.Windows.Forms.MessageBoxButtons.OK );
				return;
			}
			// 減色オプションダイアログ
			if( fgensyokuopt.OpenGenshokuDialog() == DialogResult.OK ) {
				clgbase cbase = clgbase.CLG;
				// The difference of the two timeGetTime readings times 0.001 is shown in the
				// status bar, so a difference of 1500 displays as 1.5. Unsigned subtraction gives
				// the right difference even if the counter wraps between the readings.
				uint tm1 = Module1.timeGetTime();
				// target_color comes from the shared settings, which the dialog has just had the
				// chance to edit.
				im.image_to_index( cbase.target_color );
				double tm2 = (Module1.timeGetTime() - tm1)*0.001;

				toolStripStatusLabel1.Text = tm2.ToString();

				// The undo step and redraw follow the conversion, before the completion sound.
				active.undo_add();
				active.mdichild_zoom_change();
				SystemSounds.Exclamation.Play();    // 音を鳴らす
			}
		}

		// 変換->減色オプション設定
		private void toolStripMenuItem391_Click( object sender, System.EventArgs e ) {
			// Opens the same options dialog without converting; its result is ignored here.
			fgensyokuopt.OpenGenshokuDialog();
		}

		// 変換->反転
		private void toolStripMenuItem301_Click( object sender, System.EventArgs e ) {
			// Shared by the four rotate/flip items and the eight colour items; each sender test is
			// separate and only the clicked item matches. Codes 0–3 select the rotation or flip
			// and 0–7 the colour operation, in menu order. Whatever the sender, undo_add and the
			// zoom redraw run afterwards.
			if( mdichild.check_mdi() == 0 ) {
				System.Windows.Forms.MessageBox.Show(
					"変換する画像を選んでください", "変換", System.Windows.Forms.MessageBoxButtons.OK );
				return;
			}
			mdichild active = mdichild.lastActive;

			if( sender == toolStripMenuItem301 ) active.image.flip_and_rotate( 0 ); // 右に回転 
			if( sender == toolStripMenuItem302 ) active.image.flip_and_rotate( 1 ); // 左に回転
			if( sender == toolStripMenuItem303 ) active.image.flip_and_rotate( 2 ); // 上下反転
			if( sender == toolStripMenuItem304 ) active.image.flip_and_rotate( 3 ); // 左右反転

			if( sender == toolStripMenuItem310 ) active.image.color_one_calc( 0 );
			if( sender == toolStripMenuItem311 ) active.image.color_one_calc( 1 );
			if( sender == toolStripMenuItem312 ) active.image.color_one_calc( 2 );
			if( sender == toolStripMenuItem313 ) active.image.color_one_calc( 3 );
			if( sender == toolStripMenuItem314 ) active.image.color_one_calc( 4 );
			if( sender == toolStripMenuItem315 ) active.image.color_one_calc( 5 );
			if( sender == toolStripMenuItem316 ) active.image.color_one_calc( 6 );
			if( sender == toolStripMenuItem317 ) active.image.color_one_calc( 7 );


			active.undo_add();
			active.mdichild_zoom_change();
		}

		// 変換->ARGBフォーマットに変換
		private void toolStripMenuItem305_Click( object sender, System.EventArgs e ) {
			// No message is shown when there is no image window; the Convert menu disables this
			// item when it opens without one.
			if( mdichild.check_mdi() != 0 ) {
				mdichild active = mdichild.lastActive;

				active.image.image_to_argb();
				active.undo_add();
				active.mdichild_zoom_change();
			}
		}

		// 変換->サイズ変更
		private void toolStripMenuItem306_Click( object sender, System.EventArgs e ) {
			if( mdichild.check_mdi() == 0 ) {
				System.Windows.Forms.MessageBox.Show(
					"サイズ変更する画像を選んでください", "トリミング", System.Windows.Forms.MessageBoxButtons.OK );
				return;
			}

			// トリミングオプションダイアログ
			if( fconvtrim.OpenTrimOptionDialog( 0 ) == DialogResult.OK ) {
				clgbase cbase = clgbase.CLG;
				mdichild active = mdichild.lastActive;

				active.image.trim_calc();

				if( clgbase.CLG.trim_or_scaling == 0 ) { // 0:trim 1:scaling
					active.image.image_triming( cbase.trim_left, cbase.trim_top, cbase.trim_width, cbase.trim_height );
				}
				else {
					active.image.image_scaling( cbase.trim_width, cbase.trim_height );
				}
				// Either path ends with an undo step and a redraw.
				active.undo_add();
				active.mdichild_zoom_change();
			}
		}

		// 変換->拡大、縮小
		private void toolStripMenuItem307_Click( object sender, System.EventArgs e ) {
			if( mdichild.check_mdi() == 0 ) {
				System.Windows.Forms.MessageBox.Show(
					"拡大、縮小する画像を選んでください", "トリミング", System.Windows.Forms.MessageBoxButtons.OK );
				return;
			}

			// トリミングオプションダイアログ
			if( fconvtrim.OpenTrimOptionDialog( 1 ) == DialogResult.OK ) {
				clgbase cbase = clgbase.CLG;
				mdichild active = mdichild.lastActive;

				active.image.trim_calc();

				if( clgbase.CLG.trim_or_scaling == 0 ) { // 0:trim 1:scaling
					active.image.image_triming( cbase.trim_left, cbase.trim_top, cbase.trim_width, cbase.trim_height );
				}
				else {
					active.image.image_scaling( cbase.trim_width, cbase.trim_height );
				}
				active.undo_add();
				active.mdichild_zoom_change();
			}
		}

		private void toolStripMenuItem1000_Click( object sender, System.EventArgs e ) {
			this.fabout.ShowDialog();
		}

		// ファイルメニューがクリックされて開いたときの更新メソッド
		private void toolStripMenuItem_00_DropDownOpened( object sender, EventArgs e ) {
			clgbase cbase;
			int iCnt;
			ToolStripMenuItem item;

			bool flgOn = true;
			// Menu state is recomputed each time the File menu opens: the clipboard item follows
			// Clipboard.ContainsImage, and reload, close, save and save-as follow check_mdi.
			// Close-all is never disabled.
			if( Clipboard.ContainsImage() == flgOn ) {
				toolStripMenuItem010.Enabled = true;
			}
			else {
				toolStripMenuItem010.Enabled = false;
			}

			if( mdichild.check_mdi() != 0 ) {
				toolStripMenuItem001.Enabled = true;
				toolStripMenuItem002.Enabled = true;
				toolStripMenuItem003.Enabled = true;
				toolStripMenuItem004.Enabled = true;
			}
			else {
				toolStripMenuItem001.Enabled = false;
				toolStripMenuItem002.Enabled = false;
				toolStripMenuItem003.Enabled = false;
				toolStripMenuItem004.Enabled = false;
			}

			// The recent-files submenu is cleared and rebuilt on each opening so items do not pile
			// up; it walks the ring from image_last_open_pos, oldest slot first, skipping empty
			// strings. With pos 4 the slots are listed 4 to 9 and then 0 to 3.
			toolStripMenuItem012.DropDownItems.Clear();
			cbase = clgbase.CLG;
			iCnt = 0;
			do {
				int pos = (cbase.image_last_open_pos + iCnt) % 10;
				if( String.Compare( cbase.image_last_open_log10[pos], "" ) != 0 ) {
					item = new ToolStripMenuItem();
					item.Tag = null;
					item.Name = "image_last_open_log" + iCnt;
					item.Size = new System.Drawing.Size( 189, 22 );
					item.Text = cbase.image_last_open_log10[pos];
					item.Click += new System.EventHandler( this.toolStripMenuItemSaikin_Click );

					toolStripMenuItem012.DropDownItems.Add( item );
				}

				iCnt = iCnt + 1;
			}while( iCnt < 10 );

		}
		// ファイルメニュー（開いた履歴）
		private void toolStripMenuItemSaikin_Click( object sender, EventArgs e ) {
			bool flgOn = true;

			ToolStripMenuItem item = (ToolStripMenuItem)sender;

			// A history entry is opened without calling set_image_last_open, so the ring and
			// last-opened path stay unchanged; a file that no longer exists only gives a message
			// and stays in the list.
			if( System.IO.File.Exists( item.Text ) == flgOn ) {
				file_open_new_window( item.Text );
			}
			else {
				System.Windows.Forms.MessageBox.Show( "ファイルが見つかりませんでした\n" + item.Text,
					"最近開いたファイル", System.Windows.Forms.MessageBoxButtons.OK );
			}

		}

		// 表示メニューが開いたとき
		private void toolStripMenuItem_02_DropDownOpening(object sender, EventArgs e)
		{
			bool flgOn = true;
			ToolStripMenuItem item;
			int iCnt;
			clgbase cbase = clgbase.CLG;

			// The global grid setting is first taken from the active image, so the check mark and
			// the next grid toggle start from that image's value.
			if( mdichild.check_mdi() != 0 ) {
				mdichild active = mdichild.lastActive;
				cbase.grid_mode = active.image.grid_mode;
			}

			if( cbase.grid_mode == 0 ) {
				toolStripMenuItem200.Checked = false;
			}
			else {
				toolStripMenuItem200.Checked = true;
			}

			if( fpalette.Visible == flgOn ) toolStripMenuItem203.Checked = true;
			else toolStripMenuItem203.Checked = false;

			if( faviwindow.Visible == flgOn ) toolStripMenuItem206.Checked = true;
			else toolStripMenuItem206.Checked = false;

			// 開いているウィンドウ
			toolStripMenuItem204.DropDownItems.Clear();

			// The window list is rebuilt on each opening; each item keeps its Form in Tag for the
			// click handler, and the palette gets a fixed label instead of its window title.
			iCnt = 0;
			if( iCnt < MdiChildren.Length ) do {
				item = new ToolStripMenuItem();
				item.Tag = MdiChildren[iCnt];
				item.Name = MdiChildren[iCnt].Text;
				item.Size = new System.Drawing.Size( 189, 22 );
				if( MdiChildren[iCnt] == fpalette ) item.Text = "パレットウィンドウ";
				else item.Text = MdiChildren[iCnt].Text;
				item.Click += new System.EventHandler( this.toolStripMenuItemWindow_Click );

				toolStripMenuItem204.DropDownItems.Add( item );

				iCnt = iCnt + 1;
			}while( iCnt < MdiChildren.Length );

			if( fdiffdlg.Visible == flgOn ) toolStripMenuItem205.Checked = true;
			else toolStripMenuItem205.Checked = false;
		}

		// 表示->開いているウィンドウ
		private void toolStripMenuItemWindow_Click( object sender, EventArgs e ) {
			// Tag holds the Form stored when the View menu built the list.
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			// Mono では BringToFront でアクティブにならない
			((Form)item.Tag).Activate();
			((Form)item.Tag).BringToFront();
		}

		// 変換メニューがクリックされて開いたとき
		private void toolStripMenuItem_03_DropDownOpened( object sender, EventArgs e ) {

			// 画像ウィンドウが開いてるかチェック
			if( mdichild.check_mdi() != 0 ) {
				// Only reduce-colours and convert-to-ARGB are enabled or disabled; the other
				// Convert items stay enabled and check for an image window themselves.
				toolStripMenuItem390.Enabled = true;
				toolStripMenuItem305.Enabled = true;
			}
			else {
				toolStripMenuItem390.Enabled = false;
				toolStripMenuItem305.Enabled = false;
			}
		}

		private void toolStripMenuItem011_Click( object sender, EventArgs e ) {
			if( mdichild.check_mdi() != 0 ) {
				// Each print builds a new PrintDocument whose page handler reads the active image
				// when the page is drawn, not when the menu was clicked.
				PrintDocument pr = new PrintDocument();
				pr.PrintPage += new PrintPageEventHandler( DrawPrintDocuments );
				pageSetupDialog1.Document = pr;
				// Printing starts only after OK in page setup, using the settings chosen there.
				if( pageSetupDialog1.ShowDialog() == DialogResult.OK ) {
					pr.Print();
				}
			}
		}

		private void toolStripMenuItem013_Click( object sender, EventArgs e ) {
			if( mdichild.check_mdi() != 0 ) {
				// The preview goes through the same page handler as printing.
				PrintDocument pr = new PrintDocument();
				pr.PrintPage += new PrintPageEventHandler( DrawPrintDocuments );
				printPreviewDialog1.Document = pr;
				printPreviewDialog1.ShowDialog();
			}

		}

		private void DrawPrintDocuments( Object sender, PrintPageEventArgs e ) {

			// If no image window is left when the page is drawn, nothing is drawn.
			if( mdichild.check_mdi() != 0 ) {
				unsafe {
					// A separate image_info is built from the active image and converted to ARGB
					// if needed, then disposed at the end of the page.
					image_info im = new image_info( mdichild.lastActive.image );
					if( im.image_type != IMGTYP.ARGB ) im.image_to_argb();

					Bitmap img = new Bitmap( im.width, im.height );
					Rectangle rt = new Rectangle( 0, 0, im.width, im.height );
					// The bitmap is locked as 32-bit ARGB so each pixel is one uint and the source
					// values can be copied without conversion.
					BitmapData data_img = img.LockBits( rt, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
					uint* buf = (uint*)(data_img.Scan0.ToPointer());
					int i, j;
					uint* temp;
					// Stride is in bytes, so Stride * j / 4 is the row start in uints: with Stride
					// 400 and j 2 the row begins 200 uints in. Source pixels are read row by row
					// at width * j + i.
					for( j = 0; j < im.height ; j++ ) {
						for( i = 0 ; i < im.width ; i++ ) {
							temp = (uint*)(im.argb_buff + (im.width * j + i));
							*(buf + data_img.Stride * j / 4 + i ) = *temp;
						}
					}
					img.UnlockBits( data_img );
					// DrawImage stretches the bitmap to fill the page margins, so the aspect ratio
					// follows the margin rectangle rather than the image; HasMorePages false makes
					// this a single page.
					e.Graphics.DrawImage( img, e.MarginBounds );
					img.Dispose();
					e.HasMorePages = false;

					if( im != null ) im.Dispose();
				}
			}
		}
	}
}
