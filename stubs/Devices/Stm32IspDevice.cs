// Stands in for the STM32H7 system-memory bootloader on its USART (the byte protocol FlashMe's
// Stm32h7xxIsp speaks): 0x7F synchronisation, then commands as opcode + complement, each stage
// answered ACK (0x79) or NACK (0x1F): extended erase (sectors or a bank), write memory, go.
// Not the real boot ROM.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Devices
{
    /// <summary>
    /// Options: sectors=&lt;flash device XML&gt; (required: the sector numbers of the erase command);
    /// nack=&lt;hex opcode&gt; (that command is answered NACK); echo (the line sends every byte the
    /// host writes back to it, as a shared TX/RX wire does).
    /// </summary>
    public static class Stm32IspDevice
    {
        private class EchoChannel : Channel
        {
            private readonly Channel line;

            public EchoChannel(Channel line) => this.line = line;

            public override int ReadByte(int timeoutMs = -1)
            {
                int b = line.ReadByte(timeoutMs);
                if (b >= 0) line.Write(new[] { (byte)b });
                return b;
            }

            public override void Write(byte[] buffer, int offset, int count) => line.Write(buffer, offset, count);
        }
        private const byte ACK = 0x79;
        private const byte NACK = 0x1F;
        private const uint BANK_1_ADDRESS = 0x08000000;
        private const uint BANK_SIZE = 0x100000;

        public static void Run(Channel channel, Recorder recorder, string[] options)
        {
            List<Tuple<uint, uint>> sectors = DeviceFiles.ReadSectors(DeviceOptions.Get(options, "sectors"));
            string nack = DeviceOptions.Get(options, "nack");
            int refused = nack == null ? -1 : Convert.ToInt32(nack, 16);
            if (DeviceOptions.Has(options, "echo")) channel = new EchoChannel(channel);

            while (channel.ReadByte() != 0x7F)
            {
            }
            recorder.Command("7F SYNC");
            channel.Write(new[] { ACK });

            while (true)
            {
                int opcode = channel.ReadByte();
                int complement = channel.ReadByte();
                if ((opcode ^ complement) != 0xFF || opcode == refused)
                {
                    recorder.Command($"{opcode:X2} {complement:X2} refused");
                    channel.Write(new[] { NACK });
                    continue;
                }
                switch (opcode)
                {
                    case 0x44:
                        channel.Write(new[] { ACK });
                        Erase(channel, recorder, sectors);
                        break;
                    case 0x31:
                        channel.Write(new[] { ACK });
                        WriteMemory(channel, recorder);
                        break;
                    case 0x21:
                        channel.Write(new[] { ACK });
                        byte[] address = ReadChecked(channel, 4);
                        if (address == null) break;
                        uint target = BigEndian(address, 0, 4);
                        recorder.Command($"21 GO {target:X8}");
                        recorder.Note($"GO {target:X8}");
                        channel.Write(new[] { ACK });
                        return;
                    default:
                        recorder.Command($"{opcode:X2} unknown");
                        channel.Write(new[] { NACK });
                        break;
                }
            }
        }

        /// <summary>Count-1 (2 bytes) and that many+1 sector numbers, or 0xFFFE / 0xFFFD for a bank; XOR checksum.</summary>
        private static void Erase(Channel channel, Recorder recorder, List<Tuple<uint, uint>> sectors)
        {
            byte[] head = channel.ReadBytes(2);
            uint count = BigEndian(head, 0, 2);
            bool bank = count >= 0xFFF0;
            byte[] numbers = bank ? new byte[0] : channel.ReadBytes(2 * ((int)count + 1));
            byte checkSum = (byte)channel.ReadByte();
            if (head.Concat(numbers).Aggregate((byte)0, (x, b) => (byte)(x ^ b)) != checkSum || (bank && count != 0xFFFE && count != 0xFFFD))
            {
                recorder.Command("44 ERASE refused");
                channel.Write(new[] { NACK });
                return;
            }
            if (bank)
            {
                uint start = BANK_1_ADDRESS + (count == 0xFFFE ? 0 : BANK_SIZE);
                recorder.Command($"44 ERASE BANK {(count == 0xFFFE ? 1 : 2)}");
                recorder.Erase(start, start + BANK_SIZE - 1);
            }
            else
            {
                for (int i = 0; i < numbers.Length; i += 2)
                {
                    int sector = (int)BigEndian(numbers, i, 2);
                    recorder.Command($"44 ERASE SECTOR {sector}");
                    recorder.Erase(sectors[sector].Item1, sectors[sector].Item2);
                }
            }
            channel.Write(new[] { ACK });
        }

        /// <summary>Address (4 bytes, XOR), ACK, then count-1, data, XOR of both, ACK.</summary>
        private static void WriteMemory(Channel channel, Recorder recorder)
        {
            byte[] address = ReadChecked(channel, 4);
            if (address == null) return;
            channel.Write(new[] { ACK });
            int count = channel.ReadByte() + 1;
            byte[] data = channel.ReadBytes(count);
            byte checkSum = (byte)channel.ReadByte();
            uint target = BigEndian(address, 0, 4);
            recorder.Command($"31 WRITE {target:X8} {count}");
            if (data.Aggregate((byte)(count - 1), (x, b) => (byte)(x ^ b)) != checkSum)
            {
                channel.Write(new[] { NACK });
                return;
            }
            recorder.Write(target, data, 0, count);
            channel.Write(new[] { ACK });
        }

        /// <summary>count bytes and their XOR; NACK and null when the XOR does not match.</summary>
        private static byte[] ReadChecked(Channel channel, int count)
        {
            byte[] data = channel.ReadBytes(count);
            if (data.Aggregate((byte)0, (x, b) => (byte)(x ^ b)) == (byte)channel.ReadByte()) return data;
            channel.Write(new[] { NACK });
            return null;
        }

        private static uint BigEndian(byte[] data, int offset, int count) =>
            data.Skip(offset).Take(count).Aggregate(0u, (x, b) => x << 8 | b);
    }
}
