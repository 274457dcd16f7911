/*
 * Turns received bytes into a Packet. The header is deserialized into BT_Parameters, and packets
 * whose start flag is not "Start" are dropped. The compressed vector starting at byte
 * VectorBytes_pos is then unpacked using the length read from that header. Each parser instance
 * creates one Vector10BitParser and reuses it, changing only its length per call.
 */
using System;
using Newtonsoft.Json;

namespace A1207AndroidApp.Communication
{
    public class A1207PacketParser
    {
        private A1207Packet.Vector10BitParser _Vector10BitParser;

        /// <summary>
        /// Six bytes including the trailing zero, which is why StartFlag_len is 6 while
        /// StartFlag_str has five characters.
        /// </summary>
        public static byte[] StartFlag_bytes = new byte[]
        {
            (byte)'S',
            (byte)'t',
            (byte)'a',
            (byte)'r',
            (byte)'t',
            (byte)'\0'
        };
        public static string StartFlag_str = "Start";
        public static int StartFlag_pos { get { return 0; } }
        public static int StartFlag_len { get { return 6; } }
        /// <summary>
        /// Each offset is built from the one before: flag at 0 to 5, size at 6 and 7, version at 8
        /// and 9.
        /// </summary>
        public static int Size_pos { get { return StartFlag_pos + StartFlag_len; } }
        public static int Size_len { get { return 2; } }
        public static int Version_pos { get { return Size_pos + Size_len; } }
        public static int Version_len { get { return 2; } }
        public static int VectorBytes_pos { get { return 100; } }

        public A1207PacketParser()
        {
            _Vector10BitParser = new A1207Packet.Vector10BitParser();
            _Vector10BitParser.StartPosition = VectorBytes_pos;
        }
        public Packet Decode(byte[] bytes)
        {
            var parameters = CommunicationCommon.BinarySerializer<A1207Packet.BT_Parameters>.FromByteArray(bytes);

            if (!parameters.StartFlag.Equals(StartFlag_str))
            {
                //выбрасываем пакет
                return null;
            }

            // Must be set before Parse because the compressed length differs per packet and the
            // parser is reused.
            _Vector10BitParser.Length = parameters.CompressedVectorLength_bytes;
            short[] rawVector = _Vector10BitParser.Parse(bytes);

            var packet = new Packet(bytes);
            packet.SetPacketContent(parameters, rawVector);
            return packet;
        }
    }
}
