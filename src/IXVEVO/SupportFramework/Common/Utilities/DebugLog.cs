/*
 * Appends timestamped lines to DorroNo.log in the temp folder, each indented by four spaces per
 * level. IsDebug reads the switch once and keeps the answer for the life of the process;
 * LogDebugMessage does not check it, so callers do. A single lock orders both the level changes
 * and the file writes across threads.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Writes debug messages to a log file while the HPSATest Debug switch is on
    /// </summary>
    public static class DebugLog
    {
        /// <summary>
        /// How a message moves the indentation of the log
        /// </summary>
        public enum IndentType
        {
            None,
            NoChange,
            Indent,
            Unindent,
            Level0
        }

        private static readonly object _locker = new object();
        private static int _indentLevel = 0;
        /// <summary>
        /// Null until IsDebug first runs; a failed registry read sets it to false for good.
        /// </summary>
        private static bool? _isDebug;
        private static readonly string _logFilePath = Path.Combine(Path.GetTempPath(), "DorroNo.log");

        /// <summary>
        /// True when HPSATest's Debug value is 1 or True
        /// </summary>
        public static bool IsDebug
        {
            get
            {
                if (_isDebug == null)
                {
                    try
                    {
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\" + AppProperties.SharedCommon.Set64BitPath() + @"MellaDor\HPSATest"))
                        {
                            string debug = key == null ? string.Empty : Convert.ToString(key.GetValue("Debug", ""));
                            _isDebug = debug == "1" || string.Compare(debug, "True", true) == 0;
                        }
                    }
                    catch
                    {
                        _isDebug = false;
                    }
                }
                return _isDebug.Value;
            }
        }

        public static void LogDebugMessage(string message)
        {
            LogDebugMessage(message, IndentType.NoChange);
        }

        public static void LogDebugMessage(string message, IndentType indentType)
        {
            lock (_locker)
            {
                try
                {
                    // Unindent lowers the level before writing and Indent raises it after, so
                    // opening and closing messages line up. At level 1, an Indent message is
                    // written with 4 spaces and the lines after it with 8, until an Unindent
                    // message is written with 4 again. The level never drops below 0.
                    if (indentType == IndentType.Unindent && _indentLevel > 0)
                    {
                        _indentLevel--;
                    }
                    else if (indentType == IndentType.Level0)
                    {
                        _indentLevel = 0;
                    }

                    // None writes with no indent and leaves the level unchanged.
                    string indent = indentType == IndentType.None ? string.Empty : new string(' ', _indentLevel * 4);
                    File.AppendAllText(_logFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + indent + message + Environment.NewLine);

                    if (indentType == IndentType.Indent)
                    {
                        _indentLevel++;
                    }
                }
                catch
                {
                    // logging must never break the caller
                }
            }
        }
    }
}
