/*
 * Reads a ZIP archive from disk and turns every file entry into an IciProjectResource holding its
 * name, folder and bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Ion.Sdk.Ici.Communication.Padfx;
using Ion.Sdk.Ici.Communication.Result;
using Ion.Sdk.Ici.Data.Projects;
using Ion.Sdk.Ici.Utils;
using Ion.Sdk.Ipp;

namespace IppFileUpload
{
    internal static class Tools
    {
        public static IEnumerable<IciProjectResource> GetZippedContents(string filePath)
        {
            // Everything is copied into memory before the archive is disposed, so the returned
            // resources do not depend on the open file.
            using (var zipFile = ZipFile.OpenRead(filePath))
            {
                var resources = new List<IciProjectResource>();

                foreach (var entry in zipFile.Entries)
                {
                    // Directory entries have an empty file name and produce no resource.
                    if (string.IsNullOrEmpty(Path.GetFileName(entry.FullName)))
                        continue;

                    // The memory stream is sized to the entry's uncompressed length, so
                    // PadfxTools.CopyFile fills it without regrowing.
                    using (var entryStream = entry.Open())
                    using (var destinationStream = new MemoryStream((int)entry.Length))
                    {
                        PadfxTools.CopyFile(entryStream, entry.Length, destinationStream, null, null);
                        var byteArray = destinationStream.ToArray();
                        // Path.GetDirectoryName gives an empty string for entries stored at the
                        // archive root.
                        resources.Add(new IciProjectResource(entry.Name, Path.GetDirectoryName(entry.FullName), byteArray));
                    }
                }

                return resources;
            }
        }
    }
}
