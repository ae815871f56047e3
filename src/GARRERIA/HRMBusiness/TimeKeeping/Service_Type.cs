namespace GARRERIA.HRMBusiness.TimeKeeping
{
    /// <summary>
    /// The service that wrote a timer-log row.
    /// </summary>
    public enum Service_Type
    {
        Get_Data_Log
    }
}
