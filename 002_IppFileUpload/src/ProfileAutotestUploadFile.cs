using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ion.Sdk.Ici.Communication;
using Ion.Sdk.Ici.Communication.Padfx;
using Ion.Sdk.Ici.Communication.Result;
using Ion.Sdk.Ici.Data.Projects;
using Ion.Sdk.Ici.Utils;
using Ion.Sdk.Ipp;

namespace IppFileUpload
{
    /// <summary>
    /// A zip file named by a ProfileAutotest File element. Each of its entries is uploaded to the
    /// instrument's import folder under the entry's directory inside the zip.
    /// </summary>
    public class ProfileAutotestUploadFile
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("ProfileAutotestUploadFile");

        public string FileName { get; }

        private ProfileAutotestUploadFile(string fileName)
        {
            this.FileName = fileName;
        }

        /// <summary>
        /// filePath is one file matched by the element's Name pattern; the element carries nothing
        /// else a ProfileAutotest file needs.
        /// </summary>
        public static ProfileAutotestUploadFile CreateFromXElement(XElement fileElement, string filePath)
        {
            return new ProfileAutotestUploadFile(filePath);
        }

        /// <summary>
        /// Reports 0..100 over the bytes of all entries. False when shouldCancel stops it or the
        /// instrument refuses or does not confirm a write; the entries sent so far stay on the
        /// instrument.
        /// </summary>
        public bool UploadFile(IppConnection connection, Func<bool> shouldCancel, Action<int> reportProgress)
        {
            List<IciProjectResource> resources = Tools.GetZippedContents(this.FileName).ToList();
            long totalLength = Math.Max(1, resources.Sum(resource => (long)resource.Data.Length));
            long uploadedLength = 0;

            reportProgress(0);

            try
            {
                foreach (IciProjectResource resource in resources)
                {
                    string path = IciPath.Combine(IppUtility.Paths.IMPORT_PROJECT_PATH, resource.Directory, resource.Name);
                    long doneBefore = uploadedLength;
                    long length = resource.Data.Length;

                    using (var source = new MemoryStream(resource.Data))
                    using (Stream destination = PadfxTools.OpenWrite(connection, path, length))
                    {
                        if (!PadfxTools.CopyFile(source, length, destination, shouldCancel,
                            percentage => reportProgress((int)((doneBefore + length * percentage / 100) * 100 / totalLength))))
                        {
                            logger.Info("Upload of " + this.FileName + " canceled.");
                            return false;
                        }
                    }

                    uploadedLength += length;
                }
            }
            catch (IppCommandFailedException ex)
            {
                logger.Info("Upload of " + this.FileName + " failed: " + ex.Message);
                return false;
            }

            reportProgress(100);
            return true;
        }
    }
}
