/*
 * Collects Unity log messages into a local file and uploads log files to a TCP server.
 * UnitySendLogLogger subscribes to Application.logMessageReceived, wraps each message in a
 * LogMessage and appends its text through UnitySendLogSaver, whose file paths are static and
 * shared by every instance. UnitySendLogSaver keeps a current log and a previous log under a
 * "temp" subdirectory, and CopyCurrentLogToPreviousLog copies the current contents into the
 * previous file. UnitySendLogConnectionClient connects, writes a version line, one record per file
 * and an end marker, then reads a single reply line that GetResponse returns.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using ZALVETIA.Essentials;

namespace ZALVETIA.UnitySendLog
{
	/// <summary>
	/// Each SendLogString call sends one batch, and response holds that call's outcome until the
	/// next call replaces it.
	/// </summary>
	class UnitySendLogConnectionClient
	{
		public string serverPW = "";
		public string appName = "";
		private string response = "";
		/// <summary>
		/// Built with the parameterless constructor, so the paths it returns are whatever SetPaths
		/// or the path constructor last stored in the static fields.
		/// </summary>
		private UnitySendLogSaver usls = new UnitySendLogSaver();

		//The Connection between to Server
		public void SendLogString(UnitySendLogLogger logger, string Ip, string port, string Pw, string ApplicationName)
		{
			serverPW = Pw;
			appName = ApplicationName;
			try
			{
				using (TcpClient socketForServer = new TcpClient())
				{
					// int.Parse throws on a non-numeric port, and that exception lands in the
					// catch below.
					IAsyncResult result = socketForServer.BeginConnect(Ip, int.Parse(port), null, null);

					// Waits at most five seconds; false means the connect did not finish within
					// that time.
					bool success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5));
					response = "";
					//Server connection established
					if (success)
					{
						// 5 seconds
						socketForServer.ReceiveTimeout = 5000;
                        socketForServer.SendTimeout = 5000;
                        Debug.Log("UnitySendLog: Server connection established, connected=" + socketForServer.Connected);

						StreamWriter streamwriter = new StreamWriter(socketForServer.GetStream(), System.Text.Encoding.UTF8);
						streamwriter.AutoFlush = true;
                        string header;
						// The header is built before anything is written, so an exception from its
						// DNS lookups leaves the stream untouched and goes to the catch below.
						GetHeaderInfos(out header);

						// The server gets the version line, then one record per existing file,
						// then the end marker, and answers with one line.
						streamwriter.WriteLine(_unitySendLogConnectionClientHeaderVersion);

						// The previous log is sent first, then the current log, then the
						// additional files in list order.
						WriteFile(streamwriter, usls.GetOutputLog(), header);
						WriteFile(streamwriter, usls.GetTempLog(), header);

						for (int i = 0; i < SingletonMonoBehaviour<UnitySendLog>.Instance._additionalFilesToSend.Count; ++i)
						{
							UnitySendLog.SendLogFile f = SingletonMonoBehaviour<UnitySendLog>.Instance._additionalFilesToSend[i];
							// The header is prepended only when appendUTF8HeaderToFile is set, and
							// the prefix fills the record's third line.
							WriteFile(streamwriter, f.name, f.appendUTF8HeaderToFile ? header : null, f.serverFilenamePrefix);
						}

						streamwriter.WriteLine(MarkStreamEnd);

						StreamReader sr = new StreamReader(socketForServer.GetStream(), System.Text.Encoding.UTF8);					
						// Blocks for up to the five-second receive timeout and gives null if the
						// server closes without a reply.
						response = sr.ReadLine();

						streamwriter.Close();
						Debug.Log("UnitySendLog: Successfully sent log");
						sr.Close();

					}
					else //Server connection failure
					{
						response = "UnitySendLog: Server Connection Failure";
					}
						
					socketForServer.Close();
				}

			}
			catch (Exception e)
			{
				Debug.Log(e.ToString());
				// Every exception from connecting, building the header, sending or reading ends
				// with this same response text.
				response = "Invalid Password";
			}
				
		}

        /// <summary>
        /// Writes one five-line record: password, app name, prefix (empty when null), bare file
        /// name, then the content. A missing file is skipped with an error, so no partial record is
        /// written for it.
        /// </summary>
        void WriteFile(StreamWriter streamwriter, string fileName, string header = null, string prefix = null)
        {
			try
			{
				if (!File.Exists(fileName))
				{
					Debug.LogError("UnitySendLog: File does not exist: " + fileName);
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("UnitySendLog: Can not send file: " + fileName + " " + e.ToString());
				return;
			}

			streamwriter.WriteLine(serverPW);
			streamwriter.WriteLine(appName);
			streamwriter.WriteLine(prefix ?? "");
			streamwriter.WriteLine(Path.GetFileName(fileName));

			// Header bytes come first, then the file bytes, and both go out as one Base64 line so
			// line breaks inside the file cannot split the record; for example, 3 bytes of content
			// become 4 characters.
			List<byte> content = new List<byte>();
			if (!string.IsNullOrEmpty(header))
			{
				content.AddRange(System.Text.Encoding.UTF8.GetBytes(header));
			}

			content.AddRange(File.ReadAllBytes(fileName));

			streamwriter.WriteLine(System.Convert.ToBase64String(content.ToArray()));
		}

		private const string MarkStreamEnd = "HFrhpugwfvk<<lhkfbst498/idgfzu7ew&f00d89a7gfiazug7G&F/))==&FGD/D&G)=F=DF&G/dfsiege";

		public static string _unitySendLogConnectionClientHeaderVersion = "V2.0";

		DeviceType dt;
		string HostName;
		string IpAdresse;

		//get Header Infos like(appname, phone model) for log file
		void GetHeaderInfos(out string header)
		{
			// Nothing else assigns dt, so the header always reports Unknown.
			dt = DeviceType.Unknown;
			string language = Application.systemLanguage.ToString();

			try{
				HostName = Dns.GetHostName();
				IPHostEntry ipHost = Dns.GetHostEntry(HostName);
				// There is no catch here, so a lookup failure still runs the finally block and
				// then propagates to the caller.
				IpAdresse = ipHost.AddressList[0].ToString();
			}
			finally
			{
				// Runs even when a lookup throws, in which case IpAdresse keeps the value from an
				// earlier call, or null.
				header = "App Name: " + appName + "\r\n" + 		
					"Device Type: " + dt.ToString () + "\r\n" +
					"Device Model: " + SystemInfo.deviceModel.ToString () + "\r\n" +
					"Device Name: " + SystemInfo.deviceName + "\r\n" +
					"OS Version: " + SystemInfo.operatingSystem.ToString () + "\r\n" +
					"IP Address: " + IpAdresse + "\r\n" +
					"Language: " + language + "\r\n" +
					"----------------------------"+"\r\n";
			}

		}

        public string GetResponse()
        {
			return response;
        }
	}

	/// <summary>
	/// Each instance subscribes in its constructor and stays subscribed until UnregisterLogger is
	/// called, and logMessages grows with every message received.
	/// </summary>
	class UnitySendLogLogger
	{
		UnitySendLogSaver usls;

		public List<LogMessage> logMessages = new List<LogMessage>();
		public List<LogMessage> previousLogMessages = new List<LogMessage>();
		public UnitySendLogLogger()
		{
			RegisterLogger();
		}
		public UnitySendLogLogger(string path)
		{
			RegisterLogger();
			usls = new UnitySendLogSaver(path);
		}

		public void RegisterLogger()
		{
			// Registering twice would deliver each message to OnLog twice.
			Application.logMessageReceived += OnLog;
		}
		public void UnregisterLogger()
		{
			Application.logMessageReceived -= OnLog;
		}

		private void OnLog(string condition, string stackTrace, LogType type)
		{
			LogMessage lm = new LogMessage();
			lm.BuildLogMessage(condition, stackTrace, type);

			logMessages.Add(lm);
			// ToString formats the message by its type before the saver appends it to the current
			// log file.
			usls.WriteLogMessage(lm.ToString());
		}

		public string GetLog()
		{
			StringBuilder sb = new StringBuilder();
			foreach (LogMessage l in logMessages)
			{
				sb.Append(l.ToString());
			}
			return sb.ToString();
		}

		public void PreparePreviousLog()
		{
			List<string> s = new List<string>();
			// Every line of the previous file becomes its own Log entry with an empty stack trace,
			// so a multi-line message turns into several entries.
			s = UnitySendLogSaver.GetPreviousLog();
			for(int i = 0; i < s.Count; i++)
			{
				LogMessage lm = new LogMessage();
				lm.BuildLogMessage(s[i], "", LogType.Log);
				previousLogMessages.Add(lm);
			}
		}

		public struct LogMessage
		{
			private string _condition;
			private string _stackTrace;

			public LogType type;
			public float lableHeight;
			public float lablePos;
			public string _message;


			public void BuildLogMessage(string condition, string stackTrace, LogType type)
			{
				this._condition = condition;
				this._stackTrace = stackTrace;
				this.type = type;
			}

			/// <summary>
			/// A type not listed keeps the previous _message, which is null for a fresh struct.
			/// </summary>
			public void PrepareMessage()
			{
				switch (type)
				{
				case LogType.Assert:
					_message = "Assert: " + _condition;
					break;
				case LogType.Error:
					// Error, Exception and Warning append the stack trace; Assert and Log do not.
					_message = "Error: " + _condition + "\r\nStacktrace:\r\n" + _stackTrace;
					break;
				case LogType.Exception:
					_message = "Exception: " + _condition + "\r\nStacktrace:\r\n" + _stackTrace;
					break;
				case LogType.Log:
					_message = _condition;
					break;
				case LogType.Warning:
					_message = "Warning: " + _condition + "\r\nStacktrace:\r\n" + _stackTrace;
					break;
				default:
					break;
				}
			}

			public override string ToString()
			{
				PrepareMessage();
				return _message;
			}

			public void SetHeight(float h)
			{
				lableHeight = h;
			}
			public void SetLablePos(float p)
			{
				lablePos = p;
			}
		}
	}

	class UnitySendLogSaver
	{
		private const string subDirectory = "temp";

		/// <summary>
		/// These static fields are shared by all instances, and both the path constructor and
		/// SetPaths overwrite them.
		/// </summary>
		private static string _persistentPath = "";
		private static string _previousLogFileName = "";
		private static string _currentLogFileName = "";
		/// <summary>
		/// Starts false, so the first write in the process replaces the file's old content and
		/// later writes append to it.
		/// </summary>
		private static bool _currentLogFileResetForUse = false;

		private static bool	dontWriteToFile = false;

		public UnitySendLogSaver() { }
		public UnitySendLogSaver(string s) 
		{ 
			_persistentPath = s;
			_previousLogFileName = _persistentPath + "/" + subDirectory + "/Previous_Output_Log.txt";
			_currentLogFileName = _persistentPath + "/" + subDirectory + "/Current_Output_Log.txt";
		}

		public static void SetPaths(string s)
		{
			_persistentPath = s;
			_previousLogFileName = _persistentPath + "/" + subDirectory + "/Previous_Output_Log.txt";
			_currentLogFileName = _persistentPath + "/" + subDirectory + "/Current_Output_Log.txt";
		}

		public void WriteLogMessage(string logMessage)
		{
			if (dontWriteToFile)
				return;

			try 
			{
				if (!_currentLogFileResetForUse)
				{
					using (MemoryStream memoryStream = new MemoryStream())
					{
						using (StreamWriter streamwriter = new StreamWriter(memoryStream, System.Text.Encoding.UTF8))
						{
							streamwriter.WriteLine(logMessage);
							streamwriter.Flush();

							// Replaces whatever the current log held, for example from an earlier
							// run.
							File.WriteAllBytes(_currentLogFileName, memoryStream.ToArray());

							_currentLogFileResetForUse = true;
						}
					}
				}
				else
				{
					using (StreamWriter streamwriter = new StreamWriter(_currentLogFileName, true, System.Text.Encoding.UTF8))
					{
						streamwriter.WriteLine(logMessage);
					}
				}
			}
			catch (Exception ex) 
			{	
				// The flag is raised around LogWarning so the warning, which comes back through
				// the log callback, is not written to the file whose write just failed.
				dontWriteToFile = true;
				Debug.LogWarning(ex);
				dontWriteToFile = false;
			}
			

		}

		public static void CopyCurrentLogToPreviousLog()
		{
			if (dontWriteToFile)
				return;

			try 
			{
				// In the shown code the temp directory is created only here, so writes made before
				// this call throw when it is missing and are caught.
				if(!Directory.Exists(_persistentPath + "/" + subDirectory))
				{
					Directory.CreateDirectory(_persistentPath + "/" + subDirectory);
				}

				if(!File.Exists(_previousLogFileName))
				{
					File.WriteAllText(_previousLogFileName, "");
				}					

				if (File.Exists(_currentLogFileName))
				{
					File.WriteAllBytes(_previousLogFileName, File.ReadAllBytes(_currentLogFileName));
				}
				else
				{
					// Creates an empty current log when there is none, so later appends and
					// uploads find a file.
					File.WriteAllText(_currentLogFileName, "");
				}
			}
			catch (Exception ex) 
			{
				dontWriteToFile = true;
				Debug.LogWarning(ex);
				dontWriteToFile = false;
			}

		}

		public string GetOutputLog()
		{
			return _previousLogFileName;
		}
		public string GetTempLog()
		{
			return _currentLogFileName;
		}

		public static List<string> GetPreviousLog()
		{
			List<string> un = new List<string>();
			// Reads the whole file at once; File.ReadAllBytes throws if the previous log is
			// missing, and nothing here catches it.
			using (StreamReader streamReader = new StreamReader(new MemoryStream(File.ReadAllBytes(_previousLogFileName)), System.Text.Encoding.UTF8))
			{
				while (!streamReader.EndOfStream) {
					un.Add(streamReader.ReadLine());
				}
			}
			return un;
		}
	}
}
