/*
 * Declares the contract for line-based and binary exchange over an ISP connection, plus enums
 * naming protocol and reset choices and a delegate type for reporting a completion value as a
 * double.
 */
namespace FlashMe.Flash_programming
{
    public interface IIspConnection
    {
        void WriteLine(string line);
        string ReadLine();
        /// <summary>
        /// Both binary calls default the direction to Packet.Directions.Right when callers omit it,
        /// so only other directions need to be passed explicitly.
        /// </summary>
        void WriteData(byte[] buffer, int offset, int count, Packet.Directions rightDeviceIdx = Packet.Directions.Right);
        int ReadData(byte[] buffer, int offset, int count, int timeoutInMs,
            Packet.Directions rightDeviceIdx = Packet.Directions.Right);
    }

    public enum ProtocolTypes
    {
        Lpc2xxxIsp,
        Lpc43xxIsp,
        MBL,
        PrinomexCheckSum,
        Lpc2xxxIspThroughMBL,
        BTClamps,
        Stm32h7xxIsp,
        SDPHostIsp,
        BlHostIsp,
        XCPIsp,
        None
    }

    public enum ResetTypes
    {
        Hardware, Software
    }

    public delegate void SetPercentCompletedMethod(double value);

}
