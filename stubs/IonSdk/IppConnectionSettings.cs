// Stand-in for the instrument SDK's IppConnectionSettings: timeouts and retries of a connection.
namespace Ion.Sdk.Ici.Communication
{
    public class IppConnectionSettings
    {
        /// <summary>Milliseconds to wait for the instrument's reply to a command.</summary>
        internal int ReadTimeout { get; }

        /// <summary>Milliseconds a write to the port may take.</summary>
        internal int WriteTimeout { get; }

        /// <summary>How many times a command is sent again when its reply does not come.</summary>
        internal int Retries { get; }

        public IppConnectionSettings(int readTimeout, int writeTimeout, int retries)
        {
            this.ReadTimeout = readTimeout;
            this.WriteTimeout = writeTimeout;
            this.Retries = retries;
        }
    }
}
