// Stand-in for the instrument SDK's InstrumentChannelCommunicationException: the channel to the
// instrument could not be used; InnerException tells why.
using System;

namespace Ion.Sdk.Ici
{
    public class InstrumentChannelCommunicationException : Exception
    {
        public InstrumentChannelCommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
