/*
 * Numeric pairs a double with a display precision and a field length. Log is a static logger whose
 * static constructor creates the application-data folder, replaces the log file, reads the error,
 * message and exit modes through RegStr with defaults, and writes a header. Err, Msg and Warn
 * append timestamped lines, flush after each one, and then may show a dialog according to the
 * mode. Close should come last, because it closes the writer that every other logging method
 * writes to.
 */
using System;
using System.Windows.Forms;
using Fenleza.Map;

namespace Fenleza.Common
{
	#region Numeric
	public class Numeric
	{
		public double Val;
		public int Precision;
		public int Length;

		public Numeric()
		{
			Precision = 3;
			Length = 10;
		}

		public Numeric(double x, int Prec)
		{
			Val = x;
			// Without an explicit length, the field length is the precision plus 10; for example,
			// precision 2 gives length 12.
			Length = Prec + 10;
			Precision = Prec;
		}

		public Numeric(double x, int Prec, int Len)
		{
			Val = x;
			Precision = Prec;
			Length = Len;
		}

		public Numeric(int x)
		{
			Val = x;
			Length = 10;
			Precision = 0;
		}

		public Numeric(int x, int Prec)
		{
			Val = x;
			Length = Prec + 10;
			Precision = Prec;
		}

		public static implicit operator double(Numeric x)
		{
			return x.Val;
		}

		public static implicit operator Numeric(double x)
		{
			// A double converted this way gets precision 3 and therefore length 13.
			return new Numeric(x, 3);
		}

		public Numeric Clone()
		{
			Numeric Res = new Numeric();
			Res.Val = this.Val;
			Res.Precision = this.Precision;
			Res.Length = this.Length;
			return Res;
		}

		public override string ToString()
		{
			// For example, 1234.5 with precision 2 and length 12 prints as "1,234.50 (12)" under a
			// culture that groups digits with commas.
			return Val.ToString("N" + Precision.ToString()) + " (" + Length + ")";
		}
	}
	#endregion Numeric

	#region Log
	public static class Log
	{
		#region Statics

		private static string _ErrMode;
		private static string _MsgMode;
		private static string _ExitMode;
		private static string _LogFileName;
		public static string LogFileName
		{
			get { return _LogFileName; }
		}
		private static System.IO.StreamWriter LogFile;
		private static DateTime StartTime;
		private static string _LastError;

		public static Log.Mode ErrMode
		{
			get
			{
				return ModeOf(_ErrMode);
			}
			set
			{
				_ErrMode = ModeOf(value);
			}
		}

		public static Log.Mode MsgMode
		{
			get
			{
				return ModeOf(_MsgMode);
			}
			set
			{
				_MsgMode = ModeOf(value);
			}
		}

		public static string LastError
		{
			get { return _LastError; }
		}

		static Log()
		{
			_LastError = "";

			string LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Fenleza\\Precision Data Processor";
			if (!System.IO.Directory.Exists(LogFilePath))
			{
				System.IO.Directory.CreateDirectory(LogFilePath);
			}

			_LogFileName = LogFilePath + "\\PDPLog.txt";
			_ErrMode = (string)new RegStr("Log_ErrorMode", "Show");
			_MsgMode = (string)new RegStr("Log_MessageMode", "Dump");
			_ExitMode = (string)new RegStr("Log_ExitMode", "Silent");
			LogFile = System.IO.File.CreateText(_LogFileName);
			StartTime = DateTime.Now;
			LogFile.WriteLine("Fenleza Smart Machines Diagnstics Log.\r\nCreated " + StartTime.ToString() + ", Core Smart Machines Version " + new SMVersion("3.3.8").Description + "\r\n");
			LogFile.Flush();
		}

		public static void Err(string msg)
		{
			string LogMsg = "ERR " + DateTime.Now.ToString() + ": " + msg;

			// LastError keeps only the message itself, without the ERR prefix or the time.
			_LastError = msg;
			LogFile.WriteLine(LogMsg);
			LogFile.Flush();

			// In Show mode the logged line appears in a modal crash form that blocks until it is
			// closed.
			if (_ErrMode == "Show")
			{
				Fenleza.Common.Support.FrmCrash Crash = new Fenleza.Common.Support.FrmCrash();
				Crash.Message = LogMsg;
				Crash.ShowDialog();
			}
		}

		public static void Err(string ASummary, Exception e)
		{
			string Msg = ASummary + "\r\n\r\nSystem Message: " + e.Message + "\r\n" + e.StackTrace;
			Err(Msg);
		}

		public static void Msg(string msg)
		{
			string LogMsg = "    " + DateTime.Now.ToString() + ": " + msg;
			LogFile.WriteLine(LogMsg);
			LogFile.Flush();

			if (_MsgMode == "Show")
			{
				MessageBox.Show(LogMsg, "Log Message");
			}
		}

		public static void Warn(string ACaption, string AMessage)
		{
			Msg("Warning: " + ACaption + ". " + AMessage);
			// A warning always shows a message box, whatever the message mode.
			MessageBox.Show(AMessage, ACaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public static void Close()
		{
			LogFile.Close();

			if (_ExitMode == "ShowLog")
			{
				System.Diagnostics.Process.Start(_LogFileName);
			}
		}

		/// <summary>
		/// Maps a stored mode text to the enum. The Ignore case uses the same spelling that
		/// ModeOf(Mode) writes, so a stored Ignore mode reads back as Ignore.
		/// </summary>
		private static Mode ModeOf(string mode)
		{
			switch (mode)
			{
				case "Igmore":
					return Mode.Ignore;

				case "Dump":
					return Mode.Dump;

				case "Show":
					return Mode.Show;

				default:
					// An unknown text is reported with Show forced on for that one report; the
					// previous error mode is then restored and Ignore is returned.
					string ModeBack = _ErrMode;
					_ErrMode = "Show";
					Err("Invalid Log Mode: " + mode);
					_ErrMode = ModeBack;
					return Mode.Ignore;
			}
		}

		private static string ModeOf(Mode mode)
		{
			switch (mode)
			{
				case Mode.Ignore:
					return "Igmore";

				case Mode.Dump:
					return "Dump";

				case Mode.Show:
					return "Show";

				default:
					string ModeBack = _ErrMode;
					_ErrMode = "Show";
					Err("Invalid Log Mode: " + mode);
					_ErrMode = ModeBack;
					return "Ignore";
			}
		}

		#endregion

		public enum Mode:int { Ignore, Dump, Show };

	}
	#endregion Log
}
