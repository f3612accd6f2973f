/*
 * Lists the numbered .log files in the local "logs" folder and, once an e-mail address is found
 * inside one of them, lets the user send between one and five selected files. Each chosen file is
 * gzip-compressed to a copy whose name carries that address, and the copy is either uploaded over
 * FTP by a BackgroundWorker or moved to the user's desktop, depending on the m_upload constant.
 * During an upload the worker reports per-file and per-byte progress to a TransferForm, and the
 * completion handler sums up the results. The main window is disabled from the start of a send
 * until it finishes, and CancelUpload lets the transfer window stop the worker between chunks.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Reflection;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Drawing.Imaging;

namespace Support
{
	public class MainForm : Form
	{
		#region Constants

		/// <summary>
		/// Upper bound on how many files one Send may handle; the click handler rejects zero
		/// selected files or more than this.
		/// </summary>
		private const Int32 CST_MAX_FILES_INT = 5;

		private const String CST_LOG_FOLDER_STR = "logs";

		/// <summary>
		/// Credentials and host used for every FTP upload request built in UploadFile.
		/// </summary>
		private const String CST_FTP_USERNAME_STR = "...FILL ME...";
		private const String CST_FTP_PASSWORD_STR = "...FILL ME...";
		private const String CST_FTP_HOST_STR = "...FILL ME...";
		/// <summary>
		/// Appended after the host and port in the upload URI, followed by "/" and the compressed
		/// file name.
		/// </summary>
		private const String CST_FTP_REMOTE_FOLDER_STR = "LeCroupier";
		private const Int32 CST_FTP_PORT_INT = 21;

		/// <summary>
		/// Failed chunk writes allowed per file; the counter is not reset between chunks, so it
		/// spans the whole file.
		/// </summary>
		private const Int32 CST_FTP_MAX_RETRIES_INT = 10;
		/// <summary>
		/// Size of both the read buffer and each write to the FTP request stream, i.e. 4096 bytes.
		/// </summary>
		private const Int32 CST_FTP_CHUNK_SIZE_INT = 4 * 1024;

		#endregion Constants

		#region Fields

		/// <summary>
		/// Chooses the send path: with false the Send button reads "Move to desktop" and
		/// MoveLogFilesToDesktop runs; true would start the FTP worker instead.
		/// </summary>
		private const Boolean m_upload = false;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListBox m_lbxLogFiles;
		private System.Windows.Forms.Button m_btnQuit;
		private System.Windows.Forms.Label m_lblLogFiles;
		private System.Windows.Forms.Button m_btnSend;
		private System.Windows.Forms.Label m_lblEmail;
		private System.Windows.Forms.TextBox m_tbxEmail;
		private System.Windows.Forms.Button m_btnRefresh;
		private System.ComponentModel.BackgroundWorker m_bgWorker;

		/// <summary>
		/// Created once in Initialisation and reused by every upload; it is shown and hidden rather
		/// than recreated.
		/// </summary>
		private TransferForm m_transferForm;
		/// <summary>
		/// Filled by UploadFileList, then read by the worker thread through GZipFileList and by the
		/// completion handler to count the expected files.
		/// </summary>
		private LogFile[] m_logFiles;

		#endregion Fields

		#region Windows Form Designer generated code

		/// <summary>
		/// Disposes designer components along with the form when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls. Send starts disabled and is the AcceptButton, so Enter only
		/// triggers it once an address has been found, while Quit is the CancelButton. The list
		/// allows extended multi-selection, which the Send handler counts.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.m_lbxLogFiles = new System.Windows.Forms.ListBox();
			this.m_btnQuit = new System.Windows.Forms.Button();
			this.m_lblLogFiles = new System.Windows.Forms.Label();
			this.m_btnSend = new System.Windows.Forms.Button();
			this.m_lblEmail = new System.Windows.Forms.Label();
			this.m_tbxEmail = new System.Windows.Forms.TextBox();
			this.m_btnRefresh = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_lbxLogFiles
			// 
			this.m_lbxLogFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_lbxLogFiles.FormattingEnabled = true;
			this.m_lbxLogFiles.Location = new System.Drawing.Point(12, 54);
			this.m_lbxLogFiles.Name = "m_lbxLogFiles";
			this.m_lbxLogFiles.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.m_lbxLogFiles.Size = new System.Drawing.Size(338, 251);
			this.m_lbxLogFiles.TabIndex = 3;
			// 
			// m_btnQuit
			// 
			this.m_btnQuit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_btnQuit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnQuit.Location = new System.Drawing.Point(246, 315);
			this.m_btnQuit.Name = "m_btnQuit";
			this.m_btnQuit.Size = new System.Drawing.Size(104, 23);
			this.m_btnQuit.TabIndex = 6;
			this.m_btnQuit.Text = "Quit";
			this.m_btnQuit.UseVisualStyleBackColor = true;
			this.m_btnQuit.Click += new System.EventHandler(this.m_btnQuit_Click);
			// 
			// m_lblLogFiles
			// 
			this.m_lblLogFiles.AutoSize = true;
			this.m_lblLogFiles.Location = new System.Drawing.Point(12, 38);
			this.m_lblLogFiles.Name = "m_lblLogFiles";
			this.m_lblLogFiles.Size = new System.Drawing.Size(162, 13);
			this.m_lblLogFiles.TabIndex = 2;
			this.m_lblLogFiles.Text = "Select log files you want to send:";
			// 
			// m_btnSend
			// 
			this.m_btnSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_btnSend.Enabled = false;
			this.m_btnSend.Location = new System.Drawing.Point(129, 315);
			this.m_btnSend.Name = "m_btnSend";
			this.m_btnSend.Size = new System.Drawing.Size(104, 23);
			this.m_btnSend.TabIndex = 5;
			this.m_btnSend.Text = "Move to desktop";
			this.m_btnSend.UseVisualStyleBackColor = true;
			this.m_btnSend.Click += new System.EventHandler(this.m_btnSend_Click);
			// 
			// m_lblEmail
			// 
			this.m_lblEmail.AutoSize = true;
			this.m_lblEmail.Location = new System.Drawing.Point(12, 15);
			this.m_lblEmail.Name = "m_lblEmail";
			this.m_lblEmail.Size = new System.Drawing.Size(75, 13);
			this.m_lblEmail.TabIndex = 0;
			this.m_lblEmail.Text = "E-mail address";
			// 
			// m_tbxEmail
			// 
			this.m_tbxEmail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_tbxEmail.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.m_tbxEmail.Location = new System.Drawing.Point(93, 12);
			this.m_tbxEmail.Name = "m_tbxEmail";
			this.m_tbxEmail.ReadOnly = true;
			this.m_tbxEmail.Size = new System.Drawing.Size(257, 20);
			this.m_tbxEmail.TabIndex = 1;
			// 
			// m_btnRefresh
			// 
			this.m_btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_btnRefresh.Location = new System.Drawing.Point(12, 315);
			this.m_btnRefresh.Name = "m_btnRefresh";
			this.m_btnRefresh.Size = new System.Drawing.Size(104, 23);
			this.m_btnRefresh.TabIndex = 4;
			this.m_btnRefresh.Text = "Refresh files";
			this.m_btnRefresh.UseVisualStyleBackColor = true;
			this.m_btnRefresh.Click += new System.EventHandler(this.m_btnRefresh_Click);
			// 
			// MainForm
			// 
			this.AcceptButton = this.m_btnSend;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_btnQuit;
			this.ClientSize = new System.Drawing.Size(362, 344);
			this.Controls.Add(this.m_tbxEmail);
			this.Controls.Add(this.m_lblEmail);
			this.Controls.Add(this.m_lblLogFiles);
			this.Controls.Add(this.m_btnRefresh);
			this.Controls.Add(this.m_btnSend);
			this.Controls.Add(this.m_btnQuit);
			this.Controls.Add(this.m_lbxLogFiles);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimumSize = new System.Drawing.Size(370, 370);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Le Croupier Support";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion Windows Form Designer generated code

		#region Init

		public MainForm()
		{
			InitializeComponent();
			// Must run after InitializeComponent, since it writes to controls that method creates.
			Initialisation();
		}

		private void Initialisation()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			Object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
			// Assumes the assembly declares an AssemblyTitleAttribute; without one, attributes is
			// empty and indexing it throws.
			AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
			Text = String.Format("{0} v{1}", titleAttribute.Title, assembly.GetName().Version.ToString());

			m_transferForm = new TransferForm();

			m_btnSend.Text = (m_upload) ? "Send" : "Move to desktop";

			// The title, transfer form and button label are set up only once; Reset is the part
			// the Refresh button repeats.
			Reset();
		}

		private void Reset()
		{
			// The list must be filled first because InitEmail reads the addresses from its items.
			InitListbox();
			InitEmail();

			m_lbxLogFiles.Focus();
		}

		private void InitEmail()
		{
			// Clears the previous address and disables Send, so a refresh that finds no address
			// leaves sending impossible.
			Email = null;
			m_btnSend.Enabled = false;

			if (m_lbxLogFiles.Items.Count == 0)
			{
				return;
			}

			// Files are scanned in list order, and the first one with any address wins; later
			// files are not read.
			foreach (LogFile item in m_lbxLogFiles.Items)
			{
				Email = FindEmailInFile(item.FullPath);

				if (!String.IsNullOrEmpty(Email))
				{
					m_btnSend.Enabled = true;
					break;
				}
			}
		}

		private void InitListbox()
		{
			// A missing folder returns before the list is cleared, so any items already shown
			// stay. The relative path is resolved against the current working directory.
			if (!Directory.Exists(CST_LOG_FOLDER_STR))
			{
				return;
			}

			m_lbxLogFiles.Items.Clear();

			String[] logs = Directory.GetFiles(CST_LOG_FOLDER_STR, "*.log", SearchOption.TopDirectoryOnly);

			if (logs.Length == 0)
			{
				return;
			}

			// Keeps only names made of digits, e.g. "logs\12.log" but not "logs\app.log"; GetFiles
			// returns paths prefixed with "logs" and the host's separator, "\" or "/".
			Regex regex = new Regex("logs[\\\\/]\\d+\\.log$", RegexOptions.IgnoreCase);
			Match match;

			foreach (String log in logs)
			{
				match = regex.Match(log);

				if (match.Success)
				{
					m_lbxLogFiles.Items.Add(new LogFile(log));
				}
			}
		}

		#endregion Init

		#region Handlers

		/// <summary>
		/// Exits the whole application rather than just closing this form.
		/// </summary>
		private void m_btnQuit_Click(object sender, EventArgs e)
		{
			Application.Exit();
		}

		private void m_btnRefresh_Click(object sender, EventArgs e)
		{
			Reset();
		}

		private void m_btnSend_Click(object sender, EventArgs e)
		{
			// Make sure that at least one log file is selected
			int itemCount = m_lbxLogFiles.SelectedIndices.Count;
			// Accepts 1 to CST_MAX_FILES_INT selections, e.g. 0 or 6 selected shows the error and
			// keeps focus on the list.
			if (itemCount < 1 || itemCount > CST_MAX_FILES_INT)
			{
				m_lbxLogFiles.Focus();
				MessageBox.Show(String.Format("You must select at least one log file and no more than {0}!", CST_MAX_FILES_INT), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if (m_upload)
			{
				UploadFileList();
			}
			else
			{
				MoveLogFilesToDesktop();
			}
		}

		#endregion Handlers

		#region Properties

		/// <summary>
		/// Backed by the read-only text box, so the address the user sees is exactly what gets
		/// inserted into file names.
		/// </summary>
		private String Email
		{
			get { return m_tbxEmail.Text; }
			set { m_tbxEmail.Text = value; }
		}

		#endregion Properties

		#region Main methods

		/// <summary>
		/// Hides the progress window and only requests cancellation; the worker notices it at the
		/// next chunk in UploadFile. m_bgWorker must already have been created by UploadFileList.
		/// </summary>
		public void CancelUpload()
		{
			HideUploadProgress();
			m_bgWorker.CancelAsync();
		}

		/// <summary>
		/// Returns the first address-like match, reading line by line, or null when none is found
		/// or when opening or reading throws.
		/// </summary>
		private String FindEmailInFile(String filePath)
		{
			StreamReader reader = null;

			try
			{
				// Open the file
				reader = File.OpenText(filePath);

				Regex regex = new Regex(@"(?<email>[\w.-]+@[\w.-]+\.[\w-]{2,})");
				Match match;

				// Read the file, one line at a time
				String line = reader.ReadLine();
				while (line != null)
				{
					// Check if this line contains an e-mail address
					match = regex.Match(line);

					if (match.Success)
					{
						// Found it!
						return match.Groups["email"].Value;
					}

					line = reader.ReadLine();
				}
				return null;
			}
			catch
			{
				return null;
			}
			finally
			{
				if (reader != null)
				{
					// Close the file
					reader.Close();
				}
			}
		}

		#endregion Main methods

		#region Upload

		private void UploadFileList()
		{
			// Sized to the selection, but only files still on disk are stored, so missing files
			// leave null slots at the end of the array.
			m_logFiles = new LogFile[m_lbxLogFiles.SelectedIndices.Count];
			int index = 0;

			// Check if each file exist
			foreach (LogFile item in m_lbxLogFiles.SelectedItems)
			{
				if (File.Exists(item.FullPath))
				{
					m_logFiles[index++] = item;
				}
			}

			// Upload the files
			m_bgWorker = new BackgroundWorker();
			m_bgWorker.WorkerSupportsCancellation = true;
			m_bgWorker.WorkerReportsProgress = true;

			m_bgWorker.DoWork += m_bgWorker_DoWork;
			m_bgWorker.ProgressChanged += m_bgWorker_ProgressChanged;
			m_bgWorker.RunWorkerCompleted += m_bgWorker_RunWorkerCompleted;

			// The worker starts before the UI is locked; its progress and completion events are
			// raised back on the UI thread.
			m_bgWorker.RunWorkerAsync();

			// Display the transfer progress
			LockUI();
			ShowUploadProgress();
		}

		/// <summary>
		/// Compresses m_logFiles in order. Successful paths are packed at the front of the result
		/// and failures or skipped items leave trailing nulls, so the array length always equals
		/// m_logFiles.Length.
		/// </summary>
		private String[] GZipFileList()
		{
			int fileCount = 0;
			String[] gzipFiles = new String[m_logFiles.Length];

			String gzipPath;
			foreach (LogFile item in m_logFiles)
			{
				// A file that no longer existed left a null slot, which stays null here.
				if (item == null)
				{
					continue;
				}

				// Compress each file and put it in a temporary array
				gzipPath = String.Format("{0}.gz", InsertEmail(item.FullPath, Email));
				if (GZipFile(item.FullPath, gzipPath))
				{
					gzipFiles[fileCount++] = gzipPath;
				}
				else
				{
					MessageBox.Show(String.Format("Unable to compress \"{0}\"...", item.Filename), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			return gzipFiles;
		}

		#region Background worker

		private void m_bgWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker bgWorker = sender as BackgroundWorker;

			// Compress the files one at a time
			String[] gzipFiles = GZipFileList();
			// Counts array slots, null ones included, so it matches the number of files that were
			// selected.
			Int32 fileCount = gzipFiles.Length;
			Int32 numSuccessfulFiles = 0;

			// Upload them one at a time
			try
			{
				FileUploadResult uploadResult;
				foreach (String gzipFile in gzipFiles)
				{
					// Overall percentage before each file, e.g. with 3 slots and none sent yet:
					// 1/3 -> 33. Because it uses the success count, a failed file makes the next
					// report repeat the same value.
					bgWorker.ReportProgress(
						(Int32)(((Decimal)(numSuccessfulFiles + 1) / fileCount) * 100),
						new ProgressReport(ProgressType.FILE, String.Format("{0} / {1} file(s)", numSuccessfulFiles + 1, fileCount)));

					uploadResult = UploadFile(bgWorker, gzipFile);
					// An ERROR result just moves on to the next file, while CANCELLED stops the
					// loop and marks the run as cancelled for RunWorkerCompleted.
					if (FileUploadResult.OK == uploadResult)
					{
						numSuccessfulFiles++;
					}
					else if (FileUploadResult.CANCELLED == uploadResult)
					{
						// Thread cancelled
						e.Cancel = true;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception escaping UploadFile ends the loop, so the remaining files are not
				// tried; the type only picks which message is shown.
				UriFormatException uriFormatException = ex as UriFormatException;
				if (uriFormatException != null)
				{
					MessageBox.Show("Invalid host\n\n" + ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				WebException webException = ex as WebException;
				if (webException != null)
				{
					MessageBox.Show("Connection failed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

				if (uriFormatException == null && webException == null)
				{
					MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			// Delete compressed files
			foreach (String gzipFile in gzipFiles)
			{
				if (gzipFile != null)
				{
					File.Delete(gzipFile);
				}
			}

			// Send back the final results
			e.Result = new Object[] { numSuccessfulFiles };
		}

		/// <summary>
		/// Streams one compressed file to the FTP server in 4 KB chunks and reports byte progress.
		/// A null path or a name not ending in ".log.gz" is an ERROR before any connection is made.
		/// </summary>
		private FileUploadResult UploadFile(BackgroundWorker bgWorker, String filePath)
		{
			if (filePath == null)
			{
				return FileUploadResult.ERROR;
			}

			// Retrieve the file name
			Regex regex = new Regex(@"[\\/](?<filename>.+\.log\.gz)$", RegexOptions.IgnoreCase);
			Match match = regex.Match(filePath);

			if (!match.Success)
			{
				return FileUploadResult.ERROR;
			}

			// Specify FTP credentials
			UriBuilder uriBuilder = new UriBuilder(Uri.UriSchemeFtp, CST_FTP_HOST_STR, CST_FTP_PORT_INT);
			// The built URI ends with "/", so the remote path reads host:port/LeCroupier/<name>.
			FtpWebRequest ftpClient = (FtpWebRequest)WebRequest.Create(uriBuilder.Uri + String.Format("{0}/{1}", CST_FTP_REMOTE_FOLDER_STR, match.Groups["filename"].Value));
			ftpClient.Credentials = new NetworkCredential(CST_FTP_USERNAME_STR, CST_FTP_PASSWORD_STR);
			ftpClient.UseBinary = true;
			ftpClient.UsePassive = true;
			ftpClient.Method = WebRequestMethods.Ftp.UploadFile;

			Int64 totalUploadSize = (new FileInfo(filePath)).Length;
			String totalUploadSizeBuf = GetFileSize(totalUploadSize);
			Int32 attempts = 0;
			Int64 currentUploadSize = 0;

			// Write file content to ftp server
			Byte[] fileContent = new Byte[CST_FTP_CHUNK_SIZE_INT];
			using (Stream uploadStream = ftpClient.GetRequestStream())
			{
				using (FileStream fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// Each chunk is read, written, then counted, e.g. a 10000-byte file reports
					// 40, 81 and 100 percent.
					Int32 size = fileStream.Read(fileContent, 0, CST_FTP_CHUNK_SIZE_INT);
					while (size > 0)
					{
						try
						{
							// Returning here leaves both using blocks, which closes the streams,
							// and skips GetResponse, so the upload is never completed on the
							// server.
							if (bgWorker.CancellationPending)
							{
								// Thread cancelled
								return FileUploadResult.CANCELLED;
							}

							// File chunk uploaded
							uploadStream.Write(fileContent, 0, size);
							currentUploadSize += size;

							bgWorker.ReportProgress(
								(Int32)((Decimal)currentUploadSize / totalUploadSize * 100),
								new ProgressReport(ProgressType.BYTES, String.Format("{0} / {1}", GetFileSize(currentUploadSize), totalUploadSizeBuf)));
						}
						catch (Exception ex)
						{
							MessageBox.Show("Exception: " + ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

							// Let's try again
							if (attempts++ < CST_FTP_MAX_RETRIES_INT)
							{
								fileStream.Position -= size;
							}
							else
							{
								return FileUploadResult.ERROR;
							}
						}

						// Move on to the next chunk
						size = fileStream.Read(fileContent, 0, CST_FTP_CHUNK_SIZE_INT);
					}

					// End of file reached
					bgWorker.ReportProgress(100, new ProgressReport(ProgressType.BYTES, String.Format("{0} / {1}", totalUploadSizeBuf, totalUploadSizeBuf)));
				}
			}

			// Close the connection (the file has been successfully sent)
			FtpWebResponse response = (FtpWebResponse)ftpClient.GetResponse();
			response.Close();
			return FileUploadResult.OK;
		}

		/// <summary>
		/// FILE reports drive the overall bar and file counter, while BYTES reports drive the
		/// per-file bar and size text.
		/// </summary>
		private void m_bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ProgressReport report = e.UserState as ProgressReport;
			if (ProgressType.FILE == report.Type)
			{
				m_transferForm.FilesUploaded = report.Text;
				m_transferForm.OverallProgress = e.ProgressPercentage;
			}
			else
			{
				m_transferForm.BytesUploaded = report.Text;
				m_transferForm.FileProgress = e.ProgressPercentage;
			}
		}

		private void m_bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Only the error branch and the normal branch hide the window here; on cancel it was
			// already hidden by CancelUpload.
			if (e.Error != null)
			{
				HideUploadProgress();
				MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (e.Cancelled)
			{
				MessageBox.Show("Not all files were sent!", "Operation cancelled", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			else
			{
				Object[] result = e.Result as Object[];
				int numSuccessfulFiles = Convert.ToInt32(result[0]);

				HideUploadProgress();
				// Compares against every selected file, so a file that vanished before upload
				// counts as not sent, e.g. 2 of 3.
				int fileCount = m_logFiles.Length;

				if (numSuccessfulFiles == fileCount)
				{
					MessageBox.Show("Log file(s) sent!", "Operation successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (numSuccessfulFiles > 0)
				{
					MessageBox.Show(String.Format("{0} file(s) out of {1} were sent!", numSuccessfulFiles, fileCount), "Operation done", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					MessageBox.Show("No file was sent!", "Operation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			// Clears the selection so the next Send needs a fresh choice, and re-enables the main
			// window.
			m_lbxLogFiles.SelectedIndex = -1;
			UnlockUI();
		}

		private enum FileUploadResult { OK, ERROR, CANCELLED };

		#endregion Background worker

		#endregion Upload

		#region Local file saving

		/// <summary>
		/// Compresses each selected file next to the original, then moves each archive to the
		/// desktop under its bare file name and shows one summary. Unlike the upload path,
		/// existence is not checked first, so a missing file simply fails to compress.
		/// </summary>
		private void MoveLogFilesToDesktop()
		{
			LockUI();

			String[] gzipFiles = new String[m_lbxLogFiles.SelectedIndices.Count];
			int index = 0;

			// Compress the selected files
			String gzipPath;
			foreach (LogFile item in m_lbxLogFiles.SelectedItems)
			{
				gzipPath = String.Format("{0}.gz", InsertEmail(item.FullPath, Email));
				if (GZipFile(item.FullPath, gzipPath))
				{
					gzipFiles[index++] = gzipPath;
				}
				else
				{
					MessageBox.Show(String.Format("Unable to compress \"{0}\"...", item.Filename), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

			Regex regex = new Regex(@"[\\/](?<filename>.+\.log\.gz)$", RegexOptions.IgnoreCase);
			Match match;
			String destFilePath;

			string myDesktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
			int successCnt = 0;
			string msgError = null;
			string[] movedFiles = new String[gzipFiles.Length];

			foreach (String gzipFile in gzipFiles)
			{
				if (gzipFile != null)
				{
					// Retrieve the file name
					match = regex.Match(gzipFile);

					if (match.Success)
					{
						try
						{
							destFilePath = Path.Combine(myDesktopPath, match.Groups["filename"].Value);

							// Move the file to the desktop
							if (File.Exists(destFilePath))
							{
								// File.Move throws if the destination exists, so an earlier
								// archive with the same name is replaced.
								File.Delete(destFilePath);
							}

							File.Move(gzipFile, destFilePath);

							// successCnt both counts moves and indexes the next free slot, so only
							// the first successCnt entries are listed.
							movedFiles[successCnt++] = match.Groups["filename"].Value;
						}
						catch (Exception ex)
						{
							// Error
							msgError += ex.Message + "\n";
						}
					}
				}
			}

			// Inform the user
			String msg = "The following log files were compressed and moved to your desktop:\n\n";
			for (int i = 0; i < successCnt; i++)
			{
				msg += movedFiles[i] + "\n";
			}

			if (!String.IsNullOrEmpty(msgError))
			{
				// Every error, then the files that did reach the desktop.
				MessageBox.Show((successCnt > 0) ? msgError + "\n" + msg : msgError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				MessageBox.Show(msg, "Operation successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			// Refresh the view
			m_lbxLogFiles.SelectedIndex = -1;
			UnlockUI();
		}

		private String InsertEmail(String fullPath, String email)
		{
			return fullPath.Insert(fullPath.Length - 4, "_" + email);
		}

		#endregion Local file saving

		#region GZip file

		/// <summary>
		/// Reads the whole source into memory, then writes it through a GZipStream to dst,
		/// replacing any existing file. Any exception returns false instead of propagating.
		/// </summary>
		private Boolean GZipFile(String src, String dst)
		{
			FileStream fileStream = null;

			try
			{
				fileStream = new FileStream(src, FileMode.Open);
				Byte[] origBytes = new Byte[fileStream.Length];
				fileStream.Read(origBytes, 0, Convert.ToInt32(fileStream.Length));
				fileStream.Close();

				fileStream = new FileStream(dst, FileMode.Create);
				// leaveOpen is false, so closing gzip also closes the destination FileStream.
				GZipStream gzip = new GZipStream(fileStream, CompressionMode.Compress, false);
				gzip.Write(origBytes, 0, origBytes.Length);
				gzip.Close();

				return true;
			}
			catch (Exception)
			{
				return false;
			}
			finally
			{
				if (fileStream != null)
				{
					// Closes the stream that was open when an exception was thrown.
					fileStream.Close();
				}
			}
		}

		#endregion GZip file

		/// <summary>
		/// Formats a byte count with binary units, e.g. 2048 -&gt; "2 Kb", 3145728 -&gt; "3.00 Mb".
		/// Exactly 1048576 is not greater than 1024*1024, so it shows as "1024 Kb".
		/// </summary>
		private static String GetFileSize(Int64 numBytes)
		{
			String retorno = "";

			if (numBytes > 1024 * 1024 * 1024)
			{
				retorno = String.Format("{0:0.00} Gb", ((Double)numBytes / (1024 * 1024 * 1024)));
			}
			else if (numBytes > 1024 * 1024)
			{
				retorno = String.Format("{0:0.00} Mb", ((Double)numBytes / (1024 * 1024)));
			}
			else
			{
				retorno = String.Format("{0:0} Kb", ((Double)numBytes / 1024));
			}

			// Values under half a kilobyte round to "0 Kb" and are shown as "1 Kb" instead, e.g.
			// 300 bytes.
			if (retorno == "0 Kb")
			{
				retorno = "1 Kb";
			}

			return retorno;
		}

		#region UI manipulations

		private void ShowUploadProgress()
		{
			m_transferForm.FileProgress = 0;
			m_transferForm.OverallProgress = 0;
			m_transferForm.FilesUploaded = "";
			m_transferForm.BytesUploaded = "";

			// Shown as owned by this form and then centred over it, which needs the form's size
			// after Show.
			m_transferForm.Show(this);

			m_transferForm.Top = this.Top + (this.Height - m_transferForm.Height) / 2;
			m_transferForm.Left = this.Left + (this.Width - m_transferForm.Width) / 2;
		}

		private void HideUploadProgress()
		{
			m_transferForm.Hide();
		}

		private void LockUI()
		{
			// Disabling the form disables every control on it, including Quit, until UnlockUI
			// runs.
			Enabled = false;
		}

		private void UnlockUI()
		{
			Enabled = true;
		}

		#endregion UI manipulations
	}
}
