namespace FlashMe.Flash_programming
{
    /// <summary>
    /// Every ISP method does nothing: writes are dropped, line reads always return an empty
    /// string and data reads give no bytes.
    /// </summary>
    public class ElsalixBootLoaderIspConnection : IIspConnection
    {
        private ElsalixBootLoader bootLoader;

        public void WriteLine(string line)
        {
        }

        public string ReadLine()
        {
            return "";
        }

        public void WriteData(byte[] buffer, int offset, int count, Packet.Directions rightDeviceIdx = Packet.Directions.Right)
        {
        }

        public int ReadData(byte[] buffer, int offset, int count, int timeoutInMs,
            Packet.Directions rightDeviceIdx = Packet.Directions.Right)
        {
            return 0;
        }

        public ElsalixBootLoaderIspConnection(ElsalixBootLoader bootLoader)
        {
            this.bootLoader = bootLoader;
        }
    }
}
