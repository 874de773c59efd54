/*
 * Appends timestamped lines to one log file per day, kept in a logs folder under the application
 * base directory. Info, Warn and Error differ only in the level tag they pass to WriteLog.
 */
using System;
using System.IO;

namespace Mouse_Firmware_Multiple_Update.Common
{
    public class LogUtil
    {

        public static void Info(string className,string info)
        {
            WriteLog("INFO", className, info);
        }


        public static void Warn(string className, string info)
        {
            WriteLog("WARN", className, info);
        }


        public static void Error(string className, string info)
        {
            WriteLog("ERROR", className, info);
        }



        private static void WriteLog(string infoLevel, string className, string info)
        {
            try
            {
                string folderPath = AppDomain.CurrentDomain.BaseDirectory + "\\logs\\";
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // The yyyyMMdd stamp in the name starts a new file each calendar day.
                string txtName = folderPath + "log_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
                if (!File.Exists(txtName))
                {
                    File.Create(txtName).Close();
                }

                // Each line reads "[ time ] className level message". The file is opened and
                // closed for every entry, and any failure drops the entry silently, so logging
                // never throws.
                string content = string.Format("[ {0} ] {1}  {2}  {3}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), className, infoLevel, info);
                StreamWriter write = File.AppendText(txtName);
                write.WriteLine(content);
                write.Flush();
                write.Close();
            }
            catch { }
        }
    }
}
