// Stand-in for the instrument SDK's IppTools: a session with the instrument and its commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ion.Sdk.Ici;
using Ion.Sdk.Ici.Communication;
using Ion.Sdk.Ici.Communication.Ipp;

namespace Ion.Sdk.Ipp
{
    public static class IppTools
    {
        /// <summary>
        /// Opens the link, checks with a PING that the instrument answers (when checkInstrument),
        /// runs use on the connection and closes the link. A port that cannot be opened or an
        /// instrument that does not answer throws InstrumentChannelCommunicationException with an
        /// UnableToOpenIppConnectionException inside.
        /// </summary>
        public static T EstablishAndUseIppCommunication<T>(SerialIppLink link, IppConnectionSettings settings, Func<IppConnection, T> use, bool checkInstrument)
        {
            try
            {
                link.Open(settings.WriteTimeout);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                throw new InstrumentChannelCommunicationException("Unable to open the connection to the instrument.",
                    new UnableToOpenIppConnectionException(ex.Message, ex));
            }

            try
            {
                var connection = new IppConnection(link, settings);

                if (checkInstrument && SendCommand(connection, new IppCommand("PING", null, IppCommandResultType.Success, IppCommandErrorType.Standard), null).WasError)
                    throw new InstrumentChannelCommunicationException("The instrument does not answer.",
                        new UnableToOpenIppConnectionException("No answer to PING."));

                return use(connection);
            }
            finally
            {
                link.Close();
            }
        }

        /// <summary>
        /// Sends the command and waits for its reply (see IppConnection), polling shouldCancel (may
        /// be null). WasError when the instrument answers ERR or not at all; the value is the
        /// reply's tagged values.
        /// </summary>
        public static IppCommandResult<IEnumerable<TaggedValue>> SendCommand(IppConnection connection, IppCommand command, Func<bool> shouldCancel)
        {
            string reply;
            try
            {
                reply = connection.Execute(command.Argument == null ? command.Verb : command.Verb + " " + command.Argument, shouldCancel);
            }
            catch (TimeoutException)
            {
                return new IppCommandResult<IEnumerable<TaggedValue>>(false, true, null);
            }

            if (reply == null)
                return new IppCommandResult<IEnumerable<TaggedValue>>(true, false, null);

            string[] words = reply.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0] != "OK")
                return new IppCommandResult<IEnumerable<TaggedValue>>(false, true, null);

            var values = words.Skip(1).Select(word => word.Split(new[] { '=' }, 2))
                .Select(pair => new TaggedValue(pair[0], pair.Length > 1 ? pair[1] : "")).ToList();
            return new IppCommandResult<IEnumerable<TaggedValue>>(false, false, values);
        }

        /// <summary>Deletes the folder on the instrument with everything in it; a missing folder is no error.</summary>
        public static IppCommandResult<IEnumerable<TaggedValue>> DeleteDirectoryAll(IppConnection connection, string path, Func<bool> shouldCancel)
        {
            return SendCommand(connection, new IppCommand("RMDIR", path, IppCommandResultType.Success, IppCommandErrorType.Standard), shouldCancel);
        }
    }
}
