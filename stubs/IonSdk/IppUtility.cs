// Stand-in for the instrument SDK's IppUtility: well-known places on the instrument.
namespace Ion.Sdk.Ipp
{
    public static class IppUtility
    {
        public static class Paths
        {
            /// <summary>The folder the instrument imports a project from.</summary>
            public const string IMPORT_PROJECT_PATH = "/import/project";
        }
    }
}
