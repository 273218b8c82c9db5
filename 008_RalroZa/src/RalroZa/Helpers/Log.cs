/*
 * Writes timestamped log lines to rotating isolated-storage files named BAPLog followed by a
 * number, and keeps the current number in a LogFileNumber file. LogMessage appends to the current
 * file. Once that file passes 10240 bytes, it moves to the next number and deletes the file before
 * the current one, so at most the current and previous files survive, and ReadAllMessages returns
 * those two. The public logging calls compile away unless LOGGING is defined, and every member
 * except ReadAllMessages swallows exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace RalroZa.Helpers
{
    public class Log
    {
        private static readonly string FILENAME = "BAPLog";
        private static readonly string LOGFILENUMBER = "LogFileNumber";
        /// <summary>
        /// Serializes writes to the number file within this process; reads in GetLogFileNumber do
        /// not take it.
        /// </summary>
        private static Mutex mut = new Mutex();

        private Log()
        {
        }

        public static void SetLogFileNumber(int fileNumber)
        {
            mut.WaitOne();
            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The old file is deleted and recreated, so the number file holds one line
                    // with only the newest value.
                    if (storage.FileExists(LOGFILENUMBER))
                    {
                        storage.DeleteFile(LOGFILENUMBER);
                    }

                    using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(LOGFILENUMBER, FileMode.Create, FileAccess.ReadWrite, storage)))
                    {
                        writer.WriteLine(fileNumber);
                        writer.Close();
                    }
                }
            }
            catch (Exception)
            {
                //Log methods should ignore all exceptions that are thrown
            }
            // Released after the catch so that a swallowed exception never leaves the mutex held.
            mut.ReleaseMutex();
        }

        public static int GetLogFileNumber()
        {
            // Stays 1 when the number file is absent or cannot be read or parsed; an empty file
            // gives 0, since Convert.ToInt32 returns 0 for a null string.
            int fileNumber = 1;
            try
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!storage.FileExists(LOGFILENUMBER))
                    {
                        return fileNumber;
                    }

                    using (StreamReader reader = new StreamReader(new IsolatedStorageFileStream(LOGFILENUMBER, FileMode.Open, FileAccess.Read, storage)))
                    {
                        fileNumber = Convert.ToInt32(reader.ReadLine());
                        reader.Close();
                    }
                }
            }
            catch (Exception)
            {
            }

            return fileNumber;
        }

        /// <summary>
        /// Returns the current file's text followed by the file with the previous number, so the
        /// newer file comes first; for number 4 it reads BAPLog4, then BAPLog3. Storage errors here
        /// are not caught and reach the caller.
        /// </summary>
        public static string ReadAllMessages()
        {
            int fileNumber = GetLogFileNumber();
            StringBuilder logs = new StringBuilder();
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string fileName = FILENAME + fileNumber.ToString();
                string logData = string.Empty;

                if (storage.FileExists(fileName))
                {
                    using (IsolatedStorageFileStream fileStream = storage.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader reader = new StreamReader(fileStream))
                        {
                            logData = reader.ReadToEnd();
                        }
                    }

                    logs.Append(logData);
                    logData = string.Empty;
                }

                fileName = FILENAME + (fileNumber - 1).ToString();
                if (storage.FileExists(fileName))
                {
                    using (IsolatedStorageFileStream fileStream = storage.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader reader = new StreamReader(fileStream))
                        {
                            logData = reader.ReadToEnd();
                        }
                    }

                    logs.Append(logData);
                }
            }

            if (logs.Length > 0)
            {
                return logs.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Calls are removed at compile time unless the caller defines LOGGING; the caller-info
        /// attributes fill in the member name, path and line automatically.
        /// </summary>
        [Conditional("LOGGING")]
        public static void LogMethodCalled(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber]int sourceLineNumber = 0)
        {
            LogMessage(LogEnum.METHODCALLED, message, memberName, sourceFilePath, sourceLineNumber);
        }

        [Conditional("LOGGING")]
        public static void LogInfo(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber]int sourceLineNumber = 0)
        {
            LogMessage(LogEnum.INFO, message, memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Opens the current file in Append mode, which creates it if needed, and loops only to
        /// retry after a rotation.
        /// </summary>
        private static void LogMessage(LogEnum type, string logDetailMessage, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber]int sourceLineNumber = 0)
        {
            try
            {
                int fileNumber = GetLogFileNumber();
                while (true)
                {
                    using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        string fileName = FILENAME + fileNumber.ToString();
                        using (IsolatedStorageFileStream stream = storage.OpenFile(fileName, FileMode.Append, FileAccess.Write))
                        {
                            // Rotation example: with number 3 over 10240 bytes, previousFile is 2,
                            // the number becomes 4 and is saved, BAPLog2 is deleted, and the next
                            // pass writes to BAPLog4, leaving BAPLog3 and BAPLog4.
                            if (stream.Length > 10240)
                            {
                                int previousFile = fileNumber - 1;
                                fileNumber += 1;
                                // Numbers past 50000 wrap to 1, so the file names stay bounded.
                                if (fileNumber > 50000)
                                {
                                    fileNumber = 1;
                                }

                                SetLogFileNumber(fileNumber);

                                string previousFileName = FILENAME + previousFile.ToString();
                                if (storage.FileExists(previousFileName))
                                {
                                    storage.DeleteFile(previousFileName);
                                }

                                fileName = FILENAME + fileNumber.ToString();
                                // continue leaves the using blocks first, so the full file and the
                                // storage handle are disposed before the next pass opens the new
                                // file.
                                continue;

                            }
                            else
                            {
                                using (StreamWriter writer = new StreamWriter(stream))
                                {
                                    StringBuilder builder = new StringBuilder();
                                    builder.Append("FROM :");
                                    builder.Append(memberName);
                                    builder.Append(" LINE :");
                                    builder.Append(sourceLineNumber);
                                    // A finished line reads like "FROM :Play LINE :42LOG::INFO
                                    // Time : <now> Thread Id : 5 message", ending in CRLF.
                                    builder.Append(string.Format("LOG::{0} Time : {1} Thread Id : {2}", type, DateTime.Now.ToString(), Thread.CurrentThread.ManagedThreadId));

                                    // An empty message still ends the line with CRLF, so entries
                                    // stay one per line.
                                    if (!string.IsNullOrEmpty(logDetailMessage))
                                    {
                                        builder.Append(string.Format(" {0}\r\n", logDetailMessage));
                                    }
                                    else
                                    {
                                        builder.Append(string.Format("\r\n"));
                                    }

                                    writer.Write(builder.ToString());
                                    writer.Close();
                                    stream.Close();
                                }
                            }
                        }

                        // Reached only after a write, which ends the retry loop.
                        break;
                    }
                }
            }
            catch (Exception)
            {
                //Log methods should ignore all exceptions that are thrown
            }
        }
    }
}
