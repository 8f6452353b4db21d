// Stand-in for the instrument SDK's IppCommand: one command line to the instrument.
namespace Ion.Sdk.Ici.Communication.Ipp
{
    /// <summary>The reply a command expects when it succeeds.</summary>
    public enum IppCommandResultType
    {
        /// <summary>"OK", possibly followed by tagged values.</summary>
        Success
    }

    /// <summary>How a command's failure is answered.</summary>
    public enum IppCommandErrorType
    {
        /// <summary>"ERR" followed by the instrument's text.</summary>
        Standard
    }

    public class IppCommand
    {
        internal string Verb { get; }
        internal string Argument { get; }

        /// <summary>
        /// resultType and errorType have one kind each here (OK and ERR), so the command needs
        /// neither to read its reply.
        /// </summary>
        public IppCommand(string verb, string argument, IppCommandResultType resultType, IppCommandErrorType errorType)
        {
            this.Verb = verb;
            this.Argument = argument;
        }
    }
}
