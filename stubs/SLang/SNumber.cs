// Stand-in for the outside SLang library's SNumber: a number value.
using System.Collections.Generic;
using System.Globalization;
using SLang.Base;

namespace SLang.Values
{
    public class SNumber : ISObject
    {
        private double value;

        internal double Value { get { return value; } }

        public SNumber(double value)
        {
            this.value = value;
        }

        public bool ToBool()
        {
            return value != 0;
        }

        public string ToText()
        {
            return value.ToString(CultureInfo.InvariantCulture);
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
}
