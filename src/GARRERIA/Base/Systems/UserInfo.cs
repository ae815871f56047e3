namespace GARRERIA.Base.Systems
{
    /// <summary>
    /// The client the service runs on.
    /// </summary>
    public class UserInfo
    {
        public string ClientMachineName { get; set; }
        public string ClientIP { get; set; }
    }
}
