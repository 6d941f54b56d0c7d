/*
 * Runs every non-public static method whose name starts with "Test" against a live Form1, prints
 * an ok or FAIL line for each, and exits 1 when any test failed. The tests reach the window's
 * private controls and objects by reflection through Get and Call, and keep its message loop
 * turning with Pump until a condition holds or 15 seconds pass. A Session starts tpms-tool
 * processes, each fed one data file, before or after the window opens. Disposing it interrupts
 * them and waits for the window to show it is disconnected. Exports answer their modal dialog from
 * a timer, and the .xls output is parsed back record by record; the last test calls Module1's
 * workbook functions directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TpmsIDToPC;

// Each job through Form1 as Module1.Main builds it, with the stand-ins of stubs/ beside the program.
internal static class Tests
{
	/// <summary>
	/// Public and non-public instance members, so Form1's private controls and fields can be read.
	/// Static members are not included.
	/// </summary>
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
	static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
	static readonly string Example = Path.Combine(Bin, "..", "stubs", "datalog.txt");
	/// <summary>
	/// The process id keeps the files of two concurrent runs apart.
	/// </summary>
	static readonly string Work = Path.Combine(Path.GetTempPath(), "tpms-tests-" + Process.GetCurrentProcess().Id);

	/// <summary>
	/// Windows Forms controls and common dialogs need a single-threaded apartment on the thread
	/// that runs them.
	/// </summary>
	[STAThread]
	static int Main()
	{
		// The directory must exist before DataFile writes into it.
		Directory.CreateDirectory(Work);
		// The stand-ins list and find devices here, away from a tool a user may have running.
		Environment.SetEnvironmentVariable("TPMS_DEVICE_DIR", Path.Combine(Work, "devices"));
		// Resource lookups that follow the UI culture start from English, which the expected texts
		// of the tests assume.
		Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en");
		int passed = 0, failed = 0;
		// GetMethods returns methods in no guaranteed order, so each test builds its own window
		// and relies on nothing left by another.
		foreach (MethodInfo test in typeof(Tests).GetMethods(BindingFlags.NonPublic | BindingFlags.Static).Where(m => m.Name.StartsWith("Test")))
		{
			try
			{
				// With no arguments and no target, only parameterless static tests can run here.
				test.Invoke(null, null);
				passed++;
				Console.WriteLine("ok   " + test.Name);
			}
			catch (TargetInvocationException ex)
			{
				// Invoke wraps whatever a test throws, so the real failure is the inner exception.
				// Any other exception from Invoke ends the whole run.
				failed++;
				Console.WriteLine("FAIL " + test.Name + ": " + ex.InnerException);
			}
		}
		Console.WriteLine(passed + " passed, " + failed + " failed");
		// The process exit code is 0 only when no test failed.
		return failed == 0 ? 0 : 1;
	}

	static void Check(bool condition, string what)
	{
		if (!condition)
		{
			// Every failure in this program is a plain Exception with a message; Main reports it
			// through the Invoke wrapper.
			throw new Exception(what);
		}
	}

	static void Equal(object expected, object actual, string what)
	{
		// object.Equals compares boxed values by type and value, so a boxed 0 and 0L count as
		// different. Expected values must match the exact returned type.
		Check(Equals(expected, actual), what + ": expected <" + expected + ">, got <" + actual + ">");
	}

	static T Get<T>(object o, string name)
	{
		// Private fields of a base class are found only on that class.
		Type type = o.GetType();
		// A private field is not visible from a derived type, so the search climbs through base
		// types. A name that exists nowhere ends in a NullReferenceException once BaseType runs
		// out.
		while (type.GetField(name, Any) == null)
		{
			type = type.BaseType;
		}
		// The cast throws InvalidCastException when the field holds another type.
		return (T)type.GetField(name, Any).GetValue(o);
	}

	static object Call(object o, string name, params object[] args)
	{
		// The lookup is by name alone, so an overloaded name throws AmbiguousMatchException.
		// Exceptions from the method arrive wrapped in TargetInvocationException.
		return o.GetType().GetMethod(name, Any).Invoke(o, args);
	}

	static void Pump(Func<bool> done, string what)
	{
		// The deadline is fixed once, so the 15 seconds cover the whole wait and not each poll.
		DateTime until = DateTime.Now.AddSeconds(15);
		// A condition already true at entry returns without pumping any messages.
		while (!done())
		{
			Check(DateTime.Now < until, "timed out waiting for " + what);
			// Form1's queued messages, such as device arrivals and incoming data, are handled only
			// while this thread pumps.
			Application.DoEvents();
			Thread.Sleep(10);
		}
	}

	static string Cell(Form1 form, string grid, int row, int column)
	{
		// Convert.ToString turns a null cell value into an empty string, which is why empty cells
		// compare equal to "".
		return Convert.ToString(Get<DataGridView>(form, grid).Rows[row].Cells[column].Value);
	}

	static bool Connected(Form1 form)
	{
		// Available reports whether the item takes part in the layout, so a hidden "connected"
		// label means not connected.
		return Get<ToolStripStatusLabel>(form, "toolStripStatusLabel_usbOn").Available;
	}

	static int Records(Form1 form)
	{
		// The int cast unboxes the result of the private datalog object's method.
		return (int)Call(Get<object>(form, "datalog"), "getCurrentNumberOfRecords");
	}

	static string DataFile(string text)
	{
		// A fresh GUID name gives each call its own file inside Work.
		string path = Path.Combine(Work, Guid.NewGuid() + ".txt");
		File.WriteAllText(path, text);
		return path;
	}

	/// <summary>
	/// A window with the tool stand-ins that were started before it; disposing stops them and
	/// waits for the window to see the tool go.
	/// </summary>
	sealed class Session : IDisposable
	{
		public readonly Form1 Form;
		/// <summary>
		/// Tools started by this session, in start order; StopTools empties the list.
		/// </summary>
		readonly List<Process> tools = new List<Process>();

		public Session(params string[] dataFiles)
		{
			// Tools started here already exist when Form1 is constructed, which is how a tool
			// present at start-up is tested.
			foreach (string file in dataFiles)
			{
				Start(file, null);
			}
			Form = new Form1();
			Form.Show();
		}

		public void Start(string file, string hardwareId)
		{
			// Arguments are the optional "--hwid" and its id, then the quoted file. For example,
			// hardwareId "X" and file "a.txt" give: --hwid X "a.txt".
			ProcessStartInfo info = new ProcessStartInfo(Path.Combine(Bin, "tpms-tool"), (hardwareId == null ? "" : "--hwid " + hardwareId + " ") + "\"" + file + "\"");
			// Shell execution must be off for standard output to be redirected.
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			Process tool = Process.Start(info);
			// It prints its line once it is listed.
			tool.StandardOutput.ReadLine();
			tools.Add(tool);
		}

		public void StopTools()
		{
			foreach (Process tool in tools)
			{
				// A kill command on the path sends SIGINT; both that command and the tool are
				// waited for before the next one.
				Process.Start("kill", "-INT " + tool.Id).WaitForExit();
				tool.WaitForExit();
			}
			tools.Clear();
			// The window must drop its connected label within 15 seconds, so the next step starts
			// from a disconnected window.
			Pump(() => !Connected(Form), "Disconnect");
		}

		public void Dispose()
		{
			// Tools stop while the window is still open, so it can observe the disconnect before
			// it closes.
			StopTools();
			Form.Close();
			Form.Dispose();
		}
	}

	/// <summary>
	/// Answers the next common dialog as a user would: the file name and file type for a file
	/// dialog, then its accept button.
	/// </summary>
	static void AnswerDialog(string fileName, int filterIndex)
	{
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		// A Windows Forms timer ticks on the UI thread. It keeps ticking inside the modal dialog's
		// own loop while the click that opened the dialog is still blocked.
		timer.Interval = 50;
		timer.Tick += (sender, e) =>
		{
			// Ticks before the dialog is visible find nothing and return, so the timer keeps
			// polling.
			Form dialogForm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible);
			if (dialogForm == null)
			{
				return;
			}
			// The timer is disposed on the first match, so one call answers exactly one dialog.
			timer.Dispose();
			// The dialog window's "owner" field holds the dialog object whose private controls are
			// driven next.
			object dialog = Get<object>(dialogForm, "owner");
			if (dialog is FileDialog)
			{
				// filterIndex counts from 1, while the combo box counts from 0. For example, 2
				// selects the second file type.
				Get<ComboBox>(dialog, "fileTypeComboBox").SelectedIndex = filterIndex - 1;
				Get<ComboBox>(dialog, "fileNameComboBox").Text = fileName;
				Get<Button>(dialog, "openSaveButton").PerformClick();
			}
			else
			{
				// Other dialogs, such as the print dialog, only take their accept button; the file
				// name and type are ignored, which is why the print test passes null and 0.
				Get<Button>(dialog, "accept_button").PerformClick();
			}
		};
		timer.Start();
	}

	static string Export(Form1 form, string button, string extension, int filterIndex)
	{
		string path = Path.Combine(Work, Guid.NewGuid() + extension);
		// The answer is armed before the click because the click blocks until the dialog closes.
		AnswerDialog(path, filterIndex);
		Get<ToolStripButton>(form, button).PerformClick();
		Check(File.Exists(path), button + " wrote no " + path);
		return path;
	}

	/// <summary>
	/// The BIFF records of an .xls as (id, body), and its text cells by "row,column".
	/// </summary>
	static List<KeyValuePair<int, byte[]>> ReadBiff(string path, out Dictionary<string, string> labels)
	{
		byte[] data = File.ReadAllBytes(path);
		List<KeyValuePair<int, byte[]>> records = new List<KeyValuePair<int, byte[]>>();
		labels = new Dictionary<string, string>();
		for (int at = 0; at < data.Length;)
		{
			// Each record starts with a little-endian id and body length of two bytes each. For
			// example, 09 00 04 00 02 00 10 00 gives id 9 with the 4-byte body 02-00-10-00, and
			// the next record begins 8 bytes later.
			int id = data[at] | data[at + 1] << 8;
			int length = data[at + 2] | data[at + 3] << 8;
			byte[] body = data.Skip(at + 4).Take(length).ToArray();
			// Take returns fewer bytes for a record cut short by the end of the file, and this
			// check fails.
			Equal(length, body.Length, "body length of record " + id);
			records.Add(new KeyValuePair<int, byte[]>(id, body));
			// In a LABEL record, id 4, the row sits at bytes 0–1, the column at 2–3, the length
			// byte at 7 and the text from byte 8.
			if (id == 4)
			{
				Equal(length - 8, (int)body[7], "LABEL text length");
				// The key is decimal "row,column"; for example, row 10 and column 1 give "10,1". A
				// later label at the same cell replaces an earlier one.
				labels[(body[0] | body[1] << 8) + "," + (body[2] | body[3] << 8)] = Encoding.UTF8.GetString(body, 8, body[7]);
			}
			at += 4 + length;
		}
		return records;
	}

	/// <summary>
	/// Text and grid lines are dark; the form's background alone has no dark pixel.
	/// </summary>
	static bool ShowsControls(Bitmap image)
	{
		// Only every second pixel in each direction is sampled, a quarter of the image. The first
		// pixel below brightness 0.2 ends the scan.
		for (int y = 0; y < image.Height; y += 2)
		{
			for (int x = 0; x < image.Width; x += 2)
			{
				if (image.GetPixel(x, y).GetBrightness() < 0.2f)
				{
					return true;
				}
			}
		}
		return false;
	}

	static void TestStartOpensDisconnectedWindowShapedLikeARecord()
	{
		using (Session session = new Session())
		{
			Form1 form = session.Form;
			Equal(5, Get<DataGridView>(form, "dataGridView1").Rows.Count, "wheel rows");
			Equal(1, Get<DataGridView>(form, "dataGridView2").Rows.Count, "vehicle rows");
			Equal(1, Get<DataGridView>(form, "dataGridView3").Rows.Count, "customer rows");
			Equal("SP(5)", Cell(form, "dataGridView1", 4, 0), "last wheel");
			Check(!Connected(form) && Get<ToolStripStatusLabel>(form, "toolStripStatusLabel_usbOff").Available, "Disconnect shows");
			Equal("Disconnect", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel_usbOff").Text, "status text");
			Equal(false, Call(form, "IsDatalogType"), "datalog mode");
			Check(!Get<ToolStripDropDownButton>(form, "toolStripDropDownButton_Datalog").Available, "the datalog drop-down is hidden");
			Equal(" TPMS ID to PC V2.4.2", form.Text, "title");
		}
	}

	static void TestLanguageMenuRelabelsTheWindow()
	{
		using (Session session = new Session())
		{
			Form1 form = session.Form;
			Get<ToolStripMenuItem>(form, "deutschToolStripMenuItem").PerformClick();
			Equal("Getrennt", Get<ToolStripStatusLabel>(form, "toolStripStatusLabel_usbOff").Text, "German status");
			Equal("Druck", Get<DataGridViewTextBoxColumn>(form, "Column4").HeaderText, "German header");
			Equal("VL(1)", Cell(form, "dataGridView1", 0, 0), "German wheel");
			Get<ToolStripMenuItem>(form, "italianToolStripMenuItem").PerformClick();
			Equal("Pressione", Get<DataGridViewTextBoxColumn>(form, "Column4").HeaderText, "Italian header");
			Equal("Esporta in testo", Get<ToolStripButton>(form, "Text_Button").Text, "Italian button");
			Get<ToolStripMenuItem>(form, "englishToolStripMenuItem").PerformClick();
			Equal("LF(1)", Cell(form, "dataGridView1", 0, 0), "English wheel");
			Equal("Customer", Get<Label>(form, "label1").Text, "English label");
		}
	}

	static void TestToolIsFoundWhenPluggedInAndLostWhenStopped()
	{
		using (Session session = new Session())
		{
			Form1 form = session.Form;
			// A tool reporting another hardware id must not be taken for the device.
			session.Start(DataFile(""), "HID\\VID_046D&PID_C077&REV_0100");
			// Let the arrival of the foreign device reach the window.
			DateTime until = DateTime.Now.AddSeconds(1);
			// There is no event to wait for when nothing should happen, so the window simply gets
			// one second of pumping.
			Pump(() => DateTime.Now > until, "a second");
			Check(!Connected(form), "a foreign device is taken for the tool");
			session.Start(DataFile(""), null);
			Pump(() => Connected(form), "Connect");
			// The language menu stays disabled while a tool is connected.
			Check(!Get<ToolStripDropDownButton>(form, "toolStripDropDownButton_Language").Enabled, "language menu is off while connected");
			session.StopTools();
			Check(Get<ToolStripStatusLabel>(form, "toolStripStatusLabel_usbOff").Available, "Disconnect shows");
		}
	}

	static void TestDatalogFillsTablesAndRecords()
	{
		using (Session session = new Session(Example))
		{
			Form1 form = session.Form;
			Check(Connected(form), "a tool plugged in before the start is found");
			Pump(() => Records(form) == 3, "three records");
			ToolStripDropDownButton dropDown = Get<ToolStripDropDownButton>(form, "toolStripDropDownButton_Datalog");
			Check(dropDown.Available, "the datalog drop-down shows");
			Equal("3. GARAGE01", dropDown.Text, "newest record");
			Equal("1. GARAGE01,2. GARAGE01,3. GARAGE01", string.Join(",", dropDown.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text)), "records");
			Equal("BMW", Cell(form, "dataGridView2", 0, 1), "make");
			Equal("22AA0004", Cell(form, "dataGridView1", 3, 1), "sensor ID");
			Equal("2.7", Cell(form, "dataGridView1", 3, 2), "pressure");
			Equal("Huf", Cell(form, "dataGridView1", 3, 5), "field 5");
			// Index 1 is the second logged record; table1 holds its wheels as rows and their
			// fields as columns.
			object fiat = Get<object[]>(Get<object>(form, "datalog"), "records")[1];
			string[,] wheels = Get<string[,]>(fiat, "table1");
			Equal("---", wheels[4, 2], "a spare with an ID and no pressure");
			Equal("Sleep", wheels[4, 7], "field 7");
			Equal("2026-12-02", Get<string[,]>(fiat, "table2")[0, 0], "date");
			// The window shows record 3, whose spare wheel has no sensor ID and so leaves the
			// pressure blank.
			Equal("", Cell(form, "dataGridView1", 4, 2), "a spare without an ID shows no pressure");
			// A log holds 40 records and takes no more; an error box, if any, is closed and counted.
			int errors = 0;
			System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
			closer.Interval = 50;
			closer.Tick += (sender, e) =>
			{
				// The window type is matched by name; each open message box counts as one error
				// and is closed.
				foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
				{
					errors++;
					box.Close();
				}
			};
			closer.Start();
			// These are 38 pushes on top of 3 records, which would make 41 without a limit. Ending
			// at 40 shows that a full log takes no more.
			for (int push = 3; push <= 40; push++)
			{
				Call(Get<object>(form, "datalog"), "Push", form);
			}
			closer.Dispose();
			Equal(0, errors, "error boxes");
			Equal(40, Records(form), "records of a full log");
			Equal(40, dropDown.DropDownItems.Count, "menu entries of a full log");
		}
	}

	/// <summary>
	/// One vehicle without $LOG, then an unknown sentence and a newer reading of wheel 2.
	/// </summary>
	static Session UnloggedSession()
	{
		string data = "$DATE,2026-11-30*\n$CAR,Opel,Corsa,2018,Indirect*\n";
		for (int tire = 1; tire <= 5; tire++)
		{
			// Tire n gets sensor "IDn" and pressure "2.n"; for example, tire 3 gives
			// "$TIRE,3,ID3,2.3,20,OK,X,433,Normal*".
			data += "$TIRE," + tire + ",ID" + tire + ",2." + tire + ",20,OK,X,433,Normal*\n";
		}
		Session session = new Session(DataFile(data + "$UNKNOWN,1,2*\n$TIRE,2,ID9,2.9,20,OK,X,433,Normal*\n"));
		// ID9 comes from the last sentence of the file, so waiting for it waits for the whole file
		// to be read.
		Pump(() => Cell(session.Form, "dataGridView1", 1, 1) == "ID9", "the last sentence");
		return session;
	}

	static void TestWithoutLogSentenceTablesShowLatestAndNothingIsLogged()
	{
		using (Session session = UnloggedSession())
		{
			Form1 form = session.Form;
			Equal(0, Records(form), "records without $LOG");
			Equal("Indirect", Cell(form, "dataGridView2", 0, 4), "sensor");
			Equal("RF(2)", Cell(form, "dataGridView1", 1, 0), "wheel name");
			Check(!Get<ToolStripDropDownButton>(form, "toolStripDropDownButton_Datalog").Available, "the datalog drop-down stays hidden");
		}
	}

	static Session LoggedSession()
	{
		Session session = new Session(Example);
		// The example log holds three records; the wait ends when all of them are in the datalog.
		Pump(() => Records(session.Form) == 3, "three records");
		return session;
	}

	static void TestSelectingARecordShowsItAndKeepsCustomerEdits()
	{
		using (Session session = LoggedSession())
		{
			Form1 form = session.Form;
			ToolStripDropDownButton dropDown = Get<ToolStripDropDownButton>(form, "toolStripDropDownButton_Datalog");
			DataGridView customer = Get<DataGridView>(form, "dataGridView3");
			dropDown.DropDownItems[0].PerformClick();
			Equal("1. GARAGE01", dropDown.Text, "shown record");
			Equal("Volkswagen", Cell(form, "dataGridView2", 0, 1), "make of record 1");
			Equal("1A2B3C50", Cell(form, "dataGridView1", 3, 1), "sensor of record 1");
			// The customer edit is made while record 1 is shown, then checked after switching to
			// record 2 and back.
			customer.Rows[0].Cells[0].Value = "Rossi";
			dropDown.DropDownItems[1].PerformClick();
			Equal("Fiat", Cell(form, "dataGridView2", 0, 1), "make of record 2");
			Equal("", Cell(form, "dataGridView3", 0, 0), "customer of record 2");
			dropDown.DropDownItems[0].PerformClick();
			Equal("Rossi", Cell(form, "dataGridView3", 0, 0), "customer edit kept with record 1");
		}
	}

	static void TestTextExportWritesTheThreeTablesAsBoxes()
	{
		using (Session session = LoggedSession())
		{
			string[] lines = File.ReadAllLines(Export(session.Form, "Text_Button", ".txt", 1));
			// Customer first, with a blank row; the widths come from the headers.
			Equal("| Customer | Phone | License Plate | VIN | Mileage | Technician |", lines[1], "customer header");
			Equal("|          |       |               |     |         |            |", lines[3], "empty customer row");
			// The rule above the header is as wide as the header line.
			Equal(new string('=', lines[1].Length), lines[0], "rule");
			Equal("|    Date    | Make | Model | Year | Sensor |", lines[7], "vehicle header");
			// Padding 3 around "X3" splits as 1 and 2.
			Equal("| 2026-12-03 | BMW  |  X3   | 2022 | Direct |", lines[9], "vehicle row");
			// A wheel row is matched by its start, wherever the wheel table begins.
			Check(lines.Any(l => l.StartsWith("| LR(4) | 22AA0004  |   2.7    |")), "wheel row");
		}
	}

	static void TestImageExportSavesTheWindow()
	{
		using (Session session = new Session())
		{
			string path = Export(session.Form, "Image_Button", ".jpg", 1);
			byte[] data = File.ReadAllBytes(path);
			// Every JPEG file begins with the bytes FF D8.
			Check(data[0] == 0xFF && data[1] == 0xD8, "a JPEG");
			using (Image image = Image.FromFile(path))
			{
				// The saved picture has the window's size.
				Equal(session.Form.Size, image.Size, "image size");
				Check(ShowsControls(new Bitmap(image)), "the tables are in the picture");
			}
		}
	}

	static void TestExcelExportOfThePageInBothLayouts()
	{
		using (Session session = UnloggedSession())
		{
			Dictionary<string, string> labels;
			// File type 1 gives the landscape layout and 2 the portrait one.
			List<KeyValuePair<int, byte[]>> records = ReadBiff(Export(session.Form, "Excel_Button", ".xls", 1), out labels);
			Equal(9, records[0].Key, "BOF first");
			Equal("02-00-10-00", BitConverter.ToString(records[0].Value), "BIFF2 worksheet");
			Equal(10, records.Last().Key, "EOF last");
			Equal(0, records.Last().Value.Length, "EOF body");
			// Landscape: customer header row 0 and its row 1, vehicle at rows 3 and 4, wheels from 6.
			Equal("Customer", labels["0,0"], "customer header");
			Equal("Date", labels["3,0"], "vehicle header");
			Equal("Opel", labels["4,1"], "make");
			// Wheel rows follow the header at row 6, so wheel 4 lands on row 6 + 4 = 10.
			Equal("ID4", labels["10,1"], "fourth wheel's sensor");
			byte[] header = records.First(r => r.Key == 4).Value;
			// Centred (2), with left, top and bottom borders (104).
			Equal(2 | 104, (int)header[6], "first header cell's attributes");
			ReadBiff(Export(session.Form, "Excel_Button", ".xls", 2), out labels);
			// Portrait: each table's headers run down column 0 with the values beside them.
			Equal("Phone", labels["1,0"], "second customer header");
			Equal("Make", labels["8,0"], "second vehicle header");
			Equal("Opel", labels["8,1"], "make");
			// In portrait, the six customer headers fill rows 0–5, the vehicle headers start at
			// row 7 and the wheel table at row 13. Row 14 is the sensor row, and column 4 is wheel
			// 4.
			Equal("ID4", labels["14,4"], "fourth wheel's sensor");
		}
	}

	static void TestExcelExportOfTheDatalogHoldsEveryRecord()
	{
		using (Session session = LoggedSession())
		{
			Form1 form = session.Form;
			Get<DataGridView>(form, "dataGridView3").Rows[0].Cells[0].Value = "Bianchi";
			Dictionary<string, string> labels;
			ReadBiff(Export(form, "Excel_Button", ".xls", 1), out labels);
			// Each record: customer at column 0, vehicle at 7 and wheels at 13, seven rows apart.
			Equal("Volkswagen", labels["1,8"], "first record's make");
			Equal("Fiat", labels["8,8"], "second record's make");
			Equal("BMW", labels["15,8"], "third record's make");
			// Record 2 starts at row 7, so its spare, wheel 5, is at row 7 + 5 = 12, and its
			// sensor is in column 13 + 1 = 14.
			Equal("0F00BA15", labels["12,14"], "second record's spare");
			// The shown record is the third one, whose customer row is 1 + 2 × 7 = 15.
			Equal("Bianchi", labels["15,0"], "customer edit of the shown record");
			ReadBiff(Export(form, "Excel_Button", ".xls", 2), out labels);
			// Portrait: 7 + 6 + 9 rows a record and one blank row; the second record's make is at 31.
			Equal("Fiat", labels["31,1"], "second record's make, portrait");
		}
	}

	static void TestPrintDrawsTheWindowOnThePage()
	{
		using (Session session = new Session())
		{
			Form1 form = session.Form;
			PrintDocument document = Get<PrintDocument>(form, "printDocument1");
			PreviewPrintController preview = new PreviewPrintController();
			// The preview controller renders pages to images instead of sending them to a printer.
			document.PrintController = preview;
			// This answers the print dialog with its accept button; no file name or type is
			// needed.
			AnswerDialog(null, 0);
			Get<ToolStripButton>(form, "Printer_Button").PerformClick();
			PreviewPageInfo[] pages = preview.GetPreviewPageInfo();
			Equal(1, pages.Length, "pages");
			// Landscape is set by the print button's handler, not by this program.
			Check(document.DefaultPageSettings.Landscape, "landscape");
			Check(ShowsControls(new Bitmap(pages[0].Image)), "the window is on the page");
		}
	}

	static unsafe void TestWorkbookGrowsOutOfOrderAndReleasesTwice()
	{
		miniexcel.CMiniExcel workbook;
		// The workbook lives on the stack; only the functions in Module1 read or write it.
		Module1.InitializeWorkbook(&workbook);
		sbyte* text = stackalloc sbyte[3];
		text[0] = (sbyte)'A';
		text[1] = (sbyte)'1';
		Module1.SetCellText(Module1.GetExcelCell(&workbook, 3u, 2u), text);
		// Growing the rows and the row's cells moves them; the text must move along.
		Module1.GetExcelCell(&workbook, 40u, 0u);
		Module1.GetExcelCell(&workbook, 3u, 30u);
		miniexcel.ExcelCell* cell = Module1.GetExcelCell(&workbook, 3u, 2u);
		Equal("A1", new string(Module1.GetCellText(cell)), "text after growth");
		// The attributes start at offset 0 of a cell, so a cell pointer can be read as its
		// attributes.
		Equal(3, Module1.GetRow((miniexcel.excelValueAttributes*)cell), "row");
		Equal(2, Module1.GetColumn((miniexcel.excelValueAttributes*)cell), "column");
		// Asking for a cell that was never set still returns one, of type 0.
		Equal(0, Module1.GetCellType(Module1.GetExcelCell(&workbook, 0u, 0u)), "a cell never set is empty");
		// Font and format indexes share byte 9 and keep each other.
		miniexcel.excelValueAttributes* attributes = (miniexcel.excelValueAttributes*)cell;
		Module1.SetFontIndex(attributes, 2);
		Module1.SetFormatIndex(attributes, 33);
		Equal(2, Module1.GetFontIndex(attributes), "font index after a format index");
		Module1.SetFontIndex(attributes, 1);
		Equal(33, Module1.GetFormatIndex(attributes), "format index after a font index");
		Module1.ReleaseWorkbook(&workbook);
		// Releasing a workbook nulls its first pointer word. A second release then finds nothing
		// to free and must not fail.
		Check(*(void**)&workbook == null, "released");
		Module1.ReleaseWorkbook(&workbook);
	}
}
