// Stand-in for the outside SLang library's ISObject: every value, function and expression of the
// small S-expression language used by project-file conditions.
using System.Collections.Generic;

namespace SLang.Base
{
    public interface ISObject
    {
        bool ToBool();

        string ToText();

        string CodeRepresentation { get; }

        /// <summary>
        /// Calls the object with arguments already evaluated; values return themselves.
        /// </summary>
        ISObject Evaluate(IEnumerable<ISObject> arguments);
    }
}
