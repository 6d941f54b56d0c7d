/*
 * Shows tire-sensor readings that a USB HID tool sends, and exports them. The constructor
 * registers for device-change notices and passes the handler a made-up arrival. Each arrival or
 * removal rescans SetupDi for the tool's hardware ID and, when the tool is found, opens a read
 * handle and a write handle kept in Module1. While the tool is connected, timer1 polls it with one
 * report per tick, splits the answer into comma-separated fields, fills the wheel and vehicle
 * grids, and sets one bit per part in data_ready_flags. Once all seven bits are set in datalog
 * mode, Datalog.Push snapshots the grids into a record listed in a drop-down, and that record can
 * be loaded back. Text, image, print and BIFF2 Excel exports read the grids or the records, and a
 * resource pack supplies English, German or Italian strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace TpmsIDToPC
{
	public partial class Form1 : Form
	{
		private StatusStrip statusStrip1;
		private ToolStripStatusLabel toolStripStatusLabel_usbOn;
		private ToolStripStatusLabel toolStripStatusLabel_usbOff;
		/// <summary>
		/// Date, make, model and year from the latest $DATE and $CAR sentences; the vehicle grid
		/// shows the same values.
		/// </summary>
		private string SDate;
		private string SMake;
		private string SModel;
		private string SYear;
		/// <summary>
		/// Latest form capture. getBitmap disposes and replaces it, and Dispose releases the last
		/// one.
		/// </summary>
		private Bitmap bitmap;
		/// <summary>
		/// Base name, without extension, that the next save dialog offers; getFilename falls back
		/// to IDtoPC when it is empty.
		/// </summary>
		private string filename;
		/// <summary>
		/// Bit n-1 for wheel n (1 to 5), 32 for $CAR and 64 for $DATE. 0x7F means a full set, which
		/// timer1_Tick pushes to the datalog and then clears.
		/// </summary>
		private uint data_ready_flags;
		/// <summary>
		/// Set by a $LOG sentence. Non-empty means datalog mode, which enables pushes and the
		/// multi-record Excel export. DeviceAttached resets it to empty.
		/// </summary>
		private string datalog_filename;
		/// <summary>
		/// Created on first use by getLanguageResourceManager.
		/// </summary>
		private ResourceManager languageResourceManager;
		/// <summary>
		/// Runs only while the tool is connected: DeviceAttached starts it and DeviceRemoved stops
		/// it.
		/// </summary>
		private System.Windows.Forms.Timer timer1;
		/// <summary>
		/// Wheel grid: five fixed rows of eight read-only columns, filled from $TIRE sentences.
		/// </summary>
		private DataGridView dataGridView1;
		/// <summary>
		/// Vehicle grid: one row, with the date in cell 0, then make, model, year and a fifth $CAR
		/// field.
		/// </summary>
		private DataGridView dataGridView2;
		private ToolStrip toolStrip1;
		private Label label1;
		private Label label2;
		private Label label3;
		private ToolStripButton Image_Button;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton Excel_Button;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripButton Printer_Button;
		private PrintDialog printDialog1;
		private PrintDocument printDocument1;
		/// <summary>
		/// Customer grid: one row of six columns, the only grid whose columns are not read-only.
		/// Exports and pushes therefore commit its pending edit first.
		/// </summary>
		private DataGridView dataGridView3;
		private DataGridViewTextBoxColumn Column14;
		private DataGridViewTextBoxColumn Column10;
		private DataGridViewTextBoxColumn Column11;
		private DataGridViewTextBoxColumn Column12;
		private DataGridViewTextBoxColumn Column13;
		private ToolStripDropDownButton toolStripDropDownButton_Datalog;
		private IContainer components;
		private ToolStripStatusLabel toolStripStatusLabel1;
		private ToolStripDropDownButton toolStripDropDownButton_Language;
		private ToolStripMenuItem englishToolStripMenuItem;
		private ToolStripMenuItem deutschToolStripMenuItem;
		private ToolStripMenuItem italianToolStripMenuItem;
		private ToolStripStatusLabel toolStripStatusLabel_Datalog;
		private DataGridViewTextBoxColumn Column1;
		private DataGridViewTextBoxColumn Column2;
		private DataGridViewTextBoxColumn Column4;
		private DataGridViewTextBoxColumn Column5;
		private DataGridViewTextBoxColumn Column6;
		private DataGridViewTextBoxColumn Column7;
		private DataGridViewTextBoxColumn Column8;
		private DataGridViewTextBoxColumn Column9;
		private DataGridViewTextBoxColumn Column15;
		private DataGridViewTextBoxColumn Column16;
		private DataGridViewTextBoxColumn Column17;
		private DataGridViewTextBoxColumn Column18;
		private DataGridViewTextBoxColumn Column19;
		private DataGridViewTextBoxColumn Column20;
		private ToolStripButton Text_Button;
		private ToolStripSeparator toolStripSeparator4;
		/// <summary>
		/// Up to 40 snapshots; DeviceAttached replaces it with a new empty log.
		/// </summary>
		private Datalog datalog;
		// The hardware ID that SetupDi reports for the tool, up to its PID.
		private const string toolHardwareId = "HID\\VID_04D8&PID_003F";

		public unsafe Form1()
		{
			InitializeComponent();
			// Five wheels, one vehicle and one customer row, the shapes of a datalog record.
			dataGridView1.AllowUserToAddRows = false;
			// Turning off the new-row placeholder keeps Rows.Count equal to the record shapes,
			// which every copy loop and export relies on.
			dataGridView2.AllowUserToAddRows = false;
			dataGridView1.Rows.Add(5);
			dataGridView2.Rows.Add();
			dataGridView3.Rows.Add();
			// The rows must exist first, because clearAutoFillTables only writes existing cells.
			// It leaves row 0 of the wheel grid holding "" rather than null, so setUiLanguage
			// below writes the wheel labels at once.
			clearAutoFillTables();
			data_ready_flags = 0u;
			datalog_filename = "";
			toolStripStatusLabel_Datalog.Visible = false;
			toolStripDropDownButton_Datalog.Visible = false;
			// Forty records at most; Push ignores full sets beyond that.
			datalog = new Datalog(40);
			// Starts in the disconnected state: usbOff shown, timer stopped, language menu
			// enabled.
			DeviceRemoved();
			string lan = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
			// Only German and Italian have their own choice, and any other system UI language
			// falls back to English. This runs before the device scan, which disables the language
			// menu if the tool is already present.
			setUiLanguage((lan == "de" || lan == "it") ? lan : "en");
			// The HID device interface class, used both for the notification filter and for the
			// SetupDi scan.
			Guid hidClass = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");
			// Copies the 16 bytes of the managed Guid into the native _GUID.
			Module1.DeviceClassGuid = *(_GUID*)&hidClass;
			// DEV_BROADCAST_DEVICEINTERFACE: its size, type 5 (device interface), a reserved word and
			// the class GUID.
			int* filter = stackalloc int[8];
			// 32 is the byte length of the eight ints: three header words, the GUID at int index 3
			// (bytes 12 to 27) and one trailing word.
			filter[0] = 32;
			filter[1] = 5;
			*(_GUID*)(filter + 3) = Module1.DeviceClassGuid;
			// Flag 0 says the first argument is a window handle, so the notices arrive as
			// WM_DEVICECHANGE in WndProc. Reading Handle here also creates the window if needed.
			Module1.RegisterDeviceNotification(Handle.ToPointer(), filter, 0u);
			// A tool plugged in before the start is found as on an arrival.
			Message arrival = Message.Create(Handle, 0x0219, (IntPtr)0x8000, IntPtr.Zero);
			// The handler ignores the message contents and simply rescans, so this code only has
			// to reach it.
			MyCallBackOnWM_DEVICECHANGE(ref arrival);
		}

		/// <summary>
		/// Designer layout: builds the controls, applies the localized form resources and wires the
		/// click, tick, print-page and activation handlers. The grid rows are added by the
		/// constructor, not here.
		/// </summary>
		protected void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
			DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle7 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle8 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle9 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle10 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle11 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle12 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle13 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle14 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle15 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle16 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle17 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle18 = new DataGridViewCellStyle();
			this.statusStrip1 = new StatusStrip();
			this.toolStripStatusLabel_usbOff = new ToolStripStatusLabel();
			this.toolStripStatusLabel_usbOn = new ToolStripStatusLabel();
			this.toolStripStatusLabel_Datalog = new ToolStripStatusLabel();
			this.toolStripDropDownButton_Datalog = new ToolStripDropDownButton();
			this.toolStripStatusLabel1 = new ToolStripStatusLabel();
			this.toolStripDropDownButton_Language = new ToolStripDropDownButton();
			this.deutschToolStripMenuItem = new ToolStripMenuItem();
			this.englishToolStripMenuItem = new ToolStripMenuItem();
			this.italianToolStripMenuItem = new ToolStripMenuItem();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.dataGridView1 = new DataGridView();
			this.Column1 = new DataGridViewTextBoxColumn();
			this.Column2 = new DataGridViewTextBoxColumn();
			this.Column4 = new DataGridViewTextBoxColumn();
			this.Column5 = new DataGridViewTextBoxColumn();
			this.Column6 = new DataGridViewTextBoxColumn();
			this.Column7 = new DataGridViewTextBoxColumn();
			this.Column8 = new DataGridViewTextBoxColumn();
			this.Column9 = new DataGridViewTextBoxColumn();
			this.dataGridView2 = new DataGridView();
			this.Column14 = new DataGridViewTextBoxColumn();
			this.Column10 = new DataGridViewTextBoxColumn();
			this.Column11 = new DataGridViewTextBoxColumn();
			this.Column12 = new DataGridViewTextBoxColumn();
			this.Column13 = new DataGridViewTextBoxColumn();
			this.toolStrip1 = new ToolStrip();
			this.Text_Button = new ToolStripButton();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.Image_Button = new ToolStripButton();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.Excel_Button = new ToolStripButton();
			this.toolStripSeparator3 = new ToolStripSeparator();
			this.Printer_Button = new ToolStripButton();
			this.toolStripSeparator4 = new ToolStripSeparator();
			this.label1 = new Label();
			this.label2 = new Label();
			this.label3 = new Label();
			this.printDialog1 = new PrintDialog();
			this.printDocument1 = new PrintDocument();
			this.dataGridView3 = new DataGridView();
			this.Column15 = new DataGridViewTextBoxColumn();
			this.Column16 = new DataGridViewTextBoxColumn();
			this.Column17 = new DataGridViewTextBoxColumn();
			this.Column18 = new DataGridViewTextBoxColumn();
			this.Column19 = new DataGridViewTextBoxColumn();
			this.Column20 = new DataGridViewTextBoxColumn();
			this.statusStrip1.SuspendLayout();
			((ISupportInitialize)this.dataGridView1).BeginInit();
			((ISupportInitialize)this.dataGridView2).BeginInit();
			this.toolStrip1.SuspendLayout();
			((ISupportInitialize)this.dataGridView3).BeginInit();
			this.SuspendLayout();
			// statusStrip1
			resources.ApplyResources(this.statusStrip1, "statusStrip1");
			this.statusStrip1.ImageScalingSize = new Size(32, 32);
			this.statusStrip1.Items.AddRange(new ToolStripItem[] {
				this.toolStripStatusLabel_usbOff,
				this.toolStripStatusLabel_usbOn,
				this.toolStripStatusLabel_Datalog,
				this.toolStripDropDownButton_Datalog,
				this.toolStripStatusLabel1,
				this.toolStripDropDownButton_Language});
			this.statusStrip1.Name = "statusStrip1";
			// toolStripStatusLabel_usbOff
			resources.ApplyResources(this.toolStripStatusLabel_usbOff, "toolStripStatusLabel_usbOff");
			this.toolStripStatusLabel_usbOff.Name = "toolStripStatusLabel_usbOff";
			this.toolStripStatusLabel_usbOff.Spring = true;
			// toolStripStatusLabel_usbOn
			resources.ApplyResources(this.toolStripStatusLabel_usbOn, "toolStripStatusLabel_usbOn");
			this.toolStripStatusLabel_usbOn.Name = "toolStripStatusLabel_usbOn";
			this.toolStripStatusLabel_usbOn.Spring = true;
			// toolStripStatusLabel_Datalog
			this.toolStripStatusLabel_Datalog.ForeColor = SystemColors.InactiveCaptionText;
			this.toolStripStatusLabel_Datalog.Name = "toolStripStatusLabel_Datalog";
			resources.ApplyResources(this.toolStripStatusLabel_Datalog, "toolStripStatusLabel_Datalog");
			// toolStripDropDownButton_Datalog
			this.toolStripDropDownButton_Datalog.Alignment = ToolStripItemAlignment.Right;
			this.toolStripDropDownButton_Datalog.DisplayStyle = ToolStripItemDisplayStyle.Text;
			resources.ApplyResources(this.toolStripDropDownButton_Datalog, "toolStripDropDownButton_Datalog");
			this.toolStripDropDownButton_Datalog.Name = "toolStripDropDownButton_Datalog";
			this.toolStripDropDownButton_Datalog.Tag = "";
			// toolStripStatusLabel1
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
			this.toolStripStatusLabel1.Spring = true;
			// toolStripDropDownButton_Language
			this.toolStripDropDownButton_Language.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripDropDownButton_Language.DropDownItems.AddRange(new ToolStripItem[] {
				this.deutschToolStripMenuItem,
				this.englishToolStripMenuItem,
				this.italianToolStripMenuItem});
			resources.ApplyResources(this.toolStripDropDownButton_Language, "toolStripDropDownButton_Language");
			this.toolStripDropDownButton_Language.Name = "toolStripDropDownButton_Language";
			// deutschToolStripMenuItem
			resources.ApplyResources(this.deutschToolStripMenuItem, "deutschToolStripMenuItem");
			this.deutschToolStripMenuItem.Name = "deutschToolStripMenuItem";
			this.deutschToolStripMenuItem.Click += new EventHandler(this.deutschToolStripMenuItem_Click);
			// englishToolStripMenuItem
			resources.ApplyResources(this.englishToolStripMenuItem, "englishToolStripMenuItem");
			this.englishToolStripMenuItem.Name = "englishToolStripMenuItem";
			this.englishToolStripMenuItem.Click += new EventHandler(this.englishToolStripMenuItem_Click);
			// italianToolStripMenuItem
			resources.ApplyResources(this.italianToolStripMenuItem, "italianToolStripMenuItem");
			this.italianToolStripMenuItem.Name = "italianToolStripMenuItem";
			this.italianToolStripMenuItem.Click += new EventHandler(this.italianToolStripMenuItem_Click);
			// timer1
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			// dataGridView1
			this.dataGridView1.AllowUserToResizeColumns = false;
			this.dataGridView1.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.dataGridView1.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle2.BackColor = SystemColors.Control;
			dataGridViewCellStyle2.Font = new Font("Arial", 9F, FontStyle.Bold);
			dataGridViewCellStyle2.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
			this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
			resources.ApplyResources(this.dataGridView1, "dataGridView1");
			this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
				this.Column1,
				this.Column2,
				this.Column4,
				this.Column5,
				this.Column6,
				this.Column7,
				this.Column8,
				this.Column9});
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.ReadOnly = true;
			this.dataGridView1.RowHeadersVisible = false;
			dataGridViewCellStyle3.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.dataGridView1.RowsDefaultCellStyle = dataGridViewCellStyle3;
			this.dataGridView1.RowTemplate.Height = 24;
			// Column1
			dataGridViewCellStyle4.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column1.DefaultCellStyle = dataGridViewCellStyle4;
			resources.ApplyResources(this.Column1, "Column1");
			this.Column1.Name = "Column1";
			this.Column1.ReadOnly = true;
			// Column2
			dataGridViewCellStyle5.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column2.DefaultCellStyle = dataGridViewCellStyle5;
			resources.ApplyResources(this.Column2, "Column2");
			this.Column2.Name = "Column2";
			this.Column2.ReadOnly = true;
			// Column4
			dataGridViewCellStyle6.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column4.DefaultCellStyle = dataGridViewCellStyle6;
			resources.ApplyResources(this.Column4, "Column4");
			this.Column4.Name = "Column4";
			this.Column4.ReadOnly = true;
			// Column5
			dataGridViewCellStyle7.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column5.DefaultCellStyle = dataGridViewCellStyle7;
			resources.ApplyResources(this.Column5, "Column5");
			this.Column5.Name = "Column5";
			this.Column5.ReadOnly = true;
			// Column6
			dataGridViewCellStyle8.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column6.DefaultCellStyle = dataGridViewCellStyle8;
			resources.ApplyResources(this.Column6, "Column6");
			this.Column6.Name = "Column6";
			this.Column6.ReadOnly = true;
			// Column7
			dataGridViewCellStyle9.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column7.DefaultCellStyle = dataGridViewCellStyle9;
			resources.ApplyResources(this.Column7, "Column7");
			this.Column7.Name = "Column7";
			this.Column7.ReadOnly = true;
			// Column8
			dataGridViewCellStyle10.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column8.DefaultCellStyle = dataGridViewCellStyle10;
			resources.ApplyResources(this.Column8, "Column8");
			this.Column8.Name = "Column8";
			this.Column8.ReadOnly = true;
			// Column9
			dataGridViewCellStyle11.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column9.DefaultCellStyle = dataGridViewCellStyle11;
			resources.ApplyResources(this.Column9, "Column9");
			this.Column9.Name = "Column9";
			this.Column9.ReadOnly = true;
			// dataGridView2
			this.dataGridView2.AllowUserToResizeColumns = false;
			this.dataGridView2.AllowUserToResizeRows = false;
			dataGridViewCellStyle12.Alignment = DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle12.BackColor = SystemColors.Control;
			dataGridViewCellStyle12.Font = new Font("Arial", 9F, FontStyle.Bold);
			dataGridViewCellStyle12.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle12.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle12.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle12.WrapMode = DataGridViewTriState.True;
			this.dataGridView2.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle12;
			resources.ApplyResources(this.dataGridView2, "dataGridView2");
			this.dataGridView2.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dataGridView2.Columns.AddRange(new DataGridViewColumn[] {
				this.Column14,
				this.Column10,
				this.Column11,
				this.Column12,
				this.Column13});
			this.dataGridView2.Cursor = Cursors.Default;
			this.dataGridView2.Name = "dataGridView2";
			this.dataGridView2.RowHeadersVisible = false;
			this.dataGridView2.RowTemplate.Height = 24;
			// Column14
			dataGridViewCellStyle13.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column14.DefaultCellStyle = dataGridViewCellStyle13;
			resources.ApplyResources(this.Column14, "Column14");
			this.Column14.Name = "Column14";
			this.Column14.ReadOnly = true;
			// Column10
			dataGridViewCellStyle14.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column10.DefaultCellStyle = dataGridViewCellStyle14;
			resources.ApplyResources(this.Column10, "Column10");
			this.Column10.Name = "Column10";
			this.Column10.ReadOnly = true;
			// Column11
			dataGridViewCellStyle15.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column11.DefaultCellStyle = dataGridViewCellStyle15;
			resources.ApplyResources(this.Column11, "Column11");
			this.Column11.Name = "Column11";
			this.Column11.ReadOnly = true;
			// Column12
			dataGridViewCellStyle16.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column12.DefaultCellStyle = dataGridViewCellStyle16;
			resources.ApplyResources(this.Column12, "Column12");
			this.Column12.Name = "Column12";
			this.Column12.ReadOnly = true;
			// Column13
			dataGridViewCellStyle17.Font = new Font("Arial", 9F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.Column13.DefaultCellStyle = dataGridViewCellStyle17;
			resources.ApplyResources(this.Column13, "Column13");
			this.Column13.Name = "Column13";
			this.Column13.ReadOnly = true;
			// toolStrip1
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.ImageScalingSize = new Size(20, 20);
			this.toolStrip1.Items.AddRange(new ToolStripItem[] {
				this.Text_Button,
				this.toolStripSeparator1,
				this.Image_Button,
				this.toolStripSeparator2,
				this.Excel_Button,
				this.toolStripSeparator3,
				this.Printer_Button,
				this.toolStripSeparator4});
			this.toolStrip1.Name = "toolStrip1";
			// Text_Button
			this.Text_Button.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.Text_Button, "Text_Button");
			this.Text_Button.Name = "Text_Button";
			this.Text_Button.Click += new EventHandler(this.Text_Button_Click);
			// toolStripSeparator1
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// Image_Button
			this.Image_Button.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.Image_Button, "Image_Button");
			this.Image_Button.Name = "Image_Button";
			this.Image_Button.Click += new EventHandler(this.Image_Button_Click);
			// toolStripSeparator2
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// Excel_Button
			this.Excel_Button.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.Excel_Button, "Excel_Button");
			this.Excel_Button.Name = "Excel_Button";
			this.Excel_Button.Click += new EventHandler(this.Excel_Button_Click);
			// toolStripSeparator3
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
			// Printer_Button
			this.Printer_Button.DisplayStyle = ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.Printer_Button, "Printer_Button");
			this.Printer_Button.Name = "Printer_Button";
			this.Printer_Button.Click += new EventHandler(this.Printer_Button_Click);
			// toolStripSeparator4
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
			// label1
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// label2
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// label3
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// printDialog1
			this.printDialog1.AllowSomePages = true;
			this.printDialog1.ShowHelp = true;
			this.printDialog1.UseEXDialog = true;
			// printDocument1
			this.printDocument1.PrintPage += new PrintPageEventHandler(this.printDocument1_PrintPage);
			// dataGridView3
			this.dataGridView3.AllowUserToAddRows = false;
			this.dataGridView3.AllowUserToResizeColumns = false;
			this.dataGridView3.AllowUserToResizeRows = false;
			this.dataGridView3.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			dataGridViewCellStyle18.Alignment = DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle18.BackColor = SystemColors.Control;
			dataGridViewCellStyle18.Font = new Font("Arial", 9F, FontStyle.Bold);
			dataGridViewCellStyle18.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle18.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle18.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle18.WrapMode = DataGridViewTriState.True;
			this.dataGridView3.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle18;
			resources.ApplyResources(this.dataGridView3, "dataGridView3");
			this.dataGridView3.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dataGridView3.Columns.AddRange(new DataGridViewColumn[] {
				this.Column15,
				this.Column16,
				this.Column17,
				this.Column18,
				this.Column19,
				this.Column20});
			this.dataGridView3.Name = "dataGridView3";
			this.dataGridView3.RowHeadersVisible = false;
			this.dataGridView3.RowTemplate.Height = 24;
			// Column15
			this.Column15.FillWeight = 150F;
			resources.ApplyResources(this.Column15, "Column15");
			this.Column15.Name = "Column15";
			// Column16
			this.Column16.FillWeight = 115F;
			resources.ApplyResources(this.Column16, "Column16");
			this.Column16.Name = "Column16";
			// Column17
			this.Column17.FillWeight = 120F;
			resources.ApplyResources(this.Column17, "Column17");
			this.Column17.Name = "Column17";
			// Column18
			this.Column18.FillWeight = 120F;
			resources.ApplyResources(this.Column18, "Column18");
			this.Column18.Name = "Column18";
			// Column19
			this.Column19.FillWeight = 120F;
			resources.ApplyResources(this.Column19, "Column19");
			this.Column19.Name = "Column19";
			// Column20
			this.Column20.FillWeight = 140F;
			resources.ApplyResources(this.Column20, "Column20");
			this.Column20.Name = "Column20";
			// Form1
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.statusStrip1);
			this.Controls.Add(this.dataGridView3);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.toolStrip1);
			this.Controls.Add(this.dataGridView2);
			this.Controls.Add(this.dataGridView1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Activated += new EventHandler(this.Form1_Activated);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			((ISupportInitialize)this.dataGridView1).EndInit();
			((ISupportInitialize)this.dataGridView2).EndInit();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((ISupportInitialize)this.dataGridView3).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 0x0219)
			{
				int wParam = (int)m.WParam;
				// 0x8000 (arrival), 0x8003 (remove pending), 0x8004 (remove complete) and 0x0018
				// (configuration changed) trigger a rescan; other device-change codes are left to
				// the base.
				if (wParam == 0x8000 || wParam == 0x8003 || wParam == 0x8004 || wParam == 0x0018)
				{
					MyCallBackOnWM_DEVICECHANGE(ref m);
				}
			}
			// Runs for every message, handled here or not, so default processing always follows.
			base.WndProc(ref m);
		}

		/// <summary>
		/// Rescans on every call instead of reading the message, then reconciles Module1's state.
		/// Found and not yet connected opens both handles; found and already connected does
		/// nothing, so an unrelated HID change leaves the session alone. Not found closes the
		/// handles and shows the disconnected state.
		/// </summary>
		private unsafe void MyCallBackOnWM_DEVICECHANGE(ref Message m)
		{
			Module1.DeviceFound = TryToFindHIDDeviceFromVIDPID() ? 1 : 0;
			if (Module1.DeviceFound == 1)
			{
				// Handles already open are kept, so the data and the datalog survive rescans while
				// the tool stays plugged in.
				if (Module1.DeviceConnected == 0)
				{
					// The wide-character device path follows the size field of the interface
					// detail data. 0x40000000 asks for write access, share mode 3 allows shared
					// read and write, and creation mode 3 opens an existing device.
					Module1.WriteHandle = Module1.CreateFileW(&Module1.DeviceDetailBuffer->DevicePath, 0x40000000u, 3u, null, 3u, 0u, null);
					Module1.WriteHandleError = (uint)Marshal.GetLastWin32Error();
					// 0x80000000 asks for read access, with the same sharing and open-existing
					// modes as the write handle.
					Module1.ReadHandle = Module1.CreateFileW(&Module1.DeviceDetailBuffer->DevicePath, 0x80000000u, 3u, null, 3u, 0u, null);
					Module1.ReadHandleError = (uint)Marshal.GetLastWin32Error();
					// Both errors must be 0. A failed open leaves DeviceConnected at 0, so the
					// next device-change notice tries again.
					if (Module1.ReadHandleError == 0u && Module1.WriteHandleError == 0u)
					{
						// DeviceAttached clears the grids and the datalog and starts polling.
						DeviceAttached();
						Module1.DeviceConnected = 1;
					}
					else
					{
						Module1.DeviceConnected = 0;
						DeviceRemoved();
					}
				}
			}
			else
			{
				Module1.DeviceConnected = 0;
				DeviceRemoved();
				// Runs on every notice while the tool is absent, not only on its removal.
				Module1.CloseHandle(Module1.WriteHandle);
				Module1.CloseHandle(Module1.ReadHandle);
				// Cleared so that a later removal event closes nothing twice.
				Module1.WriteHandle = Module1.ReadHandle = (void*)(-1);
			}
		}

		/// <summary>
		/// Walks the present HID devices for the tool's hardware ID and leaves its device path in
		/// DeviceDetailBuffer, grown to the size that SetupDi asks for.
		/// </summary>
		private unsafe bool TryToFindHIDDeviceFromVIDPID()
		{
			bool found = false;
			_GUID classGuid = Module1.DeviceClassGuid;
			// 0x12 is DIGCF_PRESENT | DIGCF_DEVICEINTERFACE.
			void* deviceInfoSet = Module1.SetupDiGetClassDevs(&classGuid, null, null, 0x12u);
			// -1 is INVALID_HANDLE_VALUE, which is returned when the class list cannot be built.
			if (deviceInfoSet == (void*)(-1))
			{
				return false;
			}
			_SP_DEVINFO_DATA deviceInfo = new _SP_DEVINFO_DATA();
			// SetupDi checks these cbSize fields against the structure sizes before filling the
			// structures.
			deviceInfo.cbSize = (uint)sizeof(_SP_DEVINFO_DATA);
			_SP_DEVICE_INTERFACE_DATA interfaceData = new _SP_DEVICE_INTERFACE_DATA();
			interfaceData.cbSize = (uint)sizeof(_SP_DEVICE_INTERFACE_DATA);
			// Room for 256 UTF-16 units of the hardware-ID list. A longer list makes the property
			// call fail, and that device is skipped.
			byte* hardwareId = stackalloc byte[512];
			uint size = 0u;
			// Pinned so its characters can be compared in place with wcsncmp.
			fixed (char* toolId = toolHardwareId)
			{
				// Stops at the first device that passes every test, or when the enumeration runs
				// out of indices. Only toolHardwareId.Length characters are compared, so a longer
				// first ID that starts with the tool's VID and PID still matches.
				for (uint index = 0u; !found && Module1.SetupDiEnumDeviceInfo(deviceInfoSet, index, &deviceInfo) != 0; index++)
				{
					// SPDRP_HARDWAREID (1) is a UTF-16 multi-string, the most specific ID first.
					if (Module1.SetupDiGetDeviceRegistryProperty(deviceInfoSet, &deviceInfo, 1u, null, hardwareId, 512u, &size) == 0
						|| Module1.wcsncmp((char*)hardwareId, toolId, (uint)toolHardwareId.Length) != 0
						|| Module1.SetupDiEnumDeviceInterfaces(deviceInfoSet, &deviceInfo, &classGuid, 0u, &interfaceData) == 0)
					{
						// A device without the property, without the matching prefix or without an
						// HID interface is skipped.
						continue;
					}
					// The first call only asks for the size of the detail data.
					Module1.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, &interfaceData, null, 0u, &size, null);
					// The previous device path is released before the buffer is reallocated to the
					// size just reported.
					Module1.ReleaseMemory(Module1.DeviceDetailBuffer);
					Module1.DeviceDetailBuffer = (_SP_DEVICE_INTERFACE_DETAIL_DATA_W*)Module1.@new(size);
					// cbSize must be the fixed structure size, not the allocated size; the path
					// fills the rest of the buffer.
					Module1.DeviceDetailBuffer->cbSize = (uint)sizeof(_SP_DEVICE_INTERFACE_DETAIL_DATA_W);
					// True only when the path was written, and that ends the loop.
					found = Module1.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, &interfaceData, Module1.DeviceDetailBuffer, size, null, null) != 0;
				}
			}
			// The list is destroyed once the class list was obtained, found or not. The path lives
			// on in DeviceDetailBuffer for CreateFileW.
			Module1.SetupDiDestroyDeviceInfoList(deviceInfoSet);
			return found;
		}

		/// <summary>
		/// Each new connection starts a fresh session: tables emptied, flags cleared, datalog mode
		/// off and its menu emptied, and a new 40-record log. The language menu stays disabled
		/// until removal.
		/// </summary>
		private void DeviceAttached()
		{
			toolStripStatusLabel_usbOn.Visible = true;
			toolStripStatusLabel_usbOff.Visible = false;
			timer1.Enabled = true;
			clearAutoFillTables();
			data_ready_flags = 0u;
			datalog_filename = "";
			toolStripStatusLabel_Datalog.Visible = false;
			toolStripDropDownButton_Datalog.Visible = false;
			toolStripDropDownButton_Datalog.DropDownItems.Clear();
			datalog = new Datalog(40);
			toolStripDropDownButton_Language.Enabled = false;
		}

		/// <summary>
		/// Only the indicator, polling and the language menu change. The values shown and the
		/// datalog stay available for export after unplugging.
		/// </summary>
		private void DeviceRemoved()
		{
			toolStripStatusLabel_usbOn.Visible = false;
			toolStripStatusLabel_usbOff.Visible = true;
			timer1.Enabled = false;
			toolStripDropDownButton_Language.Enabled = true;
		}

		/// <summary>
		/// Copies one field from lpsentence into lptoken, stopping at ',', '*' or NUL, and returns
		/// the position just after the stopping character, or null at the end. For
		/// "$CAR,Ford,,2010*" followed by NUL, successive calls yield "$CAR", "Ford", "", "2010",
		/// and then null.
		/// </summary>
		private unsafe sbyte* getgpsnexttoken(sbyte* lpsentence, sbyte* lptoken)
		{
			*lptoken = 0;
			if (lpsentence == null)
			{
				return null;
			}
			sbyte current = *lpsentence;
			// End of the sentence; the caller's loop stops on null, and the token was already
			// emptied above.
			if (current == 0)
			{
				return null;
			}
			// An empty field: the token stays empty and scanning resumes after the comma.
			if (current == ',')
			{
				return lpsentence + 1;
			}
			do
			{
				// '*' closes the last field as a comma would, and the returned pointer lies just
				// past it.
				if (current == 0 || current == '*')
				{
					break;
				}
				*lptoken = current;
				lptoken++;
				lpsentence++;
				current = *lpsentence;
			}
			while (current != ',');
			*lptoken = 0;
			return lpsentence + 1;
		}

		/// <summary>
		/// Asks the tool for its next sentence: one output report (id 0, then the request byte) and
		/// the input report that answers it, with a NUL-terminated "$KIND,field,...*" from byte 1 on,
		/// empty when the tool has nothing new.
		/// </summary>
		private unsafe void timer1_Tick(object sender, EventArgs e)
		{
			try
			{
				byte* report = stackalloc byte[66];
				// A token can be no longer than the 64 text bytes of the report, plus its NUL.
				sbyte* token = stackalloc sbyte[66];
				uint count = 0u;
				report[1] = 1;
				// Both calls are synchronous on the UI thread. A failed write or read drops this
				// tick, and the next tick asks again.
				if (Module1.WriteFile(Module1.WriteHandle, report, 65u, &count, null) == 0
					|| Module1.ReadFile(Module1.ReadHandle, report, 65u, &count, null) == 0)
				{
					return;
				}
				// An empty answer yields no fields; the padding below turns that into nine empty
				// strings, which match no case.
				List<string> fields = new List<string>();
				for (sbyte* sentence = getgpsnexttoken((sbyte*)report + 1, token); sentence != null; sentence = getgpsnexttoken(sentence, token))
				{
					fields.Add(new string(token));
				}
				// Fields that a sentence leaves out read as empty.
				while (fields.Count < 9)
				{
					fields.Add("");
				}
				// The first field names the sentence. Unknown kinds change nothing but still reach
				// the completeness check.
				switch (fields[0])
				{
					case "$LOG":
						// Entering datalog mode shows the record selector, and from now on every
						// complete set is pushed.
						datalog_filename = fields[1];
						toolStripStatusLabel_Datalog.Visible = true;
						toolStripDropDownButton_Datalog.Visible = true;
						break;
					case "$DATE":
						SDate = fields[1];
						dataGridView2.Rows[0].Cells[0].Value = SDate;
						data_ready_flags |= 64u;
						break;
					case "$CAR":
						SMake = fields[1];
						SModel = fields[2];
						SYear = fields[3];
						dataGridView2.Rows[0].Cells[1].Value = SMake;
						dataGridView2.Rows[0].Cells[2].Value = SModel;
						dataGridView2.Rows[0].Cells[3].Value = SYear;
						// The fifth $CAR field goes unchanged into the fifth vehicle column.
						dataGridView2.Rows[0].Cells[4].Value = fields[4];
						data_ready_flags |= 32u;
						break;
					case "$TIRE":
						// fields[1] is the wheel number, 1 to 5. A non-number or a value outside
						// that range throws, and the empty catch drops the rest of this sentence.
						int tire = int.Parse(fields[1]);
						string[] wheels = { "LF", "RF", "RR", "LR", "SP" };
						// The row label is the translated position plus its number; for example,
						// wheel 3 gives the RR string followed by "(3)".
						dataGridView1.Rows[tire - 1].Cells[0].Value = getLanguagePackString(wheels[tire - 1]) + "(" + tire + ")";
						// Columns 1 to 7 take fields 2 to 8, which the padding to nine guarantees.
						for (int column = 1; column < 8; column++)
						{
							dataGridView1.Rows[tire - 1].Cells[column].Value = fields[column + 1];
						}
						// An empty field 3, shown in column 2, hands the row to showPressureNone.
						if (fields[3] == "")
						{
							showPressureNone(tire - 1);
						}
						// Wheel n sets bit n-1; for example, wheel 5 sets 16.
						data_ready_flags |= 1u << (tire - 1);
						break;
				}
				// Needs all seven bits (0x7F). Outside datalog mode the bits stay set, so a later
				// $LOG sentence pushes in the same tick.
				if (IsAllDataReceived(data_ready_flags) && IsDatalogType())
				{
					datalog.Push(this);
					// Cleared so the next record waits for every part again.
					data_ready_flags = 0u;
				}
			}
			catch (Exception)
			{
			}
		}

		private void Text_Button_Click(object sender, EventArgs e)
		{
			// Commits a cell still being edited in the customer grid, so the export sees the typed
			// value.
			dataGridView3.CommitEdit(DataGridViewDataErrorContexts.Commit);
			saveToText();
		}

		private void Image_Button_Click(object sender, EventArgs e)
		{
			saveToImage();
		}

		private void Excel_Button_Click(object sender, EventArgs e)
		{
			dataGridView3.CommitEdit(DataGridViewDataErrorContexts.Commit);
			// In datalog mode every pushed record is written; otherwise only what the grids show.
			if (IsDatalogType())
			{
				saveDatalogToExcel();
			}
			else
			{
				saveCurrentPageToExcel();
			}
		}

		private void Printer_Button_Click(object sender, EventArgs e)
		{
			try
			{
				printDialog1.Document = printDocument1;
				// Set on the document before the dialog opens, so the dialog starts from
				// landscape.
				printDocument1.DefaultPageSettings.Landscape = true;
				if (printDialog1.ShowDialog() == DialogResult.OK)
				{
					printDocument1.Print();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
		{
			try
			{
				// One page per print, since HasMorePages stays false; a fresh capture is drawn at
				// the page's origin.
				e.Graphics.DrawImage(getBitmap(), 0, 0);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Captures the form at its current size, borders included. Each call releases the previous
		/// capture, which its caller has done with, and replaces the field that Dispose releases.
		/// Returns null if capture failed, after showing the error.
		/// </summary>
		public Bitmap getBitmap()
		{
			if (bitmap != null)
			{
				bitmap.Dispose();
			}
			bitmap = null;
			try
			{
				int width = this.Width;
				int height = this.Height;
				bitmap = new Bitmap(width, height);
				// The rectangle is the form's outer size, so borders and title bar are included.
				this.DrawToBitmap(bitmap, new Rectangle(0, 0, width, height));
				// Mono's DrawToBitmap paints the form alone, so each control is painted on top, at
				// its place in the window.
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					foreach (Control control in this.Controls)
					{
						// Each control is painted into a bitmap of its own size and then copied
						// over the form capture.
						using (Bitmap part = new Bitmap(control.Width, control.Height))
						using (Graphics partGraphics = Graphics.FromImage(part))
						{
							PaintEventArgs paint = new PaintEventArgs(partGraphics, new Rectangle(Point.Empty, control.Size));
							InvokePaintBackground(control, paint);
							InvokePaint(control, paint);
							// Location is in client coordinates. Converting it to screen
							// coordinates and subtracting the form's screen position adds the
							// border and title offsets, matching the outer-window capture.
							Point at = PointToScreen(control.Location);
							graphics.DrawImage(part, at.X - Left, at.Y - Top);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			// May be null after a failure; saveToImage checks for that.
			return bitmap;
		}

		/// <summary>
		/// Remembers the last chosen base name for the next save dialog.
		/// </summary>
		public void setFilename(string text)
		{
			try
			{
				filename = text;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public string getFilename()
		{
			try
			{
				// A null or empty name is replaced and kept, so later calls also return the
				// default.
				if (string.IsNullOrEmpty(filename))
				{
					filename = "IDtoPC";
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return filename;
		}

		/// <summary>
		/// Writes the customer, vehicle and wheel tables, in that order, as bordered text tables,
		/// replacing any existing file.
		/// </summary>
		public void saveToText()
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Text file|*.txt";
			dialog.Title = getLanguagePackString("Save As Text");
			dialog.RestoreDirectory = true;
			dialog.FileName = getFilename();
			try
			{
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					// The chosen name without its extension becomes the default for later saves.
					setFilename(Path.GetFileNameWithoutExtension(dialog.FileName));
					using (StreamWriter writer = new StreamWriter(new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write)))
					{
						string text = "";
						text += getCurrentPageTableString(dataGridView3);
						text += getCurrentPageTableString(dataGridView2);
						text += getCurrentPageTableString(dataGridView1);
						writer.Write(text);
						writer.Flush();
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public void saveToImage()
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Jpeg Image|*.jpg|Bitmap Image|*.bmp|Gif Image|*.gif";
			dialog.Title = getLanguagePackString("Save As Image");
			dialog.FilterIndex = 1;
			dialog.RestoreDirectory = true;
			dialog.FileName = getFilename();
			// Captured before the dialog opens, so the dialog itself is not in the picture.
			Bitmap image = getBitmap();
			try
			{
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					setFilename(Path.GetFileNameWithoutExtension(dialog.FileName));
					if (image != null)
					{
						// FilterIndex is 1-based: 2 is BMP, 3 is GIF, and 1 or any other value is
						// JPEG.
						switch (dialog.FilterIndex)
						{
							case 2:
								image.Save(dialog.FileName, ImageFormat.Bmp);
								break;
							case 3:
								image.Save(dialog.FileName, ImageFormat.Gif);
								break;
							default:
								image.Save(dialog.FileName, ImageFormat.Jpeg);
								break;
						}
					}
					else
					{
						MessageBox.Show("No Operation Performed");
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Asks where to save the .xls. FilterIndex 1, or any unexpected value, is the landscape
		/// layout and 2 the portrait one. Null when the user cancels.
		/// </summary>
		private SaveFileDialog showExcelSaveDialog()
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = "Excel Landscape|*.xls|Excel Portrait|*.xls";
			dialog.Title = getLanguagePackString("Save As Excel");
			dialog.FilterIndex = 1;
			dialog.RestoreDirectory = true;
			dialog.FileName = getFilename();
			if (dialog.ShowDialog() != DialogResult.OK)
			{
				return null;
			}
			setFilename(Path.GetFileNameWithoutExtension(dialog.FileName));
			return dialog;
		}

		/// <summary>
		/// Writes the filled workbook to fileName as a BIFF2 file, then releases it.
		/// </summary>
		private unsafe void writeExcelFile(string fileName, global::miniexcel.CMiniExcel* miniexcel)
		{
			// fopen takes narrow strings, so path and mode are copied to unmanaged ANSI memory,
			// which is freed once the call returns.
			IntPtr path = Marshal.StringToHGlobalAnsi(fileName);
			IntPtr mode = Marshal.StringToHGlobalAnsi("wb");
			_iobuf* file = Module1.fopen((sbyte*)path.ToPointer(), (sbyte*)mode.ToPointer());
			Marshal.FreeHGlobal(path);
			Marshal.FreeHGlobal(mode);
			if (file != null)
			{
				global::miniexcel.LittleEndianWriter writer;
				Module1.InitializeWriter(&writer, file);
				Module1.WriteWorkbook(miniexcel, &writer);
				Module1.CloseWriter(&writer);
			}
			// The workbook is released whether or not the file opened, and only then does a failed
			// open throw. Callers show the message, which is the file name.
			Module1.ReleaseWorkbook(miniexcel);
			if (file == null)
			{
				throw new IOException(fileName);
			}
		}

		/// <summary>
		/// Customer, vehicle and wheel table of the shown page, in the text export's order.
		/// </summary>
		private unsafe void saveCurrentPageToExcel()
		{
			try
			{
				SaveFileDialog dialog = showExcelSaveDialog();
				if (dialog != null)
				{
					global::miniexcel.CMiniExcel workbook;
					Module1.InitializeWorkbook(&workbook);
					// Cursor shared by the three table writers; each writer leaves it below the
					// table it wrote.
					int xls_row = 0;
					int xls_col = 0;
					// Landscape example: customer headers at row 0, values at row 1, then a blank
					// row; vehicle at rows 3 and 4; wheels with headers at row 6 and data at rows
					// 7 to 11.
					foreach (DataGridView dataGridView in new DataGridView[] { dataGridView3, dataGridView2, dataGridView1 })
					{
						// Portrait example: customer fields down rows 0 to 5, vehicle rows 7 to
						// 11, wheel rows 13 to 20, with one wheel per column from column B.
						if (dialog.FilterIndex == 2)
						{
							saveCurrentPageToExcel_Portrait(dataGridView, &workbook, &xls_row, &xls_col);
						}
						else
						{
							saveCurrentPageToExcel_Landscape(dataGridView, &workbook, &xls_row, &xls_col);
						}
					}
					writeExcelFile(dialog.FileName, &workbook);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Every logged record, each below the one before, with the customer-table edits of the shown
		/// record kept first.
		/// </summary>
		private unsafe void saveDatalogToExcel()
		{
			try
			{
				SaveFileDialog dialog = showExcelSaveDialog();
				if (dialog != null)
				{
					// Stores the customer edits of the record on display before the records are
					// read.
					syncUserKeyInTable();
					global::miniexcel.CMiniExcel workbook;
					Module1.InitializeWorkbook(&workbook);
					int xls_row = 0;
					int xls_col = 0;
					// Landscape puts a record's three tables side by side and starts the next
					// record seven rows lower. Portrait stacks them, and each record takes 23
					// rows.
					for (int index = 0; index < datalog.getCurrentNumberOfRecords(); index++)
					{
						Record record = datalog.records[index];
						if (dialog.FilterIndex == 2)
						{
							saveDatalogToExcel_Portrait(record.table3, dataGridView3, &workbook, &xls_row, &xls_col);
							saveDatalogToExcel_Portrait(record.table2, dataGridView2, &workbook, &xls_row, &xls_col);
							saveDatalogToExcel_Portrait(record.table1, dataGridView1, &workbook, &xls_row, &xls_col);
							// Adds one blank row after the record, which the three calls have
							// already moved past.
							setNextDatalogExcelPosition_Portrait(record.table1, &xls_row, &xls_col);
						}
						else
						{
							saveDatalogToExcel_Landscape(record.table3, dataGridView3, &workbook, &xls_row, &xls_col);
							saveDatalogToExcel_Landscape(record.table2, dataGridView2, &workbook, &xls_row, &xls_col);
							saveDatalogToExcel_Landscape(record.table1, dataGridView1, &workbook, &xls_row, &xls_col);
							// Uses the wheel table's five rows, the tallest of the three, to move
							// below the whole record.
							setNextDatalogExcelPosition_Landscape(record.table1, &xls_row, &xls_col);
						}
					}
					writeExcelFile(dialog.FileName, &workbook);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Writes one record table transposed: headers down column xls_col from xls_row, and each
		/// table row in the next column. Afterwards the cursor is one blank row below the last
		/// header, back at its starting column; for example, a five-field table starting at row 7
		/// leaves row 13.
		/// </summary>
		private unsafe void saveDatalogToExcel_Portrait(string[,] table, DataGridView dataGridView, global::miniexcel.CMiniExcel* miniexcel, int* xls_row, int* xls_col)
		{
			try
			{
				int lastColumn = dataGridView.Columns.Count - 1;
				for (int column = 0; column < dataGridView.Columns.Count; column++)
				{
					sbyte* header = (sbyte*)Marshal.StringToHGlobalAnsi(dataGridView.Columns[column].HeaderText).ToPointer();
					// Headers come from the live grid, so they follow the current language even
					// for records logged earlier.
					Module1.SetCellText(Module1.GetExcelCell(miniexcel, (uint)(*xls_row + column), (uint)*xls_col), header);
					Marshal.FreeHGlobal((IntPtr)header);
					Module1.SetAlignment((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)(*xls_row + column), (uint)*xls_col), 2);
					// The first, last and middle header cells each get their own border code.
					if (column == 0)
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)*xls_col), 56);
					}
					else if (column == lastColumn)
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)(*xls_row + column), (uint)*xls_col), 88);
					}
					else
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)(*xls_row + column), (uint)*xls_col), 24);
					}
				}
				*xls_col += 1;
				for (int row = 0; row < table.GetLength(0); row++)
				{
					for (int column = 0; column < table.GetLength(1); column++)
					{
						// Table row n goes to column xls_col + n, already moved one past the
						// headers.
						sbyte* value = (sbyte*)Marshal.StringToHGlobalAnsi(table[row, column]).ToPointer();
						Module1.SetCellText(Module1.GetExcelCell(miniexcel, (uint)(*xls_row + column), (uint)(*xls_col + row)), value);
						Marshal.FreeHGlobal((IntPtr)value);
					}
				}
				*xls_row += table.GetLength(1) + 1;
				*xls_col -= 1;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Writes one record table with headers across xls_row and the rows below. The cursor then
		/// returns to the header row and moves right past the table and one blank column; for
		/// example, a six-column table at column 0 leaves column 7.
		/// </summary>
		private unsafe void saveDatalogToExcel_Landscape(string[,] table, DataGridView dataGridView, global::miniexcel.CMiniExcel* miniexcel, int* xls_row, int* xls_col)
		{
			try
			{
				int lastColumn = dataGridView.Columns.Count - 1;
				for (int column = 0; column < dataGridView.Columns.Count; column++)
				{
					sbyte* header = (sbyte*)Marshal.StringToHGlobalAnsi(dataGridView.Columns[column].HeaderText).ToPointer();
					Module1.SetCellText(Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)(*xls_col + column)), header);
					Marshal.FreeHGlobal((IntPtr)header);
					Module1.SetAlignment((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)(*xls_col + column)), 2);
					if (column == 0)
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)*xls_col), 104);
					}
					else if (column == lastColumn)
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)(*xls_col + column)), 112);
					}
					else
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)(*xls_col + column)), 96);
					}
				}
				*xls_row += 1;
				for (int row = 0; row < table.GetLength(0); row++)
				{
					for (int column = 0; column < table.GetLength(1); column++)
					{
						sbyte* value = (sbyte*)Marshal.StringToHGlobalAnsi(table[row, column]).ToPointer();
						Module1.SetCellText(Module1.GetExcelCell(miniexcel, (uint)(*xls_row + row), (uint)(*xls_col + column)), value);
						Marshal.FreeHGlobal((IntPtr)value);
					}
				}
				*xls_row -= 1;
				*xls_col += table.GetLength(1) + 1;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Moves below a record's tallest table: header, table rows and one blank row, e.g. 1 + 5 +
		/// 1 = 7 rows for the wheel table. The column returns to 0.
		/// </summary>
		private unsafe void setNextDatalogExcelPosition_Landscape(string[,] table, int* xls_row, int* xls_col)
		{
			try
			{
				*xls_row += table.GetLength(0) + 2;
				*xls_col = 0;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Portrait tables are already stacked, so only one blank row is added and the column
		/// reset.
		/// </summary>
		private unsafe void setNextDatalogExcelPosition_Portrait(string[,] table, int* xls_row, int* xls_col)
		{
			try
			{
				*xls_row += 1;
				*xls_col = 0;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Same transposed layout as the datalog portrait writer, but reads formatted values
		/// straight from the grid, one grid row per column.
		/// </summary>
		private unsafe void saveCurrentPageToExcel_Portrait(DataGridView dataGridView, global::miniexcel.CMiniExcel* miniexcel, int* xls_row, int* xls_col)
		{
			try
			{
				int lastColumn = dataGridView.Columns.Count - 1;
				for (int column = 0; column < dataGridView.Columns.Count; column++)
				{
					sbyte* header = (sbyte*)Marshal.StringToHGlobalAnsi(dataGridView.Columns[column].HeaderText).ToPointer();
					Module1.SetCellText(Module1.GetExcelCell(miniexcel, (uint)(*xls_row + column), (uint)*xls_col), header);
					Marshal.FreeHGlobal((IntPtr)header);
					Module1.SetAlignment((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)(*xls_row + column), (uint)*xls_col), 2);
					if (column == 0)
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)*xls_col), 56);
					}
					else if (column == lastColumn)
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)(*xls_row + column), (uint)*xls_col), 88);
					}
					else
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)(*xls_row + column), (uint)*xls_col), 24);
					}
				}
				*xls_col += 1;
				for (int row = 0; row < dataGridView.Rows.Count; row++)
				{
					for (int column = 0; column < dataGridView.Columns.Count; column++)
					{
						sbyte* value = (sbyte*)Marshal.StringToHGlobalAnsi(dataGridView.Rows[row].Cells[column].FormattedValue.ToString()).ToPointer();
						Module1.SetCellText(Module1.GetExcelCell(miniexcel, (uint)(*xls_row + column), (uint)(*xls_col + row)), value);
						Marshal.FreeHGlobal((IntPtr)value);
					}
				}
				*xls_row += dataGridView.Columns.Count + 1;
				*xls_col -= 1;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Header row, then the grid rows below. The cursor moves past them and one blank row, and
		/// the column is left as is.
		/// </summary>
		private unsafe void saveCurrentPageToExcel_Landscape(DataGridView dataGridView, global::miniexcel.CMiniExcel* miniexcel, int* xls_row, int* xls_col)
		{
			try
			{
				int lastColumn = dataGridView.Columns.Count - 1;
				for (int column = 0; column < dataGridView.Columns.Count; column++)
				{
					sbyte* header = (sbyte*)Marshal.StringToHGlobalAnsi(dataGridView.Columns[column].HeaderText).ToPointer();
					Module1.SetCellText(Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)(*xls_col + column)), header);
					Marshal.FreeHGlobal((IntPtr)header);
					Module1.SetAlignment((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)(*xls_col + column)), 2);
					if (column == 0)
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)*xls_col), 104);
					}
					else if (column == lastColumn)
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)(*xls_col + column)), 112);
					}
					else
					{
						Module1.SetBorder((global::miniexcel.excelValueAttributes*)Module1.GetExcelCell(miniexcel, (uint)*xls_row, (uint)(*xls_col + column)), 96);
					}
				}
				*xls_row += 1;
				for (int row = 0; row < dataGridView.Rows.Count; row++)
				{
					for (int column = 0; column < dataGridView.Columns.Count; column++)
					{
						sbyte* value = (sbyte*)Marshal.StringToHGlobalAnsi(dataGridView.Rows[row].Cells[column].FormattedValue.ToString()).ToPointer();
						Module1.SetCellText(Module1.GetExcelCell(miniexcel, (uint)(*xls_row + row), (uint)(*xls_col + column)), value);
						Marshal.FreeHGlobal((IntPtr)value);
					}
				}
				*xls_row += dataGridView.Rows.Count + 1;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Renders one grid as a text table sized to its widest cells: '=' rules around the header
		/// row, a '-' rule after each data row, and a blank line at the end. Cells are centred with
		/// the odd space on the right; a width of 7 and the text "LF" give 2 spaces before and 3
		/// after.
		/// </summary>
		private string getCurrentPageTableString(DataGridView dataGridView)
		{
			string text = "";
			try
			{
				int[] maxColumnLengths = new int[dataGridView.Columns.Count];
				setMaxColumnLengths(maxColumnLengths, dataGridView);
				// Total width is the sum of the widths plus 3 per column plus 1. That is the
				// length of one row: "| " and " |" at the ends and " | " between cells.
				int tableLength = getTextTableLength(maxColumnLengths);
				int lastColumn = dataGridView.Columns.Count - 1;
				text += getSymbolString("=", tableLength);
				text += Environment.NewLine;
				for (int column = 0; column < dataGridView.Columns.Count; column++)
				{
					if (column == 0)
					{
						text += "| ";
					}
					string header = dataGridView.Columns[column].HeaderText;
					int padding = getDifferenceOfColumnLengths(maxColumnLengths[column], header.Length);
					text += getSymbolString(" ", padding / 2);
					text += header;
					// (int)(padding * 0.5 + 0.5) rounds up, so the left and right spaces always
					// add up to padding.
					text += getSymbolString(" ", (int)(padding * 0.5 + 0.5));
					text += (column != lastColumn) ? " | " : " |";
				}
				text += Environment.NewLine;
				text += getSymbolString("=", tableLength);
				text += Environment.NewLine;
				for (int row = 0; row < dataGridView.Rows.Count; row++)
				{
					for (int column = 0; column < dataGridView.Columns.Count; column++)
					{
						if (column == 0)
						{
							text += "| ";
						}
						string value = dataGridView.Rows[row].Cells[column].FormattedValue.ToString();
						int padding = getDifferenceOfColumnLengths(maxColumnLengths[column], value.Length);
						text += getSymbolString(" ", padding / 2);
						text += value;
						text += getSymbolString(" ", (int)(padding * 0.5 + 0.5));
						text += (column != lastColumn) ? " | " : " |";
					}
					text += Environment.NewLine;
					text += getSymbolString("-", tableLength);
					text += Environment.NewLine;
				}
				text += Environment.NewLine;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return text;
		}

		/// <summary>
		/// Widest text in a column, counting its header; 0 if the grid cannot be read.
		/// </summary>
		private int getMaxColumnLength(int column, DataGridView dataGridView)
		{
			int maxLength = 0;
			try
			{
				maxLength = dataGridView.Columns[column].HeaderText.Length;
				for (int row = 0; row < dataGridView.Rows.Count; row++)
				{
					int length = dataGridView.Rows[row].Cells[column].FormattedValue.ToString().Length;
					if (length > maxLength)
					{
						maxLength = length;
					}
				}
			}
			catch (Exception)
			{
			}
			return maxLength;
		}

		/// <summary>
		/// Absolute difference. Callers pass the column width first, so the result is the padding
		/// needed.
		/// </summary>
		private int getDifferenceOfColumnLengths(int length1, int length2)
		{
			int difference = 0;
			try
			{
				difference = (length1 > length2) ? length1 - length2 : length2 - length1;
			}
			catch (Exception)
			{
			}
			return difference;
		}

		private void setMaxColumnLengths(int[] max_column_lengths, DataGridView dataGridView)
		{
			try
			{
				for (int column = 0; column < dataGridView.Columns.Count; column++)
				{
					max_column_lengths[column] = getMaxColumnLength(column, dataGridView);
				}
			}
			catch (Exception)
			{
			}
		}

		private int getTextTableLength(int[] max_column_lengths)
		{
			int length = 0;
			try
			{
				for (int column = 0; column < max_column_lengths.Length; column++)
				{
					length += max_column_lengths[column];
				}
				length = max_column_lengths.Length * 3 + length + 1;
			}
			catch (Exception)
			{
			}
			return length;
		}

		/// <summary>
		/// Repeats symbol length times; a zero or negative length gives an empty string.
		/// </summary>
		private string getSymbolString(string symbol, int length)
		{
			string text = "";
			try
			{
				for (int i = 0; i < length; i++)
				{
					text += symbol;
				}
			}
			catch (Exception)
			{
			}
			return text;
		}

		/// <summary>
		/// Sets cells to "" rather than null, which syncTireLanguage's null check relies on. The
		/// customer grid is not cleared here.
		/// </summary>
		private void clearAutoFillTables()
		{
			for (int row = 0; row < dataGridView1.Rows.Count; row++)
			{
				for (int column = 0; column < dataGridView1.Columns.Count; column++)
				{
					dataGridView1.Rows[row].Cells[column].Value = "";
				}
			}
			for (int row = 0; row < dataGridView2.Rows.Count; row++)
			{
				for (int column = 0; column < dataGridView2.Columns.Count; column++)
				{
					dataGridView2.Rows[row].Cells[column].Value = "";
				}
			}
		}

		/// <summary>
		/// Each time the window is activated, the wheel grid loses its selection and the keyboard
		/// focus moves to the customer grid.
		/// </summary>
		private void Form1_Activated(object sender, EventArgs e)
		{
			dataGridView1.ClearSelection();
			dataGridView3.Focus();
		}

		/// <summary>
		/// All wheel rows get the same 25-pixel height after each language switch.
		/// </summary>
		private void setCommonLayoutForLanguages()
		{
			try
			{
				for (int row = 0; row < dataGridView1.Rows.Count; row++)
				{
					dataGridView1.Rows[row].Height = 25;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// True only when bits 0 to 6 are all set, i.e. (flags &amp; 0x7F) == 0x7F; higher bits are
		/// ignored.
		/// </summary>
		private bool IsAllDataReceived(uint flags)
		{
			return (flags & 1u) != 0u
				&& (flags & 2u) != 0u
				&& (flags & 4u) != 0u
				&& (flags & 8u) != 0u
				&& (flags & 16u) != 0u
				&& (flags & 32u) != 0u
				&& (flags & 64u) != 0u;
		}

		private bool IsDatalogType()
		{
			return datalog_filename != "";
		}

		/// <summary>
		/// Writes the customer grid's current values into the record whose menu text matches the
		/// drop-down's text, so switching records or exporting keeps what was typed there. With no
		/// matching record, nothing is stored.
		/// </summary>
		private void syncUserKeyInTable()
		{
			try
			{
				string selectedText = toolStripDropDownButton_Datalog.Text;
				int recordCount = datalog.getCurrentNumberOfRecords();
				// Ends a pending edit so the typed text is in the cell before it is read.
				dataGridView3.EndEdit();
				for (int index = 0; index < recordCount; index++)
				{
					if (selectedText == datalog.records[index].toolStripMenuItem.Text)
					{
						for (int row = 0; row < dataGridView3.Rows.Count; row++)
						{
							for (int column = 0; column < dataGridView3.Columns.Count; column++)
							{
								datalog.records[index].table3[row, column] = dataGridView3.Rows[row].Cells[column].FormattedValue.ToString();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Shows a logged record. First it saves the customer edits into the record still named by
		/// the drop-down, then it loads the chosen record's three tables into the grids. The sync
		/// must run before the drop-down text changes, or the edits would be stored in the newly
		/// chosen record.
		/// </summary>
		private void datalogBtnToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				string itemText = ((ToolStripMenuItem)sender).Text;
				string itemName = ((ToolStripMenuItem)sender).Name;
				syncUserKeyInTable();
				toolStripDropDownButton_Datalog.Text = itemText;
				for (int index = 0; index < datalog.getCurrentNumberOfRecords(); index++)
				{
					Record record = datalog.records[index];
					string displayName = datalog.getToolDatalogDisplayName(record.serno, record.name);
					// Matches on Name, which Push set to the same "serno. name" text.
					if (itemName == displayName)
					{
						toolStripDropDownButton_Datalog.Text = datalog.records[index].toolStripMenuItem.Text;
						for (int row = 0; row < dataGridView1.Rows.Count; row++)
						{
							for (int column = 0; column < dataGridView1.Columns.Count; column++)
							{
								dataGridView1.Rows[row].Cells[column].Value = datalog.records[index].table1[row, column];
							}
						}
						for (int row = 0; row < dataGridView2.Rows.Count; row++)
						{
							for (int column = 0; column < dataGridView2.Columns.Count; column++)
							{
								dataGridView2.Rows[row].Cells[column].Value = datalog.records[index].table2[row, column];
							}
						}
						for (int row = 0; row < dataGridView3.Rows.Count; row++)
						{
							for (int column = 0; column < dataGridView3.Columns.Count; column++)
							{
								dataGridView3.Rows[row].Cells[column].Value = datalog.records[index].table3[row, column];
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Loads the TpmsIDToPC.LanguagePack resources of this assembly once; each lookup then uses
		/// the current UI culture.
		/// </summary>
		private ResourceManager getLanguageResourceManager()
		{
			try
			{
				if (languageResourceManager == null)
				{
					languageResourceManager = new ResourceManager("TpmsIDToPC.LanguagePack", Assembly.GetExecutingAssembly());
				}
			}
			catch (Exception)
			{
			}
			return languageResourceManager;
		}

		/// <summary>
		/// GetString returns null for a missing key; an exception here gives "".
		/// </summary>
		private string getLanguagePackString(string text)
		{
			string value = "";
			try
			{
				value = getLanguageResourceManager().GetString(text);
			}
			catch (Exception)
			{
			}
			return value;
		}

		private void deutschToolStripMenuItem_Click(object sender, EventArgs e)
		{
			setUiLanguage("de");
		}

		private void englishToolStripMenuItem_Click(object sender, EventArgs e)
		{
			setUiLanguage("en");
		}

		private void italianToolStripMenuItem_Click(object sender, EventArgs e)
		{
			setUiLanguage("it");
		}

		/// <summary>
		/// Switches the whole interface: flag image, UI culture, then every translated text. Any
		/// code other than de or it gets the English flag. The empty catch leaves the remaining
		/// texts unchanged if a step throws.
		/// </summary>
		private void setUiLanguage(string lan)
		{
			try
			{
				ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
				string imageName;
				if (lan.Equals("en"))
				{
					imageName = "englishToolStripMenuItem.Image";
				}
				else if (lan.Equals("de"))
				{
					imageName = "deutschToolStripMenuItem.Image";
				}
				else if (lan.Equals("it"))
				{
					imageName = "italianToolStripMenuItem.Image";
				}
				else
				{
					imageName = "englishToolStripMenuItem.Image";
				}
				toolStripDropDownButton_Language.Image = (Image)resources.GetObject(imageName);
				// Set before the lookups below, which read the current UI culture.
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(lan);
				this.Text = " " + getLanguagePackString("$this.Text") + "2.4.2";
				Text_Button.Text = getLanguagePackString("Export to text");
				Image_Button.Text = getLanguagePackString("Export to image");
				Excel_Button.Text = getLanguagePackString("Export to excel");
				Printer_Button.Text = getLanguagePackString("Export to printer");
				label1.Text = getLanguagePackString("label1.Text (CUB)");
				label2.Text = getLanguagePackString("label2.Text (CUB)");
				label3.Text = getLanguagePackString("label3.Text (CUB)");
				Column1.HeaderText = getLanguagePackString("Column1.HeaderText");
				Column2.HeaderText = getLanguagePackString("Column2.HeaderText");
				Column4.HeaderText = getLanguagePackString("Column4.HeaderText");
				Column5.HeaderText = getLanguagePackString("Column5.HeaderText");
				Column6.HeaderText = getLanguagePackString("Column6.HeaderText");
				Column7.HeaderText = getLanguagePackString("Column7.HeaderText");
				Column8.HeaderText = getLanguagePackString("Column8.HeaderText");
				Column9.HeaderText = getLanguagePackString("Column9.HeaderText");
				Column10.HeaderText = getLanguagePackString("Column10.HeaderText");
				Column11.HeaderText = getLanguagePackString("Column11.HeaderText");
				Column12.HeaderText = getLanguagePackString("Column12.HeaderText");
				Column13.HeaderText = getLanguagePackString("Column13.HeaderText");
				Column14.HeaderText = getLanguagePackString("Column14.HeaderText");
				Column15.HeaderText = getLanguagePackString("Column15.HeaderText");
				Column16.HeaderText = getLanguagePackString("Column16.HeaderText");
				Column17.HeaderText = getLanguagePackString("Column17.HeaderText");
				Column18.HeaderText = getLanguagePackString("Column18.HeaderText");
				Column19.HeaderText = getLanguagePackString("Column19.HeaderText");
				Column20.HeaderText = getLanguagePackString("Column20.HeaderText");
				// Mono's DataGridView does not repaint its headers when HeaderText changes.
				dataGridView1.Invalidate();
				dataGridView2.Invalidate();
				dataGridView3.Invalidate();
				toolStripStatusLabel_usbOn.Text = getLanguagePackString("Connect");
				toolStripStatusLabel_usbOff.Text = getLanguagePackString("Disconnect");
				toolStripStatusLabel_Datalog.Text = getLanguagePackString("Vehicle Selection:");
				setCommonLayoutForLanguages();
				// Also relabels the logged records, so later exports use the new language.
				syncTireLanguage();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Relabels the five wheel rows and the first column of every logged wheel table; skipped
		/// while row 0's label cell is null.
		/// </summary>
		private void syncTireLanguage()
		{
			try
			{
				if (dataGridView1.Rows[0].Cells[0].Value != null)
				{
					dataGridView1.Rows[0].Cells[0].Value = getLanguagePackString("LF") + "(1)";
					dataGridView1.Rows[1].Cells[0].Value = getLanguagePackString("RF") + "(2)";
					dataGridView1.Rows[2].Cells[0].Value = getLanguagePackString("RR") + "(3)";
					dataGridView1.Rows[3].Cells[0].Value = getLanguagePackString("LR") + "(4)";
					dataGridView1.Rows[4].Cells[0].Value = getLanguagePackString("SP") + "(5)";
					int recordCount = datalog.getCurrentNumberOfRecords();
					for (int index = 0; index < recordCount; index++)
					{
						datalog.records[index].table1[0, 0] = getLanguagePackString("LF") + "(1)";
						datalog.records[index].table1[1, 0] = getLanguagePackString("RF") + "(2)";
						datalog.records[index].table1[2, 0] = getLanguagePackString("RR") + "(3)";
						datalog.records[index].table1[3, 0] = getLanguagePackString("LR") + "(4)";
						datalog.records[index].table1[4, 0] = getLanguagePackString("SP") + "(5)";
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Takes a row index from 0 to 4. The cell value and none are compared as objects, that is,
		/// by reference. On a match, columns 2 to 4 are blanked; otherwise they show "---".
		/// </summary>
		private void showPressureNone(int tire_pos)
		{
			try
			{
				string none = "";
				if (dataGridView1.Rows[tire_pos].Cells[1].Value == (object)none)
				{
					dataGridView1.Rows[tire_pos].Cells[2].Value = none;
					dataGridView1.Rows[tire_pos].Cells[3].Value = "";
					dataGridView1.Rows[tire_pos].Cells[4].Value = "";
				}
				else
				{
					dataGridView1.Rows[tire_pos].Cells[2].Value = "---";
					dataGridView1.Rows[tire_pos].Cells[3].Value = "---";
					dataGridView1.Rows[tire_pos].Cells[4].Value = "---";
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Also releases the last capture made by getBitmap.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (this.components != null)
					{
						this.components.Dispose();
					}
					if (this.bitmap != null)
					{
						this.bitmap.Dispose();
					}
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		/// <summary>
		/// One logged snapshot. The table shapes 5x8, 1x5 and 1x6 match the wheel, vehicle and
		/// customer grids, so copies between a grid and a record stay in range.
		/// </summary>
		private class Record : IDisposable
		{
			/// <summary>
			/// 1-based position in the log, set by Push.
			/// </summary>
			public int serno;
			/// <summary>
			/// The datalog name from the $LOG sentence current at push time.
			/// </summary>
			public string name;
			public string[,] table1;
			public string[,] table2;
			public string[,] table3;
			/// <summary>
			/// The record's entry in the drop-down, created with the record and set up when Push
			/// fills the slot.
			/// </summary>
			public ToolStripMenuItem toolStripMenuItem;

			public Record()
			{
				serno = 0;
				name = "";
				table1 = new string[5, 8];
				table2 = new string[1, 5];
				table3 = new string[1, 6];
				toolStripMenuItem = new ToolStripMenuItem();
			}

			/// <summary>
			/// Clears the fields and disposes the menu entry.
			/// </summary>
			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					serno = 0;
					name = "";
					table1 = null;
					table2 = null;
					table3 = null;
					if (toolStripMenuItem != null)
					{
						toolStripMenuItem.Dispose();
					}
				}
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Fixed-capacity stack of records built in advance. top indexes the last filled record and
		/// is -1 when the log is empty; when full, further pushes are refused.
		/// </summary>
		private class Datalog : IDisposable
		{
			public int top;
			public Record[] records;

			public Datalog(int record_num)
			{
				Init(record_num);
			}

			public void Init(int record_num)
			{
				// All records are created up front, so Push only fills them.
				top = -1;
				records = new Record[record_num];
				for (int index = 0; index < record_num; index++)
				{
					records[index] = new Record();
				}
			}

			public bool IsEmpty()
			{
				return top == -1;
			}

			public bool IsFull()
			{
				return top == records.Length - 1;
			}

			/// <summary>
			/// Snapshots all three grids into the next record, and a full log takes no more. serno
			/// is 1-based (top + 1), so the first record is "1. name". The new menu entry becomes the
			/// drop-down's current text.
			/// </summary>
			public void Push(Form1 outer_form1)
			{
				try
				{
					if (IsFull())
					{
						return;
					}
					top = top + 1;
					records[top].serno = top + 1;
					records[top].name = outer_form1.datalog_filename;
					for (int row = 0; row < outer_form1.dataGridView1.Rows.Count; row++)
					{
						for (int column = 0; column < outer_form1.dataGridView1.Columns.Count; column++)
						{
							records[top].table1[row, column] = outer_form1.dataGridView1.Rows[row].Cells[column].FormattedValue.ToString();
						}
					}
					for (int row = 0; row < outer_form1.dataGridView2.Rows.Count; row++)
					{
						for (int column = 0; column < outer_form1.dataGridView2.Columns.Count; column++)
						{
							records[top].table2[row, column] = outer_form1.dataGridView2.Rows[row].Cells[column].FormattedValue.ToString();
						}
					}
					// Ends a pending customer edit so the snapshot includes it.
					outer_form1.dataGridView3.EndEdit();
					for (int row = 0; row < outer_form1.dataGridView3.Rows.Count; row++)
					{
						for (int column = 0; column < outer_form1.dataGridView3.Columns.Count; column++)
						{
							records[top].table3[row, column] = outer_form1.dataGridView3.Rows[row].Cells[column].FormattedValue.ToString();
						}
					}
					// The entry joins the drop-down before its name and click handler are set;
					// every getToolStripMenuItem call here returns the same records[top] item.
					outer_form1.toolStripDropDownButton_Datalog.DropDownItems.AddRange(new ToolStripItem[] { getToolStripMenuItem() });
					Record record = records[top];
					getToolStripMenuItem().Name = getToolDatalogDisplayName(record.serno, record.name);
					getToolStripMenuItem().Text = getToolStripMenuItem().Name;
					// Clicking the entry loads this record back into the grids.
					getToolStripMenuItem().Click += new EventHandler(outer_form1.datalogBtnToolStripMenuItem_Click);
					outer_form1.toolStripDropDownButton_Datalog.Text = getToolStripMenuItem().Text;
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}

			/// <summary>
			/// top + 1: 0 for an empty log, up to the capacity.
			/// </summary>
			public int getCurrentNumberOfRecords()
			{
				return top + 1;
			}

			/// <summary>
			/// Menu entry of the last record; top must be at least 0.
			/// </summary>
			public ToolStripMenuItem getToolStripMenuItem()
			{
				return records[top].toolStripMenuItem;
			}

			/// <summary>
			/// For example, 3 and "TRUCK" give "3. TRUCK". The text serves as both the entry's Name
			/// and Text, which datalogBtnToolStripMenuItem_Click compares.
			/// </summary>
			public string getToolDatalogDisplayName(int serno, string name)
			{
				string displayName = "";
				try
				{
					displayName = Convert.ToString(serno) + ". " + name;
				}
				catch (Exception)
				{
				}
				return displayName;
			}

			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					records = null;
				}
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}
	}
}
