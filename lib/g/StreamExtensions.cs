/*
 * Extension methods for binary stream input and output: exact-length reads, integers in
 * BitConverter's machine byte order, strings with a zero terminator or a 1, 2 or 4 byte length
 * header, byte-wise line reading and chunked copying. Each write overload has a matching read, so
 * a string written with header length N must be read back with the same N.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace g
{
    public static partial class xapi
    {
        #region read

        public static bool read(this Stream s, byte[] buffer)
        {
            return s.read(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked for, so this loops until count bytes
        /// arrive; a zero-byte read at end of stream, or any exception, becomes false, and bytes
        /// already read stay in buffer.
        /// </summary>
        public static bool read(this Stream s, byte[] buffer, int offset, int count)
        {
            try
            {
                int total = 0;
                while (total < count)
                {
                    int n = s.Read(buffer, offset + total, count - total);
                    if (n == 0) return false;
                    total += n;
                }
                return true;
            }
            catch { return false; }
        }

        public static Int16 read_int16(this Stream s)
        {
            byte[] buffer = new byte[2];
            s.read(buffer);
            // Byte order follows BitConverter, which matches the write overloads below on the same
            // machine.
            return BitConverter.ToInt16(buffer, 0);
        }

        public static UInt16 read_uint16(this Stream s)
        {
            byte[] buffer = new byte[2];
            s.read(buffer);
            return BitConverter.ToUInt16(buffer, 0);
        }

        public static Int32 read_int32(this Stream s)
        {
            byte[] buffer = new byte[4];
            s.read(buffer);
            return BitConverter.ToInt32(buffer, 0);
        }

        public static UInt32 read_uint32(this Stream s)
        {
            byte[] buffer = new byte[4];
            s.read(buffer);
            return BitConverter.ToUInt32(buffer, 0);
        }

        public static Int64 read_int64(this Stream s)
        {
            byte[] buffer = new byte[8];
            s.read(buffer);
            return BitConverter.ToInt64(buffer, 0);
        }

        public static UInt64 read_uint64(this Stream s)
        {
            byte[] buffer = new byte[8];
            s.read(buffer);
            return BitConverter.ToUInt64(buffer, 0);
        }

        public static string read_string(this Stream s, Encoding encoding, int headerlength)
        {
            if (headerlength == 0)
            {
                // Header length 0 means a zero-terminated string: bytes are collected until a 0
                // byte or the end of the stream, and the terminator is consumed but not included.
                using (MemoryStream ms = new MemoryStream())
                {
                    int n;
                    while (true)
                    {
                        n = s.ReadByte();
                        if (n == -1 || n == 0) break;
                        ms.WriteByte((byte)n);
                    }
                    // GetBuffer avoids a copy but may be longer than the data, so decoding is
                    // limited to ms.Length.
                    byte[] buffer = ms.GetBuffer();
                    return encoding.GetString(buffer, 0, (int)ms.Length);
                }
            }

            int bytes;
            switch (headerlength)
            {
                case 1:
                    bytes = s.ReadByte();
                    // Returns null when no header byte remains.
                    if (bytes == -1) return null;
                    break;
                case 2:
                    // A 2-byte header allows lengths 0 to 65535; on a little-endian machine,
                    // header bytes 03 00 followed by "abc" decode to "abc".
                    bytes = s.read_uint16();
                    break;
                case 4:
                    bytes = s.read_int32();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("headerlength");
            }

            if (bytes == 0) return string.Empty;

            byte[] arr = new byte[bytes];
            // A body shorter than the header claims yields null.
            if (!s.read(arr)) return null;

            return encoding.GetString(arr);
        }

        public static string read_line(this Stream s)
        {
            return s.read_line(Encoding.UTF8);
        }

        public static string read_line(this Stream s, Encoding encoding) => s.read_line(encoding, 4096);

        /// <summary>
        /// Reads one byte at a time so nothing past the line end is consumed; "\n" and "\r\n" end a
        /// line and are dropped, while "a\rb\n" keeps the lone '\r' and yields "a\rb". It returns
        /// null only when the stream is already at its end.
        /// </summary>
        public static string read_line(this Stream s, Encoding encoding, int buffersize)
        {
            byte[] buffer = new byte[buffersize];
            int readlength = 0;
            // At most buffersize bytes are returned; a longer line is cut there and the rest comes
            // back on the next call.
            while (readlength < buffer.Length)
            {
                int b = s.ReadByte();
                if (b == -1)
                {
                    if (readlength == 0) return null;
                    break;
                }
                if (b == '\n') break;
                if (b == '\r')
                {
                    b = s.ReadByte();
                    if (b == -1 || b == '\n') break;
                    // Keeps room for the byte after the '\r'; when only one slot is left, the '\r'
                    // is dropped and that byte is stored instead.
                    if (readlength + 1 < buffer.Length)
                    {
                        buffer[readlength++] = (byte)'\r';
                    }
                }
                buffer[readlength++] = (byte)b;
            }
            return encoding.GetString(buffer, 0, readlength);
        }
        #endregion

        #region write

        /// <summary>
        /// Copies exactly count bytes from s to d in chunks of at most buffer.Length, allocating
        /// 4096 bytes when buffer is null; with count 10000 and 4096 bytes the chunks are 4096,
        /// 4096 and 1808. It returns false as soon as s runs short, after earlier chunks have
        /// already been written to d.
        /// </summary>
        public static bool read(this Stream s, Stream d, int count, byte[] buffer)
        {
            if (buffer == null) { buffer = new byte[4096]; }
            int readlength = 0;
            while (readlength < count)
            {
                int n = Math.Min(count - readlength, buffer.Length);
                if (!s.read(buffer, 0, n)) return false;
                d.Write(buffer, 0, n);
                readlength += n;
            }

            return true;
        }

        public static void write(this Stream s, byte[] buffer)
        {
            s.Write(buffer, 0, buffer.Length);
        }

        public static void write(this Stream s, string text)
        {
            s.write(text, Encoding.UTF8);
        }

        public static void write(this Stream s, string text, Encoding encoding)
        {
            byte[] buffer = encoding.GetBytes(text);
            s.Write(buffer, 0, buffer.Length);
        }

        public static void write(this Stream s, Int16 val)
        {
            byte[] buffer = BitConverter.GetBytes(val);
            s.Write(buffer, 0, buffer.Length);
        }

        public static void write(this Stream s, UInt16 val)
        {
            byte[] buffer = BitConverter.GetBytes(val);
            s.Write(buffer, 0, buffer.Length);
        }

        public static void write(this Stream s, Int32 val)
        {
            byte[] buffer = BitConverter.GetBytes(val);
            s.Write(buffer, 0, buffer.Length);
        }

        public static void write(this Stream s, UInt32 val)
        {
            byte[] buffer = BitConverter.GetBytes(val);
            s.Write(buffer, 0, buffer.Length);
        }

        public static void write(this Stream s, Int64 val)
        {
            byte[] buffer = BitConverter.GetBytes(val);
            s.Write(buffer, 0, buffer.Length);
        }

        public static void write(this Stream s, UInt64 val)
        {
            byte[] buffer = BitConverter.GetBytes(val);
            s.Write(buffer, 0, buffer.Length);
        }

        public static void write(this Stream s, MemoryStream ms)
        {
            ms.WriteTo(s);
        }

        /// <summary>
        /// Writes the length header before the body; 1 and 2 byte headers reject bodies over 255 or
        /// 65535 bytes, while header length 0 writes no header and appends a 0 byte, so text whose
        /// encoded bytes contain 0 is read back only up to that byte.
        /// </summary>
        public static void write(this Stream s, string text, Encoding encoding, int headerlength)
        {
            byte[] buffer = encoding.GetBytes(text);
            switch (headerlength)
            {
                case 0: break;
                case 1:
                    if (buffer.Length > 255) throw new ArgumentOutOfRangeException("text");
                    s.WriteByte((byte)buffer.Length);
                    break;
                case 2:
                    if (buffer.Length > 65535) throw new ArgumentOutOfRangeException("text");
                    s.write((UInt16)buffer.Length);
                    break;
                case 4:
                    // Calls the Int32 overload, so the 4-byte header holds a signed length,
                    // matching read_int32 in read_string.
                    s.write(buffer.Length);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("headerlength");
            }
            s.Write(buffer, 0, buffer.Length);
            if (headerlength == 0)
            {
                s.WriteByte(0);
            }
        }

        /// <summary>
        /// Strings with a 1, 2 or 4 byte length prefix, in UTF-8.
        /// </summary>
        public static string read_string_x1(this Stream s) => s.read_string(Encoding.UTF8, 1);
        public static string read_string_x2(this Stream s) => s.read_string(Encoding.UTF8, 2);
        public static string read_string_x4(this Stream s) => s.read_string(Encoding.UTF8, 4);
        public static void write_string_x1(this Stream s, string text) => s.write(text, Encoding.UTF8, 1);
        public static void write_string_x2(this Stream s, string text) => s.write(text, Encoding.UTF8, 2);
        public static void write_string_x4(this Stream s, string text) => s.write(text, Encoding.UTF8, 4);

        public static string text(this MemoryStream ms) => ms.text(Encoding.UTF8);
        /// <summary>
        /// Decodes everything written to the stream, whatever its current Position.
        /// </summary>
        public static string text(this MemoryStream ms, Encoding encoding) => encoding.GetString(ms.GetBuffer(), 0, (int)ms.Length);
        #endregion
    }
}
