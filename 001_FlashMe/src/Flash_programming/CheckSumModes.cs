namespace FlashMe.Flash_programming
{
    /// <summary>
    /// How much of the flash is covered by the checksum check.
    /// </summary>
    public enum CheckSumModes
    {
        /// <summary>
        /// Verify whole flash andy any redundant bytes.
        /// </summary>
        Whole,

        /// <summary>
        /// Only verify bytes in flash file.
        /// </summary>
        Partial
    }
}
