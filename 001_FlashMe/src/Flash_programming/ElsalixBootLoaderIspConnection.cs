namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Both ISP line methods do nothing: writes are dropped and reads always return an empty
    /// string.
    /// </summary>
    public class ElsalixBootLoaderIspConnection : IIspConnection
    {
        private ElsalixBootLoader mbl;

        public void WriteLine(string line)
        {
        }

        public string ReadLine()
        {
            return "";
        }

        public ElsalixBootLoaderIspConnection(ElsalixBootLoader mbl)
        {
            this.mbl = mbl;
        }
    }
}
