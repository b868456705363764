/*
 * Writes timestamped log lines to text files in a Config\Logs folder beside the running assembly,
 * through one lazily created instance. WriteLog joins time, caller member, the caller's line
 * number and text with " : ". It chooses a file on first use or once the current one is over the
 * size limit, then appends, holding a named mutex throughout and swallowing every exception.
 * GetLogFilePath creates the folder and builds the path through EnsureLongPath.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PstSplit.loggers
{
    public class CLogger
    {
        private String m_FilePath = "";
        private String m_FileName = "";
        private String CurrentFilePath = "";
        private Mutex m_objMutex;
        /// <summary>
        /// 10485760 bytes is 10 × 1024 × 1024. Size is checked before appending, so a file can pass
        /// this limit by the entry that crosses it.
        /// </summary>
        private int m_MaxFileSize = 10485760;
        private string m_JobId = "";
        private static CLogger m_object;

        private CLogger()
        {
            int a_iPId = Process.GetCurrentProcess().Id;
            // The mutex name carries the process ID, so it only orders threads within this
            // process.
            m_FileName = "Pprt" + a_iPId.ToString();
            m_objMutex = new Mutex(false, "SPST" + m_FileName);
        }

        public static CLogger GetObject()
        {
            if (m_object == null)
            {
                m_object = new CLogger();
            }
            return m_object;
        }

        public void WriteLog(string text, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string FunName = "")
        {
            try
            {
                m_objMutex.WaitOne();

                var CurrentDatetime = DateTime.Now.ToString("dd MM yy HH:mm:ss");

                string PstrText = string.Join(" : ", CurrentDatetime, FunName, lineNumber.ToString(), text);

                if (string.IsNullOrEmpty(CurrentFilePath))
                {
                    // m_FileName is the separator in this Join, so the name is the timestamp, then
                    // the Pprt text with the process ID, then .txt.
                    String filenameWithExt = string.Join(m_FileName, DateTime.Now.ToString("yyyyMMdd_HHmmss"), ".txt");

                    CurrentFilePath = GetLogFilePath(filenameWithExt);
                }

                FileInfo fileInfo = new FileInfo(CurrentFilePath);
                if (!File.Exists(CurrentFilePath))
                {
                    // Creates an empty file when one is missing and closes the stream at once, so
                    // the Length below can be read and the append can open the file.
                    File.Create(CurrentFilePath).Close();
                }

                if (fileInfo.Length > m_MaxFileSize)
                {
                    String filenameWithExt = string.Join(m_FileName, DateTime.Now.ToString("yyyyMMdd_HHmmss"), ".txt");

                    CurrentFilePath = GetLogFilePath(filenameWithExt);
                }

                // The newline goes before each entry, so a log file starts with an empty line.
                File.AppendAllText(CurrentFilePath, Environment.NewLine + PstrText);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    m_objMutex.ReleaseMutex();
                }
                catch (Exception)
                {
                }
            }
        }

        public static String GetLogFilePath(String FileNameWithExtAndWithoutDir)
        {
            String LstrLocalLogFilePath = "";
            try
            {
                String LstrApplicationPath = Assembly.GetExecutingAssembly().Location;
                String LstrApplicationDirectory = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(LstrApplicationPath)), "Config", "Logs");
                if (!Directory.Exists(LstrApplicationDirectory))
                {
                    Directory.CreateDirectory(LstrApplicationDirectory);
                }
                LstrLocalLogFilePath = EnsureLongPath(Path.Combine(LstrApplicationDirectory, FileNameWithExtAndWithoutDir));
            }
            catch (Exception e)
            {
                // On failure an empty string is returned. WriteLog's use of it throws and is
                // swallowed, and CurrentFilePath stays empty so the next call tries again.
                Console.WriteLine(e.Message);
            }

            return LstrLocalLogFilePath;
        }
        public static string EnsureLongPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return path;

            if (!Path.IsPathRooted(path))
                return path;

            var fullPath = Path.GetFullPath(path);

            // Prefix only paths at or beyond the classic length limit
            if (fullPath.Length >= 260 && !fullPath.StartsWith(@"\\?\"))
                return @"\\?\" + fullPath;

            // Example: a rooted path of 300 characters gets the \\?\ prefix, while one of 100
            // characters is only normalized.
            return fullPath;
        }
    }
}
