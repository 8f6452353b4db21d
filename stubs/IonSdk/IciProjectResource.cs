// Stand-in for the instrument SDK's IciProjectResource: one file of a project, with its folder.
namespace Ion.Sdk.Ici.Data.Projects
{
    public class IciProjectResource
    {
        public string Name { get; }

        /// <summary>The folder inside the project, empty for the project's top.</summary>
        public string Directory { get; }

        public byte[] Data { get; }

        public IciProjectResource(string name, string directory, byte[] data)
        {
            this.Name = name;
            this.Directory = directory;
            this.Data = data;
        }
    }
}
