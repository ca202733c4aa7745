/*
 * Public entry point of the logger. Configuration methods are static and pass straight to
 * IxsaRixCore, while each instance holds only the logger name that its six log methods send with
 * each statement. A log call builds a dictionary of the message, caller file name, member name,
 * line number, thread id and, when the stack trace allows, the class name. It hands that
 * dictionary to the core method of the same level. setLogLevelAndActivateNetworkPersister turns a
 * level name into a level change plus switching the network persistor.
 */
using System;
using IxsaRix;
using IxsaRix.exception;
using IxsaRix.LogUtils;
using System.Collections.Generic;
using Logger.LogUtils;
using Logger.UserHelperClasses;
using System.IO;
using System.Runtime.CompilerServices;
using IxsaRix.Constants;
using static IxsaRix.Constants.Loglevel;
using IxsaRix.Core;

namespace Logger.Core
{
	/// <summary>
	/// Facade over IxsaRixCore that never lets an exception escape; every failure is caught and
	/// passed to LoggerUtils.log instead.
	/// </summary>
	public class LordevelNativeFacade
	{
		/// <summary>
		/// Kept private, so outside code can build an instance only with a name.
		/// </summary>
		private LordevelNativeFacade()
		{
		}

		/// <summary>
		/// The config goes through the static setConfig, so it is not tied to this instance;
		/// setConfig catches its own errors, so the constructor still completes with a bad config.
		/// </summary>
		public LordevelNativeFacade(string loggerName, LoggerConfig config = null)
		{
			try
			{
				this._loggerName = loggerName;
				if (config != null)
				{
					LordevelNativeFacade.setConfig(config);
				}
				LoggerUtils.log("Logger object created successfully");
			}
			catch (Exception ex)
			{
				LoggerUtils.log("Error in creating logger: " + ex.Message);
			}
		}

		public static void setConfig(LoggerConfig config)
		{
			try
			{
				if (config != null)
				{
					// The core config is set before the persistors, and setPersisterConfig catches
					// its own errors, so one failing persistor does not stop the rest of the loop.
					IxsaRixCore.setConfig(config);
					if (config.PersistorList != null)
					{
						foreach (IPersistor persisterConfig in config.PersistorList)
						{
							LordevelNativeFacade.setPersisterConfig(persisterConfig);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LoggerUtils.log("Error in setting config: " + ex.Message);
			}
		}

		public static void setPersisterConfig(IPersistor persisterConfig)
		{
			try
			{
				IxsaRixCore.setPersisterConfig(persisterConfig);
			}
			catch (Exception ex)
			{
				LoggerUtils.log("Error in setting persistor config: " + ex.Message);
			}
		}

		public static void activatePersistors(int persistorType)
		{
			try
			{
				IxsaRixCore.activatePersistor(persistorType);
			}
			catch (Exception ex)
			{
				LoggerUtils.log("Error in activating persistors: " + ex.Message);
			}
		}

		public static void deactivatePersistors(int persistorType)
		{
			try
			{
				IxsaRixCore.deactivatePersistor(persistorType);
			}
			catch (Exception ex)
			{
				LoggerUtils.log("Error in deactivating persistors: " + ex.Message);
			}
		}

		public static void setLogLevel(LogLevel logLevel)
		{
			try
			{
				IxsaRixCore.setLogLevel(logLevel);
				LoggerUtils.log("LogLevel set to " + logLevel);
			}
			catch (Exception ex)
			{
				LoggerUtils.log("Error in setting log level: " + ex.Message);
			}
		}

		public static int getLogLevel()
		{
			try
			{
				return IxsaRixCore.getLogLevel();
			}
			catch (Exception ex)
			{
				LoggerUtils.log("Error in getting log level: " + ex.Message);
			}
			// Reached only when the core call throws; the error is logged and 0 is returned.
			return 0;
		}

		public static void setLogLevelAndActivateNetworkPersister(string logLevel)
		{
			// Upper-casing lets "off" or "Off" take the OFF branch, and lets lower-case names
			// match upper-case LogLevel names such as NONE in Enum.Parse.
			logLevel = logLevel.ToUpper();
			int currentLogLevel = LordevelNativeFacade.getLogLevel();
			try
			{
				if (logLevel.Equals("OFF"))
				{
					// The network persistor is switched off together with the level for "OFF", and
					// switched on for any other level.
					LordevelNativeFacade.deactivatePersistors(LoggerConstants.NETWORK_LOG_PERSISTOR);
					LordevelNativeFacade.setLogLevel(LogLevel.NONE);
				}
				else
				{
					// A name that is not a LogLevel member makes Enum.Parse throw; the catch logs
					// it, and neither the level nor the persistor changes.
					LogLevel newLogLevel = (LogLevel)Enum.Parse(typeof(LogLevel), logLevel);
					// An unchanged level is not set again, which skips the "LogLevel set to"
					// console line; the persistor is activated either way.
					if (currentLogLevel != (int)newLogLevel)
					{
						LordevelNativeFacade.setLogLevel(newLogLevel);
					}
					LordevelNativeFacade.activatePersistors(LoggerConstants.NETWORK_LOG_PERSISTOR);
				}
			}
			catch (Exception ex)
			{
				LoggerUtils.log("Error in setting log level from server " + ex.Message);
			}
		}


		public static void flush()
		{
			try
			{
				IxsaRixCore.flush();
			}
			catch (Exception e)
			{
				LordevelNativeFacade.LogPersistException(e);
			}
		}

		/// <summary>
		/// filePath, memberName and lineNumber are filled at the call site, so callers pass only
		/// the statement; errors go to the console through LogPersistException.
		/// </summary>
		public void logTrace(string statement, [CallerFilePath] string filePath = null, [CallerMemberName] string memberName = null, [CallerLineNumber] int? lineNumber = default)
		{
			try
			{
				IxsaRixCore.logTrace(this._loggerName, LordevelNativeFacade.getDictionary(statement, filePath, memberName, lineNumber));
			}
			catch (Exception e)
			{
				LordevelNativeFacade.LogPersistException(e);
			}
		}

		public void logWarning(string statement, [CallerFilePath] string filePath = null, [CallerMemberName] string memberName = null, [CallerLineNumber] int? lineNumber = default)
		{
			try
			{
				IxsaRixCore.logWarning(this._loggerName, LordevelNativeFacade.getDictionary(statement, filePath, memberName, lineNumber));
			}
			catch (Exception e)
			{
				LordevelNativeFacade.LogPersistException(e);
			}
		}

		public void logError(string statement, [CallerFilePath] string filePath = null, [CallerMemberName] string memberName = null, [CallerLineNumber] int? lineNumber = default)
		{
			try
			{
				IxsaRixCore.logError(this._loggerName, LordevelNativeFacade.getDictionary(statement, filePath, memberName, lineNumber));
			}
			catch (Exception e)
			{
				LordevelNativeFacade.LogPersistException(e);
			}
		}

		public void logFatal(string statement, [CallerFilePath] string filePath = null, [CallerMemberName] string memberName = null, [CallerLineNumber] int? lineNumber = default)
		{
			try
			{
				IxsaRixCore.logFatal(this._loggerName, LordevelNativeFacade.getDictionary(statement, filePath, memberName, lineNumber));
			}
			catch (Exception e)
			{
				LordevelNativeFacade.LogPersistException(e);
			}
		}

		public void logDebug(string statement, [CallerFilePath] string filePath = null, [CallerMemberName] string memberName = null, [CallerLineNumber] int? lineNumber = default)
		{
			try
			{
				IxsaRixCore.logDebug(this._loggerName, LordevelNativeFacade.getDictionary(statement, filePath, memberName, lineNumber));
			}
			catch (Exception e)
			{
				LordevelNativeFacade.LogPersistException(e);
			}
		}

		public void logInfo(string statement, [CallerFilePath] string filePath = null, [CallerMemberName] string memberName = null, [CallerLineNumber] int? lineNumber = default)
		{
			try
			{
				IxsaRixCore.logInfo(this._loggerName, LordevelNativeFacade.getDictionary(statement, filePath, memberName, lineNumber));
			}
			catch (Exception e)
			{
				LordevelNativeFacade.LogPersistException(e);
			}
		}

		private static Dictionary<object, object> getDictionary(string statement, string filePath, string methodName, int? lineNo)
		{
			Dictionary<object, object> dictionary = new Dictionary<object, object>();
			DictionaryUtils.AddOrUpdateDictionary(dictionary, "message", statement);
			string[] frames = Environment.StackTrace.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			if (frames.Length > 4)
			{
				string[] frameParts = frames[4].Split(new string[]
				{
					"at ",
					" in ",
					":line"
				}, StringSplitOptions.RemoveEmptyEntries);
				if (frameParts.Length > 1)
				{
					// The text before the last dot is taken as the class, so "A.B.C.M()" gives
					// "A.B.C"; with no dot, or too few lines or pieces, no className entry is
					// added.
					int lastDot = frameParts[1].LastIndexOf('.');
					if (lastDot != -1)
					{
						DictionaryUtils.AddOrUpdateDictionary(dictionary, "className", frameParts[1].Substring(0, lastDot));
					}
				}
			}
			// Only the file name is kept: a path ending in \Views\Page.cs gives "Page.cs".
			DictionaryUtils.AddOrUpdateDictionary(dictionary, "fileName", Path.GetFileName(filePath));
			DictionaryUtils.AddOrUpdateDictionary(dictionary, "methodName", methodName);
			DictionaryUtils.AddOrUpdateDictionary(dictionary, "lineNo", lineNo);
			// getDictionary runs on the caller's thread, so this is the id of the thread that
			// logged.
			DictionaryUtils.AddOrUpdateDictionary(dictionary, "threadInfo", Environment.CurrentManagedThreadId);
			return dictionary;
		}

		private static void LogPersistException(Exception ex)
		{
			LoggerUtils.log("Error in persisiting: " + ex.Message);
		}

		private string _loggerName;
	}
}
