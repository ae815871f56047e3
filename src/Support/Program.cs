/*
 * Entry point that sizes the service array from the payload integer at offset 4, puts a
 * TimeGetDataLog at the index read from offset 8, and hands the array to ServiceBase.Run.
 */
using System.ServiceProcess;
using GARRERIA.HrmTimeGetDataLog;

namespace Support
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[EmbeddedData.ReadInt32(4)];
            ServicesToRun[EmbeddedData.ReadInt32(8)] = new TimeGetDataLog();
            ServiceBase.Run(ServicesToRun);
        }
    }
}
