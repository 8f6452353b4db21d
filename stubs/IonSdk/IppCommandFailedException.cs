// Stand-in for the instrument SDK's failed-command result as an exception: thrown where a command
// cannot report its failure through an IppCommandResult (a file stream to the instrument).
using System;

namespace Ion.Sdk.Ici.Communication.Result
{
    public class IppCommandFailedException : Exception
    {
        public IppCommandFailedException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
