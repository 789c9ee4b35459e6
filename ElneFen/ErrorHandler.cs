using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace ElneFen
{
	/// <summary>
	/// Classe mise à disposition
	/// permet de gérer les erreurs d'exception sur les windows event log.
	/// </summary>
	public abstract class ErrorHandler
	{
		const string TRACE_FILE = "ListError.txt";

		// Entries without a source of their own are written under the program's name.
		static EventLog m_MyEvent = new EventLog("Application", ".", Application.ProductName);

		/// <summary>
		/// Formatte l'erreur et l'écrit dans l'event log windows
		/// ET
		/// Ecrit l'event dans le log file TRACE_FILE
		/// </summary>
		/// <param name="Message">Message d'erreur à renvoyer</param>
		/// <param name="Type">Type de message (information,error...)</param>
		static void writeEvent(string Message, EventLogEntryType Type)
		{
			// A failure of the event log is caught here, and the message is still written to the
			// trace file afterwards.
			try
			{
				m_MyEvent.WriteEntry(Message, Type);
			}
			catch (System.Exception ex)
			{
				// write in LogFile: error to write in the windows event log
				writeEventInLogFile(ex.Message + "\r\n" + ex.StackTrace);
			}

			// write in LogFile: error previously displayed
			writeEventInLogFile(Message);
		}

		/// <summary>
		/// Formatte l'erreur et l'écrit dans l'event log windows
		/// ET
		/// Ecrit l'event dans le log file TRACE_FILE
		/// </summary>
		/// <param name="Source">Nom de l'application pour l'event log windows</param>
		/// <param name="Message">Message d'erreur à renvoyer</param>
		/// <param name="Type">Type de message (information,error...)</param>
		static void writeEvent(string Source, string Message, EventLogEntryType Type)
		{
			try
			{
				// Writing an entry can throw when the source is not registered or the process
				// lacks rights; the catch falls back to the file.
				EventLog.WriteEntry(Source, Message, Type);
			}
			catch (System.Exception ex)
			{
				// write in LogFile: error to write in the windows event log
				writeEventInLogFile(ex.Message + "\r\n" + ex.StackTrace);
			}

			// write in LogFile
			writeEventInLogFile(Message + "\r\n" + Source);
		}

		/// <summary>
		/// Write a case of event in log file
		/// </summary>
		/// <param name="Message"></param>
		static void writeEventInLogFile(string Message)
		{
			try
			{
				// Appends, so the file keeps growing across runs. If the folder does not exist the
				// write fails and is ignored silently.
				using (StreamWriter sw = new StreamWriter(Path.Combine(Locations.GetConfigurableSettingsFolderPath(), TRACE_FILE), true))
				{
					// Each entry is timestamp, message, then a separator line, which keeps
					// multi-line stack traces grouped together.
					sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
					sw.WriteLine(Message);
					sw.WriteLine("--------------------------------------------------------------------------------------------------------------");
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Méthode public permettant de gérer toutes les erreurs
		/// </summary>
		/// <param name="Message">Message de l'erreur pour l'event log. </param>
		/// <param name="Source">Nom de l'application pour l'event log windows</param>
		/// <param name="Ex">Exception contenant d'éventuelles précisions sur l'erreur</param>
		public static void LogErrorAndException(string Message, string Source, Exception Ex)
		{
			// Callers must not pass a null message or source; the string.Empty comparisons below
			// do not treat null as empty.
			string strTemp = Message;
			string strSource = Source;
			// Without an exception the entry is only a warning; an attached exception raises it to
			// an error.
			EventLogEntryType type = EventLogEntryType.Warning; // warning
			if (Ex != null)
			{
				if (strTemp != string.Empty)
					strTemp += "\n";
				// The exception text is appended to the caller's message, separated by a newline
				// only when a message exists.
				strTemp += Ex.Message + "\n" + Ex.StackTrace;
				// An event source is one name: the exception's source names the entry only when the
				// caller gave none.
				if (strSource == string.Empty)
					strSource += Ex.Source;

				type = EventLogEntryType.Error; //error
			}

			// An empty source selects the overload that does not take a source.
			if (strSource != string.Empty)
				writeEvent(strSource, strTemp, type);
			else
				writeEvent(strTemp, type);
		}
	}
}
