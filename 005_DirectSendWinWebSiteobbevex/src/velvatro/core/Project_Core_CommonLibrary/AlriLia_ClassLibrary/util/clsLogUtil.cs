/*
 * Writes diagnostics in two ways: ProcReturnInfo contents are appended to a daily text file, and
 * plain messages are written as error entries in the Windows Application event log. Both methods
 * swallow every exception, so a logging failure never reaches the caller.
 */
using System;
using System.IO;
using System.Text;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
	public class clsLogUtil
	{
		public static void WriteLog( ProcReturnInfo ProcReturn, string logFilePath )
		{
			try
			{
				string filePath = logFilePath;
				// A trailing backslash is added so the directory and file name can be joined by
				// simple concatenation.
				if( !filePath.EndsWith("\\") ) filePath += "\\";
				
				if( !Directory.Exists(filePath) )
				{
					Directory.CreateDirectory(filePath);
				}

				// One file per day, named from the current date as yyyyMMdd; later calls on the
				// same day append to it.
				string logFileName = "proc_log_" + DateTime.Now.ToString("yyyyMMdd") + ".log";

				if( !File.Exists(filePath + logFileName) )
				{
					File.Create(filePath + logFileName).Close();
				}
				
				StringBuilder sbLogMsg = new StringBuilder();

				sbLogMsg.Append("--" + DateTime.Now.ToString("yyyy.MM.dd HH:mm") + "--\r\n");
				sbLogMsg.Append("Result:" + ProcReturn.Result.ToString() + "\r\n");
				sbLogMsg.Append("IsError:" + ProcReturn.IsError.ToString() + "\r\n");
				sbLogMsg.Append("ReturnMessage:" + ProcReturn.ReturnMessage.Trim() + "\r\n");
				sbLogMsg.Append("ReturnValue:" + ProcReturn.ReturnValue.ToString() + "\r\n");
				sbLogMsg.Append("SqlQuery:" + ProcReturn.SqlQuery.Trim() + "\r\n");
				sbLogMsg.Append("SqlMessage:" + ProcReturn.SqlMessage.Trim() + "\r\n");
				sbLogMsg.Append("----------------------------------------\r\n");

				// Passing true appends to the file, and the text is written in the system default
				// encoding.
				FileLib.WriteTextFile( sbLogMsg.ToString(), filePath + logFileName, true, Encoding.Default );
			}
			catch{}
		}

		public static void WriteToEventLog( string logMsg )
		{
			try
			{
				System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog();

				// EventSource가 없으면 새로운 EventSource를 등록
				if (!System.Diagnostics.EventLog.SourceExists("AlriLiaAPI"))
				{
					System.Diagnostics.EventLog.CreateEventSource("AlriLiaAPI","Application");
				}
				
				eventLog.Source = "AlriLiaAPI";
				eventLog.WriteEntry( logMsg, System.Diagnostics.EventLogEntryType.Error );
				eventLog.Close();
			}
			catch{}
		}
	}
}
