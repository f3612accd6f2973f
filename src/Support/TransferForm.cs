/*
 * Shows upload progress in a fixed dialog. Callers write two status texts and two bar values
 * through set-only properties, and Cancel, also bound to Escape by CancelButton, calls
 * CancelUpload on the owning MainForm.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace Support
{
	/// <summary>
	/// Upload progress window, shown modeless; its owner must be a MainForm.
	/// </summary>
	public class TransferForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label m_lblOverall;
		private System.Windows.Forms.Label m_lblFileUpload;
		private System.Windows.Forms.ProgressBar m_pgbOverall;
		private System.Windows.Forms.ProgressBar m_pgbFile;
		private System.Windows.Forms.Label m_lblFilesUploaded;
		private System.Windows.Forms.Label m_lblBytesUploaded;
		private System.Windows.Forms.Button m_btnCancel;

		public TransferForm()
		{
			//
			// Required for Windows Form Designer support
			//	
			InitializeComponent();
		}
		#region Public Properties
		/// <summary>
		/// These labels have AutoSize on and start at width zero, so they grow to fit whatever text
		/// is set.
		/// </summary>
		public string FilesUploaded {
			set { m_lblFilesUploaded.Text = value; }
		}
		public string BytesUploaded {
			set { m_lblBytesUploaded.Text = value; }
		}
		public int OverallProgress {
			// Only the upper end is clamped: with the default Maximum of 100, a value of 150 shows
			// as 100, while a value under Minimum still throws.
			set { m_pgbOverall.Value = Math.Min(m_pgbOverall.Maximum, value); }
		}
		public int FileProgress {
			set { m_pgbFile.Value = Math.Min(m_pgbFile.Maximum, value); }
		}
		#endregion
		#region Event Handler
		private void m_btnCancel_Click(object sender, System.EventArgs e) {
		    // The cast throws unless Owner is a MainForm, and a null Owner makes the next call
		    // throw.
		    MainForm owner = (MainForm)this.Owner;
		    owner.CancelUpload();
		}
		#endregion
		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only the designer's components are released here, and only when disposing; the base
			// call runs either way.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_lblOverall = new System.Windows.Forms.Label();
			this.m_lblFileUpload = new System.Windows.Forms.Label();
			this.m_pgbOverall = new System.Windows.Forms.ProgressBar();
			this.m_pgbFile = new System.Windows.Forms.ProgressBar();
			this.m_lblFilesUploaded = new System.Windows.Forms.Label();
			this.m_lblBytesUploaded = new System.Windows.Forms.Label();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_lblOverall
			// 
			this.m_lblOverall.AutoSize = true;
			this.m_lblOverall.Location = new System.Drawing.Point(12, 9);
			this.m_lblOverall.Name = "m_lblOverall";
			this.m_lblOverall.Size = new System.Drawing.Size(78, 13);
			this.m_lblOverall.TabIndex = 0;
			this.m_lblOverall.Text = "Overall upload:";
			this.m_lblOverall.UseWaitCursor = true;
			// 
			// m_lblFileUpload
			// 
			this.m_lblFileUpload.AutoSize = true;
			this.m_lblFileUpload.Location = new System.Drawing.Point(12, 52);
			this.m_lblFileUpload.Name = "m_lblFileUpload";
			this.m_lblFileUpload.Size = new System.Drawing.Size(61, 13);
			this.m_lblFileUpload.TabIndex = 3;
			this.m_lblFileUpload.Text = "File upload:";
			this.m_lblFileUpload.UseWaitCursor = true;
			// 
			// m_pgbOverall
			// 
			this.m_pgbOverall.Location = new System.Drawing.Point(12, 26);
			this.m_pgbOverall.Name = "m_pgbOverall";
			this.m_pgbOverall.Size = new System.Drawing.Size(250, 23);
			this.m_pgbOverall.TabIndex = 2;
			this.m_pgbOverall.UseWaitCursor = true;
			// 
			// m_pgbFile
			// 
			this.m_pgbFile.Location = new System.Drawing.Point(12, 68);
			this.m_pgbFile.Name = "m_pgbFile";
			this.m_pgbFile.Size = new System.Drawing.Size(250, 23);
			this.m_pgbFile.TabIndex = 5;
			this.m_pgbFile.UseWaitCursor = true;
			// 
			// m_lblFilesUploaded
			// 
			this.m_lblFilesUploaded.AutoSize = true;
			this.m_lblFilesUploaded.Location = new System.Drawing.Point(96, 9);
			this.m_lblFilesUploaded.Name = "m_lblFilesUploaded";
			this.m_lblFilesUploaded.Size = new System.Drawing.Size(0, 13);
			this.m_lblFilesUploaded.TabIndex = 1;
			// 
			// m_lblBytesUploaded
			// 
			this.m_lblBytesUploaded.AutoSize = true;
			this.m_lblBytesUploaded.Location = new System.Drawing.Point(79, 52);
			this.m_lblBytesUploaded.Name = "m_lblBytesUploaded";
			this.m_lblBytesUploaded.Size = new System.Drawing.Size(0, 13);
			this.m_lblBytesUploaded.TabIndex = 4;
			// 
			// m_btnCancel
			// 
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(187, 101);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btnCancel.TabIndex = 6;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.UseVisualStyleBackColor = true;
			this.m_btnCancel.Click += new System.EventHandler(this.m_btnCancel_Click);
			// 
			// TransferForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(274, 132);
			this.ControlBox = false;
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_lblBytesUploaded);
			this.Controls.Add(this.m_lblFilesUploaded);
			this.Controls.Add(this.m_pgbFile);
			this.Controls.Add(this.m_pgbOverall);
			this.Controls.Add(this.m_lblFileUpload);
			this.Controls.Add(this.m_lblOverall);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TransferForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Uploading files...";
			this.UseWaitCursor = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
