// Stand-in for the instrument SDK's path helper: paths on the instrument use '/'.
using System.Linq;

namespace Ion.Sdk.Ici.Utils
{
    public static class IciPath
    {
        /// <summary>Joins the non-empty parts with '/', turning '\' separators into '/'.</summary>
        public static string Combine(params string[] parts)
        {
            return string.Join("/", parts.Where(part => !string.IsNullOrEmpty(part))
                .Select((part, index) => index == 0 ? part.Replace('\\', '/').TrimEnd('/') : part.Replace('\\', '/').Trim('/')));
        }
    }
}
