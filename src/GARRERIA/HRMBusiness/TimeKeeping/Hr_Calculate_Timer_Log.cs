/*
 * Inserts one row into hr_calculate_timer_log per call, through GARRERIAMain.ExecuteNonQuery. The
 * instance method only forwards to the static one, using the GARRERIAMain given at construction.
 */
using System;
using GARRERIA.Base.Systems;
using Npgsql;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    /// <summary>
    /// Writes the rows of the timer log.
    /// </summary>
    public class Hr_Calculate_Timer_Log
    {
        private readonly GARRERIAMain _GARRERIAMain;

        public Hr_Calculate_Timer_Log(GARRERIAMain GARRERIAMain)
        {
            _GARRERIAMain = GARRERIAMain;
        }

        public bool Logging(DateTime startTime, DateTime endTime, string machineName, string ip, string serviceName, string action, string result, Service_Type serviceType)
        {
            // Callers that hold an instance need not pass GARRERIAMain again, and both paths run
            // the same INSERT.
            return Logging(_GARRERIAMain, startTime, endTime, machineName, ip, serviceName, action, result, serviceType);
        }

        /// <summary>
        /// Inserts one row and says whether it was written.
        /// </summary>
        public static bool Logging(GARRERIAMain GARRERIAMain, DateTime startTime, DateTime endTime, string machineName, string ip, string serviceName, string action, string result, Service_Type serviceType)
        {
            // True means exactly one row was affected. A database failure does not return false;
            // it surfaces as the GARRERIAException that Execute throws. service_type is stored as
            // the enum member's name, for example Get_Data_Log.
            return GARRERIAMain.ExecuteNonQuery(
                "INSERT INTO hr_calculate_timer_log (start_time, end_time, machine_name, ip, service_name, action, result, service_type) "
                + "VALUES (@start_time, @end_time, @machine_name, @ip, @service_name, @action, @result, @service_type)",
                new NpgsqlParameter("start_time", startTime),
                new NpgsqlParameter("end_time", endTime),
                new NpgsqlParameter("machine_name", machineName),
                new NpgsqlParameter("ip", ip),
                new NpgsqlParameter("service_name", serviceName),
                new NpgsqlParameter("action", action),
                new NpgsqlParameter("result", result),
                new NpgsqlParameter("service_type", serviceType.ToString())) == 1;
        }
    }
}
