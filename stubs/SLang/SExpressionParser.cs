// Stand-in for the outside SLang library's SExpressionParser: reads one condition such as
// (and (= STEP1 OK) (= (GET_CPU_ID) "LPC4357")).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SLang.Base;
using SLang.Environment;
using SLang.Values;

namespace SLang.Parsing
{
    public static class SExpressionParser
    {
        /// <summary>
        /// Reads one expression: "(f a b)" a call, "quoted text" an SString, a number an SNumber,
        /// any other word a symbol, replaced by what env binds to it now. Bad syntax or an unbound
        /// symbol throws FormatException naming it.
        /// </summary>
        public static ISObject Parse(string text, SEnvironment env)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            int position = 0;
            ISObject expression = ParseExpression(text, ref position, env);
            SkipWhiteSpace(text, ref position);
            if (position < text.Length)
            {
                throw Error(text, "unexpected '" + text[position] + "' after the expression");
            }
            return expression;
        }

        private static ISObject ParseExpression(string text, ref int position, SEnvironment env)
        {
            SkipWhiteSpace(text, ref position);
            if (position == text.Length)
            {
                throw Error(text, "an expression is missing");
            }

            char c = text[position];
            if (c == '(')
            {
                position++;
                List<ISObject> items = new List<ISObject>();
                while (true)
                {
                    SkipWhiteSpace(text, ref position);
                    if (position == text.Length)
                    {
                        throw Error(text, "')' is missing");
                    }
                    if (text[position] == ')')
                    {
                        position++;
                        break;
                    }
                    items.Add(ParseExpression(text, ref position, env));
                }
                if (items.Count == 0)
                {
                    throw Error(text, "'()' calls nothing");
                }
                return new SCall(items[0], items.Skip(1).ToArray());
            }
            if (c == ')')
            {
                throw Error(text, "unexpected ')'");
            }
            if (c == '"')
            {
                return new SString(ReadString(text, ref position));
            }

            int start = position;
            while (position < text.Length && !char.IsWhiteSpace(text[position])
                && text[position] != '(' && text[position] != ')' && text[position] != '"')
            {
                position++;
            }
            string word = text.Substring(start, position - start);

            double number;
            if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return new SNumber(number);
            }
            ISObject value;
            if (!env.TryLookup(word, out value))
            {
                throw Error(text, "unknown symbol '" + word + "'");
            }
            return value;
        }

        /// <summary>
        /// Reads "..." from position, where \" is a quote and \\ a backslash.
        /// </summary>
        private static string ReadString(string text, ref int position)
        {
            System.Text.StringBuilder value = new System.Text.StringBuilder();
            position++;
            while (position < text.Length && text[position] != '"')
            {
                if (text[position] == '\\' && position + 1 < text.Length)
                {
                    position++;
                }
                value.Append(text[position]);
                position++;
            }
            if (position == text.Length)
            {
                throw Error(text, "a closing '\"' is missing");
            }
            position++;
            return value.ToString();
        }

        private static void SkipWhiteSpace(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
        }

        private static FormatException Error(string text, string reason)
        {
            return new FormatException("Cannot parse \"" + text + "\": " + reason + ".");
        }
    }

    /// <summary>
    /// A parsed "(f a b)". Evaluating it evaluates the calls among f, a and b, then calls
    /// f.Evaluate with a and b; a symbol stays the object bound to it.
    /// </summary>
    internal class SCall : ISObject
    {
        private ISObject function;
        private ISObject[] arguments;

        public SCall(ISObject function, ISObject[] arguments)
        {
            this.function = function;
            this.arguments = arguments;
        }

        public ISObject Evaluate(IEnumerable<ISObject> ignored)
        {
            return Reduce(function).Evaluate(arguments.Select(Reduce).ToArray());
        }

        public bool ToBool()
        {
            return Evaluate(null).ToBool();
        }

        public string ToText()
        {
            return Evaluate(null).ToText();
        }

        public string CodeRepresentation
        {
            get
            {
                return "(" + string.Join(" ", new[] { function }.Concat(arguments).Select(o => o.CodeRepresentation)) + ")";
            }
        }

        private static ISObject Reduce(ISObject value)
        {
            return value is SCall ? value.Evaluate(null) : value;
        }
    }
}
