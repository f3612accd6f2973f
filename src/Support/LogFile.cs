/*
 * Wraps a log file path; when it ends in a numeric name, the constructor reads the number as
 * seconds after 1 January 1970 to make a display date. The properties only return what the
 * constructor stored.
 */
using System;
using System.Text.RegularExpressions;

namespace Support {
	internal class LogFile {
		private string m_fullPath;
		private string m_filename;
		private string m_date;

		public LogFile(string path) {
			m_fullPath = path;

			// Needs a separator ("\" or "/"), then digits only, then ".log"; "C:\logs\86400.log"
			// and "logs/86400.log" give 86400.log.
			Regex logFileRegex = new Regex(@"[\\/](?<filename>(?<timestamp>\d+)\.log)$", RegexOptions.IgnoreCase);
			Match logFileMatch = logFileRegex.Match(m_fullPath);
			// Without a match, Filename and Date stay null and ToString shows only " ()".
			if (logFileMatch.Success) {
				m_filename = logFileMatch.Groups["filename"].Value;
				int timestamp = int.Parse(logFileMatch.Groups["timestamp"].Value);
                DateTime start = new DateTime(1970,1,1,0,0,0,0);
                // For 86400.log this adds one day, giving 2 January 1970 at midnight.
                start = start.AddSeconds(timestamp);
                m_date = start.ToString();
			}
		}

		public override string ToString() {
			return string.Format("{0} ({1})", this.Filename, this.Date);
		}
		public string FullPath {
			get { return m_fullPath; }
		}
		public string Filename {
			get { return m_filename; }
		}
		public string Date {
			get { return m_date; }
		}
	}
}
