/*
 * Appends timestamped INFO and ERROR entries to log.txt in the directory of the executing
 * assembly, opening and closing the file for each entry. Each write catches and discards its own
 * exceptions, so a logging failure never reaches the caller.
 */
using System;
using System.IO;
using System.Reflection;

namespace DISNet
{
    public static class Logger
    {
        /// <summary>
        /// The path is rebuilt on every access rather than cached.
        /// </summary>
        public static string LogFile
        {
            get
            {
                return Path.Combine(AssemblyDirectory(), "log.txt");
            }
        }

        /// <summary>
        /// CodeBase is a file URI, not a path; Uri.LocalPath turns it into a file system path so
        /// that Path.GetDirectoryName can take its directory.
        /// </summary>
        static String AssemblyDirectory()
        {
            string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
            Uri uri = new Uri(codeBase);
            string path = uri.LocalPath;
            return Path.GetDirectoryName(path);
        }

        private static Boolean CanWrite(String path)
        {
            return true;
        }

        /// <summary>
        /// Takes the last word after the last dot before the parameter list on the first stack trace
        /// line, so "at DISNet.Manager.GetTermInfo(MethodInfo m)" gives "GetTermInfo". A null trace
        /// throws here and the entry is silently dropped by the caller's catch.
        /// </summary>
        private static String ParseMethodName(String text)
        {
            string[] lines = text.Split(Environment.NewLine.ToCharArray());
            string[] words = lines[0].Split('(')[0].Split(".".ToCharArray());
            string[] subwords = words[words.Length - 1].Split(" ".ToCharArray());
            return subwords[subwords.Length - 1];
        }

        /// <summary>
        /// The entry is the short date, the long time, the "[INFO ]" tag and the text, for example
        /// "&lt;date&gt; &lt;time&gt; [INFO ] started". The file is opened in append mode and
        /// created if it does not exist.
        /// </summary>
        public static void LogInfo(String text)
        {
            if (!CanWrite(LogFile))
                return;
            try
            {
                using (System.IO.StreamWriter w = System.IO.File.AppendText(LogFile))
                {
                    String line = String.Format(
                        "{0} {1} [INFO ] {2}{3}",
                        DateTime.Now.ToShortDateString(),
                        DateTime.Now.ToLongTimeString(),
                        text,
                        Environment.NewLine);
                    w.Write(line);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the same layout as LogInfo with an "[ERROR]" tag. The text is written with
        /// WriteLine after an Environment.NewLine has already been appended to it.
        /// </summary>
        public static void LogError(String text)
        {
            if (!CanWrite(LogFile))
                return;
            try
            {
                using (System.IO.StreamWriter w = System.IO.File.AppendText(LogFile))
                {
                    String line = String.Format(
                        "{0} {1} [ERROR] {2}{3}",
                        DateTime.Now.ToShortDateString(),
                        DateTime.Now.ToLongTimeString(),
                        text,
                        Environment.NewLine);
                    w.WriteLine(line);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Puts the method name taken from the exception's stack trace in brackets before the
        /// message, for example "[GetTermInfo()] Unsupported parameter type". This overload is for
        /// exceptions that have been thrown; its callers in Manager pass preformatted strings
        /// instead.
        /// </summary>
        public static void LogError(Exception ex)
        {
            if (!CanWrite(LogFile))
                return;
            try
            {
                using (System.IO.StreamWriter w = System.IO.File.AppendText(LogFile))
                {
                    String methodName = ParseMethodName(ex.StackTrace);
                    String line = String.Format(
                        "{0} {1} [ERROR] [{2}()] {3}{4}",
                        DateTime.Now.ToShortDateString(),
                        DateTime.Now.ToLongTimeString(),
                        methodName,
                        ex.Message,
                        Environment.NewLine);
                    w.WriteLine(line);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
