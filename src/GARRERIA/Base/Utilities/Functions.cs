using System;
using GARRERIA.Base.Systems;

namespace GARRERIA.Base.Utilities
{
    public static class Functions
    {
        /// <summary>
        /// The database server's current date and time, not this machine's clock.
        /// </summary>
        public static DateTime GetDateTimeServer(GARRERIAMain GARRERIAMain)
        {
            return Convert.ToDateTime(GARRERIAMain.ExecuteScalar("SELECT LOCALTIMESTAMP"));
        }
    }
}
