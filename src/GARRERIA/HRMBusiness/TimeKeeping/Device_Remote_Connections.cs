using GARRERIA.Base.Systems;
using Npgsql;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    /// <summary>
    /// The time-attendance machines of the old model, as the database records them. No machine is
    /// contacted.
    /// </summary>
    public class Device_Remote_Connections
    {
        private readonly GARRERIAMain _GARRERIAMain;
        public Hr_Calculate_Timer_Log mHr_Calculate_Timer_Log;

        public Device_Remote_Connections(GARRERIAMain GARRERIAMain)
        {
            _GARRERIAMain = GARRERIAMain;
            mHr_Calculate_Timer_Log = new Hr_Calculate_Timer_Log(GARRERIAMain);
        }

        /// <summary>
        /// Sets every machine's status to off.
        /// </summary>
        public void UpdateStatusOfMachine_Off_OnStop()
        {
            _GARRERIAMain.ExecuteNonQuery("UPDATE hr_machine SET status = @status", new NpgsqlParameter("status", false));
        }
    }
}
