namespace IppFileUpload
{
    /// <summary>
    /// The type attribute of a File element in the instructions file, parsed by name.
    /// </summary>
    public enum UploadFileType
    {
        ProfileAutotest
    }
}
