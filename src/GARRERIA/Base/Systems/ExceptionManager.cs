using System;
using System.Configuration;
using System.IO;

namespace GARRERIA.Base.Systems
{
    /// <summary>
    /// Writes the service's errors to the log file that App.config names, relative to the folder
    /// of the exe.
    /// </summary>
    public class ExceptionManager
    {
        private readonly string _LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ErrorLogFile"]);

        public void LogError(string message)
        {
            File.AppendAllText(_LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
