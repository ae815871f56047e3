using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    /// <summary>
    /// The machines of the new model; they are marked off in the database as the old model's are.
    /// </summary>
    public class Device_Remote_Connections_New : Device_Remote_Connections
    {
        public Device_Remote_Connections_New(GARRERIAMain GARRERIAMain) : base(GARRERIAMain)
        {
        }
    }
}
