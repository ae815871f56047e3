using System;

namespace GARRERIA.Base.Systems
{
    /// <summary>
    /// Thrown when the database fails.
    /// </summary>
    public class GARRERIAException : Exception
    {
        public GARRERIAException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
