// Stand-in for the PT-LAN50 pan/tilt head: the frame layer (STX, direction, address, type, length, command, data, ETX, BCC).
namespace PtxDevice
{
    static class Link
    {
        const byte STX = 0x02, ETX = 0x03, PC2DEV = 0x80, DEV2PC = 0x40, TYPE = 0x01;
        const byte ACK = 0x20, NAK_BCC = 0x42;

        /// <summary>Reads requests until the peer closes; answers each with a status byte and, for a read, a frame.</summary>
        public static void Serve(Stream stream, Head head)
        {
            while (true)
            {
                int first = stream.ReadByte();
                if (first < 0) return;
                if (first != STX) continue;

                byte[] header = new byte[7];    // direction, address, type, length (2), command (2)
                stream.ReadExactly(header);
                int length = header[3] << 8 | header[4];
                byte[] rest = new byte[length + 2];  // data, ETX, BCC
                stream.ReadExactly(rest);

                byte bcc = STX;
                foreach (byte b in header) bcc ^= b;
                for (int i = 0; i < length + 1; i++) bcc ^= rest[i];

                if (header[0] != PC2DEV || header[2] != TYPE || rest[length] != ETX || bcc != rest[length + 1])
                {
                    stream.WriteByte(NAK_BCC);
                    continue;
                }

                int command = header[5] << 8 | header[6];
                byte status = head.Handle(command, rest[..length], out byte[] reply);
                stream.WriteByte(status);
                if (status == ACK && reply != null)
                {
                    stream.Write(Frame(header[1], command, reply));
                }
            }
        }

        static byte[] Frame(byte address, int command, byte[] data)
        {
            byte[] frame = new byte[data.Length + 10];
            frame[0] = STX;
            frame[1] = DEV2PC;
            frame[2] = address;
            frame[3] = TYPE;
            frame[4] = (byte)(data.Length >> 8);
            frame[5] = (byte)data.Length;
            frame[6] = (byte)(command >> 8);
            frame[7] = (byte)command;
            data.CopyTo(frame, 8);
            frame[data.Length + 8] = ETX;
            byte bcc = 0;
            for (int i = 0; i < data.Length + 9; i++) bcc ^= frame[i];
            frame[data.Length + 9] = bcc;
            return frame;
        }
    }
}
