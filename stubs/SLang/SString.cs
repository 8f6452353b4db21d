// Stand-in for the outside SLang library's SString: a text value.
using System.Collections.Generic;
using SLang.Base;

namespace SLang.Values
{
    public class SString : ISObject
    {
        private string value;

        public SString(string value)
        {
            this.value = value ?? "";
        }

        public bool ToBool()
        {
            return value.Length != 0;
        }

        public string ToText()
        {
            return value;
        }

        public string CodeRepresentation
        {
            get { return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""; }
        }

        public ISObject Evaluate(IEnumerable<ISObject> arguments)
        {
            return this;
        }
    }
}
