// Stand-in for the instrument SDK's UnableToOpenIppConnectionException: the port could not be
// opened or the instrument did not answer on it.
using System;

namespace Ion.Sdk.Ici.Communication
{
    public class UnableToOpenIppConnectionException : Exception
    {
        public UnableToOpenIppConnectionException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
