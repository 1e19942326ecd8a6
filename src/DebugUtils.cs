/*
 * Logging helpers. Log, LogNormal and LogWarning compile away unless DISP_DEBUG_LOG is defined,
 * while LogError and Assert always run. LogDelay queues messages under a lock and replays them
 * through the outer methods when update is called. LogOutput turns Unity log callbacks into quoted
 * CSV lines and appends them to log.csv in the documents path when an error arrives, when the
 * buffer passes 1000 lines, or after 600 seconds of update time. Each nested class holds a static
 * instance that create sets and dest clears.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;


public class DebugUtils
{
	#region Debug Log & Assert

	/// <summary>
	/// Without DISP_DEBUG_LOG, calls are removed at compile time along with the evaluation of their
	/// arguments. Verbose messages are dropped even when the symbol is defined.
	/// </summary>
	[Conditional("DISP_DEBUG_LOG")]
	public static void Log( string log, eDebugLogLevel level = eDebugLogLevel.Default ) {
		if (level == eDebugLogLevel.Verbose)
			return;

		if (log != string.Empty)
			UnityEngine.Debug.Log( log );

		return;
	}

	[Conditional("DISP_DEBUG_LOG")]
	public static void LogNormal( string log ) {
		if (log != string.Empty)
			UnityEngine.Debug.Log( log );

		return;
	}

	[Conditional("DISP_DEBUG_LOG")]
	public static void LogWarning( string log ) {
		if (log != string.Empty)
			UnityEngine.Debug.LogWarning(log);

		return;
	}

	public static void LogError( string log ) {
		if (log != string.Empty)
			UnityEngine.Debug.LogError(log);

		return;
	}

	// リリース時も動作します
	public static void Assert( bool condition, string msg ) {
		if (!condition) {
			// Frame 1 is Assert's caller, so the file and line point at the failing call. They are
			// only filled in when debug symbols are available.
			StackFrame current = new StackFrame(1, true);
			string fname = current.GetFileName();
			int line = current.GetFileLineNumber();

			LogError("Assertion Failed!! " + msg + " - File: " + fname + " Line: " + line);
		}
	}

	#endregion

	// ゲーム内で使っているメモリを取得(MB)
	public static float getUsedMemoryMB() {
		// Bytes divided by 1024 twice, so 52428800 gives 50.0 MB.
		uint useMemory = UnityEngine.Profiler.usedHeapSize;
		float val = (useMemory/1024.0f)/1024.0f;
		
		return val;
	}
	
	
	
	
///遅延Debugログ出力クラス///
	/// <summary>
	/// 遅延Debugログ出力クラス
	/// LogError()の時点ではStackTraceを取得することができないので一旦キューイングして
	/// フレームの最後でログを吐く
	/// </summary>
	public class LogDelay
	{
		/// <summary>
		/// The log methods need create to have run first. Only update returns early when this is
		/// null.
		/// </summary>
		static LogDelay m_inst = null;
		List<LogString> m_listLog;

		struct LogString
		{
			public int    m_type; //ログの種類(0:log 1:warning 2:error)
			public string m_log;
		}

		private LogDelay()
		{
			m_listLog = new List<LogString>();
		}

		public static void create()
		{
			m_inst = new LogDelay();
		}

		public static void dest()
		{
			m_inst = null;
		}

		/// <summary>
		/// Plain wrappers. Unlike the Conditional methods they call, these can be used as
		/// delegates.
		/// </summary>
		public static void LogNormalFunc( string log ) {
			LogNormal( log );
		}

		public static void LogWarningFunc( string log ) {
			LogWarning( log );
		}

		public static void LogErrorFunc( string log ) {
			LogError( log );
		}

		[Conditional("DISP_DEBUG_LOG")]
		public static void LogNormal( string log ) {
			if (log != string.Empty) {
				lock (m_inst.m_listLog) {
					LogString clog;
					clog.m_type = 0;
					clog.m_log = log;
					m_inst.m_listLog.Add(clog);
				}
			}
		}

		[Conditional("DISP_DEBUG_LOG")]
		public static void LogWarning( string log ) {
			if (log != string.Empty) {
				lock (m_inst.m_listLog) {
					LogString clog;
					clog.m_type = 1;
					clog.m_log = log;
					m_inst.m_listLog.Add(clog);
				}
			}
		}

		public static void LogError( string log ) {
			if (log != string.Empty) {
				lock (m_inst.m_listLog) {
					// The stack trace is captured at enqueue time and appended to the message.
					string slog = StackTraceUtility.ExtractStackTrace();
					LogString clog;
					clog.m_type = 2;
					clog.m_log = log+"stack: "+slog;
					m_inst.m_listLog.Add(clog);
				}
			}
		}

		public static void update()
		{
			if( m_inst == null )return;

			lock (m_inst.m_listLog) {
				if (m_inst.m_listLog.Count > 0) {
					// Each entry is replayed by type through the outer DebugUtils methods, so
					// normal and warning entries still depend on DISP_DEBUG_LOG there. Unknown
					// types go to the normal log.
					m_inst.m_listLog.ForEach( (st_log) => {
						switch(st_log.m_type)
						{
							default:
							case 0: DebugUtils.LogNormal(st_log.m_log); break;
							case 1: DebugUtils.LogWarning(st_log.m_log); break;
							case 2: DebugUtils.LogError(st_log.m_log); break;
						}
					});

					// Cleared while the lock is still held, so no entry can be added between the
					// replay and the clear.
					m_inst.m_listLog.Clear();
				}
			}		
		}
	}

	///LogOutput///
	/// <summary>
	/// Log出力クラス
	/// Log出力のハンドリングを行い
	/// </summary>
	public class LogOutput
	{
		static LogOutput m_inst = null;
		List<string> m_listLog;
		/// <summary>
		/// Seconds of update time since the last flush. Every flashLogFile call resets it.
		/// </summary>
		volatile float m_timer;


		private LogOutput()
		{
			m_listLog = new List<string>();
			m_timer = 0.0f;
		}

		public static void create()
		{
			m_inst = new LogOutput();
		}

		public static void dest()
		{
			m_inst = null;
		}

		/// <summary>
		/// LogHandlerに設定して使うメソッド
		/// </summary>
		/// <param name='logString'>
		/// Log string.
		/// </param>
		/// <param name='stackTrace'>
		/// Stack trace.
		/// </param>
		/// <param name='type'>
		/// Type.
		/// </param>
		public static void pushLog( string logString , string stackTrace, LogType type )
		{
			// Each line is a quoted CSV record of time, type and message, with newlines turned
			// into spaces. Error, Assert and Exception also add the stack trace with newlines
			// shown as " : " and force a flush, as does a buffer above 1000 lines.
			bool doFlashFileFlag = false;
			lock( m_inst.m_listLog ){
			string dateTime = System.DateTime.Now.ToString();
			string resultString	=	logString.Replace("\r", " ");
			resultString		=	resultString.Replace("\n", " ");
			if( type == LogType.Error || type == LogType.Assert || type == LogType.Exception )
			{
				string resultStackTrace	=	stackTrace.Replace("\r", " : ");
				resultStackTrace		=	resultStackTrace.Replace("\n", " : ");
				string resultString2	=	"\"" + dateTime + "\", \"" + type.ToString() + "\", \"" + resultString + "\", \"" + resultStackTrace + "\"";
				m_inst.m_listLog.Add(resultString2);
				doFlashFileFlag = true;
			}
			else
			{
				string resultString2	=	"\"" + dateTime + "\", \"" + type.ToString() + "\", \"" + resultString + "\"";
				m_inst.m_listLog.Add(resultString2);
			}
			
			if( m_inst.m_listLog.Count > 1000 )doFlashFileFlag = true;
			}
			// The flush runs after the lock is released, since flashLogFile takes the same lock
			// itself.
			if( doFlashFileFlag == true )
			{
				flashLogFile();
			}
		}

		public static void update() // Updateに呼ぶメソッド
		{
			float deltaTime = UnityEngine.Time.deltaTime;
			m_inst.m_timer += deltaTime;

			float flashTime	=	600.0f;
			
			if( m_inst.m_timer > flashTime)
			{
				flashLogFile();
			}

		}

		public static void flashLogFile() // LogデータをPrivateDirectoryに吐くメソッド
		{
		
			// The timer resets even when the buffer is empty and nothing is written.
			m_inst.m_timer = 0.0f;
			
			lock( m_inst.m_listLog ){
			if (m_inst.m_listLog.Count <= 0)return;

			string path = FileLoader.GetDocumentsPath() + "/log.csv";
			// Appends to log.csv. The UTF-8 byte order mark is written only when the file is new.
			System.IO.StreamWriter sw = new System.IO.StreamWriter( path, true, new System.Text.UTF8Encoding(true) );
			m_inst.m_listLog.ForEach((log) => { sw.WriteLine(log); });
			sw.Close();
			
			m_inst.m_listLog.Clear();
			}
		}

	}
}
