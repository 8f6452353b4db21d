// Stand-in for the outside SLang library's built-in symbols: true, false, =, !=, <, >, and, or, not.
using System;
using System.Collections.Generic;
using System.Linq;
using SLang.Base;
using SLang.Values;

namespace SLang.Environment
{
    /// <summary>
    /// The constants true and false; calling one gives itself, so "(true)" and "true" agree.
    /// </summary>
    internal class SBoolean : ISObject
    {
        public static readonly SBoolean True = new SBoolean(true);
        public static readonly SBoolean False = new SBoolean(false);

        private bool value;

        private SBoolean(bool value)
        {
            this.value = value;
        }

        public static SBoolean From(bool value)
        {
            return value ? True : False;
        }

        public bool ToBool()
        {
            return value;
        }

        public string ToText()
        {
            return value ? "true" : "false";
        }

        public string CodeRepresentation
        {
            get { return ToText(); }
        }

        public ISObject Evaluate(IEnumerable<ISObject> arguments)
        {
            return this;
        }
    }

    /// <summary>
    /// A built-in function; a wrong number of arguments throws naming the function.
    /// </summary>
    internal class SFunction : ISObject
    {
        private string name;
        private int arity;
        private Func<ISObject[], bool> body;

        /// <param name="arity">The number of arguments, or -1 for any number.</param>
        public SFunction(string name, int arity, Func<ISObject[], bool> body)
        {
            this.name = name;
            this.arity = arity;
            this.body = body;
        }

        public bool ToBool()
        {
            return true;
        }

        public string ToText()
        {
            return name;
        }

        public string CodeRepresentation
        {
            get { return name; }
        }

        public ISObject Evaluate(IEnumerable<ISObject> arguments)
        {
            ISObject[] values = arguments == null ? new ISObject[0] : arguments.ToArray();
            if (arity >= 0 && values.Length != arity)
            {
                throw new ArgumentException("'" + name + "' takes " + arity + " argument(s), not " + values.Length + ".");
            }
            return SBoolean.From(body(values));
        }
    }

    internal static class BuiltIns
    {
        public static void AssociateAll(SEnvironment environment)
        {
            environment.Associate("true", SBoolean.True);
            environment.Associate("false", SBoolean.False);
            environment.Associate("=", new SFunction("=", 2, a => Compare(a[0], a[1]) == 0));
            environment.Associate("!=", new SFunction("!=", 2, a => Compare(a[0], a[1]) != 0));
            environment.Associate("<", new SFunction("<", 2, a => Compare(a[0], a[1]) < 0));
            environment.Associate(">", new SFunction(">", 2, a => Compare(a[0], a[1]) > 0));
            environment.Associate("and", new SFunction("and", -1, a => a.All(v => v.ToBool())));
            environment.Associate("or", new SFunction("or", -1, a => a.Any(v => v.ToBool())));
            environment.Associate("not", new SFunction("not", 1, a => !a[0].ToBool()));
        }

        /// <summary>
        /// Two numbers compare by value, anything else by its text (ordinal).
        /// </summary>
        private static int Compare(ISObject left, ISObject right)
        {
            SNumber leftNumber = left as SNumber;
            SNumber rightNumber = right as SNumber;
            if (leftNumber != null && rightNumber != null)
            {
                return leftNumber.Value.CompareTo(rightNumber.Value);
            }
            return string.CompareOrdinal(left.ToText(), right.ToText());
        }
    }
}
