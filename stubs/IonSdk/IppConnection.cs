// Stand-in for the instrument SDK's IppConnection: numbered command lines to the instrument and
// their replies, over an open SerialIppLink.
using System;
using Ion.Sdk.Ici.Communication.Ipp;

namespace Ion.Sdk.Ici.Communication
{
    /// <summary>
    /// Wire format (this stand-in's own): the host sends "#&lt;n&gt; &lt;VERB&gt;[ &lt;argument&gt;]" and the
    /// instrument answers "#&lt;n&gt; OK[ &lt;tag&gt;=&lt;value&gt;...]" or "#&lt;n&gt; ERR &lt;text&gt;", one UTF-8 line
    /// each. A command sent again with the same number gets the same answer without being done
    /// twice, so a retry after a lost reply is safe; replies to older numbers are skipped.
    /// </summary>
    public class IppConnection
    {
        private readonly SerialIppLink link;
        private readonly IppConnectionSettings settings;
        private int number;

        internal IppConnection(SerialIppLink link, IppConnectionSettings settings)
        {
            this.link = link;
            this.settings = settings;
        }

        /// <summary>
        /// Sends the command and returns the reply without its number, or null once shouldCancel
        /// (polled while waiting, may be null) returns true. Throws TimeoutException when no reply
        /// comes after the retries.
        /// </summary>
        internal string Execute(string command, Func<bool> shouldCancel)
        {
            string prefix = "#" + (++this.number) + " ";

            for (int attempt = 0; attempt <= this.settings.Retries; attempt++)
            {
                this.link.WriteLine(prefix + command);

                DateTime deadline = DateTime.UtcNow.AddMilliseconds(this.settings.ReadTimeout);
                while (DateTime.UtcNow < deadline)
                {
                    if (shouldCancel != null && shouldCancel())
                        return null;

                    string line = this.link.ReadLine(100);
                    if (line != null && line.StartsWith(prefix))
                        return line.Substring(prefix.Length);
                }
            }

            throw new TimeoutException("The instrument did not answer '" + command + "'.");
        }
    }
}
