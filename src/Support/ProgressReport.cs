using System;

namespace Support
{
	/// <summary>
	/// What the upload worker hands to ProgressChanged: whether the progress counts files or
	/// bytes, and the text to show for it.
	/// </summary>
	public class ProgressReport
	{
		private ProgressType m_type;
		private String m_text;

		public ProgressReport(ProgressType type, String text)
		{
			m_type = type;
			m_text = text;
		}

		public ProgressType Type
		{
			get { return m_type; }
		}

		public String Text
		{
			get { return m_text; }
		}
	}
}
