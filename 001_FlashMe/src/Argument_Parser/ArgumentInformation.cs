/*
 * Looks up command-line arguments by prefix: each query scans the stored array for the first entry
 * that starts with the given text, using ordinal comparison.
 */
using System;

namespace FlashMe.Argument_Parser
{
    public class ArgumentInformation
    {
        private string[] args;

        /// <summary>
        /// Only the first matching entry counts, so a repeated argument's later values are never
        /// seen.
        /// </summary>
        private bool TryGetArgumentString(string argument, out string argumentString)
        {
            bool retVal = false;
            argumentString = "";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith(argument, StringComparison.Ordinal))
                {
                    retVal = true;
                    argumentString = args[i];
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the text after the prefix, e.g. "-file=" against "-file=a.hex" gives "a.hex"; an
        /// entry equal to the prefix gives false with an empty value.
        /// </summary>
        public bool TryGetArgumentValue(string argument, out string value)
        {
            bool retVal = false;
            string argumentString = null;
            value = "";
            if (TryGetArgumentString(argument, out argumentString))
            {
                if (argument.Length == argumentString.Length)
                {
                    retVal = false;
                }
                else
                {
                    value = argumentString.Substring(argument.Length, argumentString.Length - argument.Length);
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// True when any entry starts with the text, so "-v" also matches "-verbose".
        /// </summary>
        public bool CheckArgumentExistance(string argument)
        {
            string argumentString = null;
            return TryGetArgumentString(argument, out argumentString);
        }

        public ArgumentInformation(string[] args)
        {
            this.args = args;
        }
    }
}
