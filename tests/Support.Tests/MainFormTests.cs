/*
 * Tests MainForm end to end by writing numbered log files into a fresh logs folder, building the
 * form, then checking the listed entries, the address it extracts, the Send button state, and the
 * gzip archives left in a temporary desktop folder. The constructor builds the directory tree and
 * points the working directory at it, and Dispose undoes both. Click drives buttons that open
 * modal message boxes by closing those boxes from a timer and reporting their captions, so the
 * tests can check success or error without a person.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Support.Tests
{
	/// <summary>
	/// Drives MainForm as Program creates it, in a temporary working directory that holds logs/.
	/// The tests share the working directory and the desktop folder, so they run one at a time.
	/// </summary>
	public class MainFormTests : IDisposable
	{
		/// <summary>
		/// A field initializer runs before the constructor body changes the working directory, so
		/// this holds the directory to restore in Dispose.
		/// </summary>
		private readonly String m_oldDirectory = Environment.CurrentDirectory;
		/// <summary>
		/// A new GUID per test instance keeps each test's files apart from earlier runs.
		/// </summary>
		private readonly String m_root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly String m_logs;
		private readonly String m_desktop;

		public MainFormTests()
		{
			m_logs = Directory.CreateDirectory(Path.Combine(m_root, "logs")).FullName;
			m_desktop = Directory.CreateDirectory(Path.Combine(m_root, "Desktop")).FullName;
			// Mono takes the desktop folder from XDG_DESKTOP_DIR when it is set.
			Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", m_desktop);
			// This is set only after both folders exist, because the form and LogFile resolve the
			// relative path logs against it.
			Environment.CurrentDirectory = m_root;
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = m_oldDirectory;
			// The recursive delete also removes any archives written to the desktop folder.
			Directory.Delete(m_root, true);
		}

		private void WriteLog(String name, String text)
		{
			File.WriteAllText(Path.Combine(m_logs, name), text);
		}

		private static T Find<T>(Form form, String name) where T : Control
		{
			// The name lookup returns null when no control has that name, and the cast throws if
			// the control is of another type.
			return (T)form.Controls[name];
		}

		/// <summary>
		/// Clicks the button on the shown form and returns the captions of the message boxes that
		/// opened meanwhile, each closed by the test.
		/// </summary>
		private static List<String> Click(MainForm form, String button)
		{
			List<String> captions = new List<String>();
			// A Windows Forms timer ticks on the UI thread, so during PerformClick it only fires
			// inside the modal loop of an open message box, which it then closes.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				// The array is a copy because Close changes OpenForms during the loop.
				foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (open != form && open.Visible)
					{
						captions.Add(open.Text);
						open.Close();
					}
				}
			};
			timer.Start();
			Find<Button>(form, button).PerformClick();
			timer.Stop();
			return captions;
		}

		private static String[] Listed(MainForm form)
		{
			// The entries are sorted so the assertions do not depend on the order the form lists
			// them in.
			return Find<ListBox>(form, "m_lbxLogFiles").Items.Cast<Object>().Select(item => item.ToString()).OrderBy(text => text).ToArray();
		}

		private static String Shown(String name, Int32 seconds)
		{
			// The number is read as seconds after 1970-01-01, so 86400 gives midnight on
			// 1970-01-02, formatted in the current culture.
			return String.Format("{0} ({1})", name, new DateTime(1970, 1, 1).AddSeconds(seconds));
		}

		[Fact]
		public void StartShowsTitleWithVersionAndIcon()
		{
			using (MainForm form = new MainForm())
			{
				Assert.Equal("Le Croupier Support v1.0.0.0", form.Text);
				Assert.NotNull(form.Icon);
			}
		}

		[Fact]
		public void ListsOnlyNumberedLogFilesWithTheirDates()
		{
			WriteLog("86400.log", "");
			WriteLog("12.log", "");
			WriteLog("app.log", "");
			WriteLog("34.txt", "");

			using (MainForm form = new MainForm())
			{
				// app.log has no number and 34.txt is not a .log file, so neither is listed.
				Assert.Equal(new[] { Shown("12.log", 12), Shown("86400.log", 86400) }, Listed(form));
			}

			LogFile other = new LogFile(Path.Combine("logs", "app.log"));
			Assert.Null(other.Filename);
			Assert.Null(other.Date);
		}

		[Fact]
		public void ShowsTheAddressAndEnablesSendOnlyWhenAFileHoldsOne()
		{
			WriteLog("12.log", "no address here\n");
			using (MainForm form = new MainForm())
			{
				Assert.Equal("", Find<TextBox>(form, "m_tbxEmail").Text);
				Assert.False(Find<Button>(form, "m_btnSend").Enabled);
			}

			WriteLog("86400.log", "started\nuser: jane.doe@example.com\nother@example.org\n");
			using (MainForm form = new MainForm())
			{
				// The first address in the file is taken, and the later address in that file is
				// ignored.
				Assert.Equal("jane.doe@example.com", Find<TextBox>(form, "m_tbxEmail").Text);
				Assert.True(Find<Button>(form, "m_btnSend").Enabled);
			}
		}

		[Fact]
		public void RefreshListsAFileAddedAfterStart()
		{
			WriteLog("12.log", "");
			using (MainForm form = new MainForm())
			{
				form.Show();
				WriteLog("172800.log", "");
				Click(form, "m_btnRefresh");
				Assert.Equal(new[] { Shown("12.log", 12), Shown("172800.log", 172800) }, Listed(form));
			}
		}

		[Fact]
		public void MoveToDesktopLeavesOneArchivePerSelectedFile()
		{
			WriteLog("12.log", "first line\nmail: jane@example.com\n");
			WriteLog("86400.log", "another file\n");
			using (MainForm form = new MainForm())
			{
				form.Show();
				ListBox list = Find<ListBox>(form, "m_lbxLogFiles");
				list.SetSelected(0, true);
				list.SetSelected(1, true);

				Assert.Equal(new[] { "Operation successful" }, Click(form, "m_btnSend"));
			}

			foreach (String name in new[] { "12", "86400" })
			{
				String archive = Path.Combine(m_desktop, name + "_jane@example.com.log.gz");
				using (GZipStream gzip = new GZipStream(File.OpenRead(archive), CompressionMode.Decompress))
				using (StreamReader reader = new StreamReader(gzip))
				{
					Assert.Equal(File.ReadAllText(Path.Combine(m_logs, name + ".log")), reader.ReadToEnd());
				}
			}
			Assert.Equal(2, Directory.GetFiles(m_desktop).Length);
			Assert.Empty(Directory.GetFiles(m_logs, "*.gz"));
		}

		[Theory]
		[InlineData(0)]
		[InlineData(6)]
		public void SendWithNoneOrMoreThanFiveSelectedShowsAnErrorAndWritesNothing(Int32 selected)
		{
			// Six files let the test select six, one more than the limit of five, while zero
			// selects none.
			for (int i = 1; i <= 6; i++)
			{
				WriteLog(i + ".log", "jane@example.com\n");
			}
			using (MainForm form = new MainForm())
			{
				form.Show();
				for (int i = 0; i < selected; i++)
				{
					Find<ListBox>(form, "m_lbxLogFiles").SetSelected(i, true);
				}

				Assert.Equal(new[] { "Error" }, Click(form, "m_btnSend"));
			}

			Assert.Empty(Directory.GetFiles(m_desktop));
			Assert.Empty(Directory.GetFiles(m_logs, "*.gz"));
		}

		[Fact]
		public void QuitEndsTheMessageLoop()
		{
			// A thread of its own, so that the loop that Quit ends is not the one of other tests.
			Boolean ended = false;
			Thread thread = new Thread(() =>
			{
				MainForm form = new MainForm();
				form.Shown += delegate { Find<Button>(form, "m_btnQuit").PerformClick(); };
				Application.Run(form);
				ended = true;
			});
			// Windows Forms needs a single-threaded apartment on the thread that runs the form.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();

			// The timeout makes a loop that never ends fail the test instead of blocking it.
			Assert.True(thread.Join(TimeSpan.FromSeconds(30)));
			Assert.True(ended);
		}
	}
}
