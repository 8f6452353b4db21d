// Stands in for an XCP-on-CAN bootloader behind the last relay: answers the XCP commands a flashing
// master sends (connect, status, memory transfer address, program start/clear/program/reset,
// upload) and keeps what it was programmed with. Not the real firmware.
using System;
using System.Collections.Generic;

namespace Devices
{
    /// <summary>
    /// One CAN frame in, at most one reply frame out. Intel byte order, MAX_CTO and MAX_DTO 8, no
    /// seed/key protection. Commands before CONNECT get no reply, as on the bus.
    /// </summary>
    public class XcpTarget
    {
        private const int MaxCto = 8;

        private const byte Positive = 0xFF;
        private const byte Error = 0xFE;
        private const byte ErrCmdUnknown = 0x20;
        private const byte ErrCmdSyntax = 0x21;
        private const byte ErrSequence = 0x29;

        private readonly Recorder recorder;
        private readonly Dictionary<uint, byte> memory = new Dictionary<uint, byte>();
        private bool connected;
        private bool programming;
        private uint mta;

        public XcpTarget(Recorder recorder)
        {
            this.recorder = recorder;
        }

        private static byte[] Fail(byte code) => new byte[] { Error, code };

        /// <summary>The reply to one frame, or null when the target stays silent.</summary>
        public byte[] Answer(byte[] frame)
        {
            if (frame.Length == 0 || frame.Length > MaxCto)
            {
                return null;
            }
            byte command = frame[0];
            if (command == 0xFF)
            {
                connected = true;
                recorder.Command("XCP CONNECT");
                // RESOURCE: programming available; COMM_MODE_BASIC: Intel; MAX_CTO; MAX_DTO; versions.
                return new byte[] { Positive, 0x10, 0x00, MaxCto, MaxCto, 0x00, 0x01, 0x01 };
            }
            if (!connected)
            {
                return null;
            }
            switch (command)
            {
                case 0xFE:
                    connected = false;
                    programming = false;
                    recorder.Command("XCP DISCONNECT");
                    return new byte[] { Positive };
                case 0xFD:
                    return new byte[] { Positive, 0x00, 0x00, 0x00, 0x00, 0x00 };
                case 0xF8:
                    // Nothing is protected, so the seed is empty.
                    return new byte[] { Positive, 0x00 };
                case 0xF7:
                    return new byte[] { Positive, 0x00 };
                case 0xF6:
                    if (frame.Length < 8)
                    {
                        return Fail(ErrCmdSyntax);
                    }
                    // The address extension in byte 3 is not read here; only the 32-bit address
                    // sets the MTA, although XCP defines the extension as part of the address.
                    mta = BitConverter.ToUInt32(frame, 4);
                    return new byte[] { Positive };
                case 0xF5:
                    {
                        if (frame.Length < 2 || frame[1] > MaxCto - 1)
                        {
                            return Fail(ErrCmdSyntax);
                        }
                        var reply = new byte[1 + frame[1]];
                        reply[0] = Positive;
                        for (int i = 0; i < frame[1]; i++, mta++)
                        {
                            reply[1 + i] = memory.TryGetValue(mta, out byte b) ? b : (byte)0xFF;
                        }
                        return reply;
                    }
                case 0xD2:
                    programming = true;
                    recorder.Command("XCP PROGRAM_START");
                    // COMM_MODE_PGM, MAX_CTO_PGM, MAX_BS_PGM, MIN_ST_PGM, QUEUE_SIZE_PGM.
                    return new byte[] { Positive, 0x00, 0x00, MaxCto, 0x00, 0x00, 0x00 };
                // The mode byte in frame[1] is not read here, so the range is always cleared as a
                // byte count from the MTA. XCP gives that meaning only to absolute access mode,
                // not to functional mode.
                case 0xD1:
                    {
                        if (!programming)
                        {
                            return Fail(ErrSequence);
                        }
                        if (frame.Length < 8)
                        {
                            return Fail(ErrCmdSyntax);
                        }
                        uint range = BitConverter.ToUInt32(frame, 4);
                        for (uint a = mta; a < mta + range; a++)
                        {
                            memory.Remove(a);
                        }
                        recorder.Erase(mta, mta + range - 1);
                        return new byte[] { Positive };
                    }
                case 0xD0:
                    {
                        if (!programming)
                        {
                            return Fail(ErrSequence);
                        }
                        int count = frame.Length > 1 ? frame[1] : -1;
                        if (count < 0 || count > frame.Length - 2)
                        {
                            return Fail(ErrCmdSyntax);
                        }
                        if (count == 0)
                        {
                            recorder.Command("XCP PROGRAM end");
                            return new byte[] { Positive };
                        }
                        Program(frame, 2, count);
                        return new byte[] { Positive };
                    }
                case 0xC9:
                    if (!programming)
                    {
                        return Fail(ErrSequence);
                    }
                    Program(frame, 1, frame.Length - 1);
                    return new byte[] { Positive };
                case 0xCF:
                    programming = false;
                    connected = false;
                    recorder.Note("XCP PROGRAM_RESET");
                    return new byte[] { Positive };
                default:
                    return Fail(ErrCmdUnknown);
            }
        }

        private void Program(byte[] frame, int offset, int count)
        {
            recorder.Write(mta, frame, offset, count);
            for (int i = 0; i < count; i++, mta++)
            {
                memory[mta] = frame[offset + i];
            }
        }
    }
}
