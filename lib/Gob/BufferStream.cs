/*
 * Reads and writes fixed-size integers and length-prefixed UTF-8 strings, one after another,
 * within a window of a byte array. The window starts at an offset and has a fixed capacity. A
 * single position, relative to the window start, is shared by reads and writes. Every write goes
 * through checkwritepos, then copies bytes, then checkwritelen advances the position and grows
 * Length. Length reads (Int16, Int32, Int64, strings) go through checkreadpos against Length, so
 * only bytes written, attached or covered by a set Length can be read back.
 */
namespace Gob
{
    using System;
    using System.Text;

    /// <summary>
    /// 流数据类（非线程安全）
    /// 主要用于放到网络包外面或者网络包里面的连续包体部分，为简化使用和对齐，约定只保存基础类型，不采用故流式的写法
    /// </summary>
    public class BufferStream
    {
        /// <summary>
        /// Backing array, used as given rather than copied, so writes here are visible to whoever
        /// holds the array.
        /// </summary>
        readonly byte[] __buffer;
        /// <summary>
        /// Index in __buffer where position 0 of the stream lies; every access adds it.
        /// </summary>
        readonly int __buffer_offset;
        /// <summary>
        /// Capacity of the window in bytes; writes are bounded by this, not by the array's full
        /// size.
        /// </summary>
        readonly int __buffer_length;
        /// <summary>
        /// Count of valid bytes in the window. The constructors leave it at 0 until writes,
        /// Position or Length raise it.
        /// </summary>
        int __length;
        /// <summary>
        /// Current read/write index relative to __buffer_offset, shared by all read and write
        /// methods.
        /// </summary>
        int __position;

        /// <summary>
        /// 获取缓冲区对象
        /// </summary>
        public byte[] Buffer { get { return __buffer; } }

        /// <summary>
        /// 获取或设置流当前长度
        /// </summary>
        public int Length { get { return __length; } set { __length = value; } }

        /// <summary>
        /// 获取缓冲区偏移量
        /// </summary>
        public int Offset { get { return __buffer_offset; } }
        
        /// <summary>
        /// 获取或设置当前读写位置
        /// </summary>
        public int Position
        {
            get { return __position; }
            // Moving the position past the end counts the skipped bytes as valid data. For
            // example, Length 4 and Position = 10 gives Length 10.
            set {
                __position = value;
                if (__position > __length)
                {
                    __length = __position;
                }
            }
        }

        /// <summary>
        /// 构造方法：指定缓冲区
        /// </summary>
        /// <param name="buffer"></param>
        public BufferStream(byte[] buffer)
            : this(buffer, 0, buffer.Length)
        {

        }

        /// <summary>
        /// 构造方法：指定缓冲区及偏移位置
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        public BufferStream(byte[] buffer, int offset)
            : this(buffer, offset, buffer.Length - offset)
        {

        }

        /// <summary>
        /// 构造方法：制定缓冲区、偏移位置、长度
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public BufferStream(byte[] buffer, int offset, int length)
        {
            __buffer = buffer;
            __buffer_offset = offset;
            __buffer_length = length;
            // __length is not set here and stays 0, so a freshly built stream has nothing readable
            // through checkreadpos.
            __position = 0;
        }

        /// <summary>
        /// 构造方法：制定缓冲区长度，创建默认缓冲区
        /// </summary>
        /// <param name="length"></param>
        public BufferStream(int length)
            : this(new byte[length], 0, length)
        {

        }

        /// <summary>
        /// 将一个数组贴附到流里面
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static BufferStream Attach(byte[] buffer) { return Attach(buffer, 0, buffer.Length); }

        /// <summary>
        /// 将一个数组贴附到流里面
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static BufferStream Attach(byte[] buffer, int offset, int length)
        {
            var stream = new BufferStream(buffer, offset, length);
            // Marks the whole window as valid so the attached bytes can be read at once.
            stream.Length = length;

            return stream;
        }

        /// <summary>
        /// 读取典型一个字节
        /// </summary>
        /// <returns>读取的字节</returns>
        public int ReadByte()
        {
            // Returns -1 at the end of the window instead of throwing. The bound is the window
            // capacity rather than Length.
            if (__position + 1 > __buffer_length) return -1;

            var v = (int)(__buffer[__buffer_offset + __position]);
            __position += 1;

            return v;
        }

        /// <summary>
        /// 读取short类型数据
        /// </summary>
        /// <returns>读取的数据</returns>
        public int ReadInt16()
        {
            // Throws EndOfStreamException if fewer than 2 valid bytes remain. Values are decoded
            // in host byte order by BitConverter.
            checkreadpos(2);

            short v = BitConverter.ToInt16(__buffer, __buffer_offset + __position);
            __position += 2;

            return v;
        }

        /// <summary>
        /// 读取int类型数据
        /// </summary>
        /// <returns>读取的数据</returns>
        public int ReadInt32()
        {
            checkreadpos(4);

            int v = BitConverter.ToInt32(__buffer, __buffer_offset + __position);
            __position += 4;

            return v;
        }

        /// <summary>
        /// 读取long类型数据
        /// </summary>
        /// <returns>读取的数据</returns>
        public long ReadInt64()
        {
            checkreadpos(8);

            long v = BitConverter.ToInt64(__buffer, __buffer_offset + __position);
            __position += 8;

            return v;
        }

        /// <summary>
        /// 读取string类型数据
        /// </summary>
        /// <returns>读取的数据</returns>
        public string ReadString()
        {
            var length = this.ReadByte();
            if (length == -1) throw new System.IO.EndOfStreamException();

            // Prefix byte values 0..252 are the length itself; 0xfd, 0xfe and 0xff are markers,
            // matching Write(string).
            if (length == 0xff)
            {
                throw new InvalidOperationException();
            }
            else if (length == 0xfe)
            {
                // Marker 0xfe: the real length follows as a 4-byte int.
                length = this.ReadInt32();
            }
            else if (length == 0xfd)
            {
                // Marker 0xfd: the length follows as 2 bytes. The cast to ushort undoes the signed
                // wrap from Write(string), e.g. stored -25536 reads back as 40000.
                length = (ushort)this.ReadInt16();
            }

            return readstring(length);
        }

        string readstring(int length)
        {
            // The byte count is checked against Length before decoding, so a truncated string
            // throws rather than reading stale bytes.
            checkreadpos(length);

            string str = Encoding.UTF8.GetString(__buffer, __buffer_offset + __position, length);
            __position += length;

            return str;
        }

        /// <summary>
        /// 连读
        /// </summary>
        /// <param name="buffer">数据缓冲区</param>
        /// <returns>读取到的长度</returns>
        public int Read(byte[] buffer)
        {
            return Read(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// 连读
        /// </summary>
        /// <param name="buffer">数据缓冲区</param>
        /// <param name="offset">数据缓冲区偏移</param>
        /// <param name="length">读取长度</param>
        /// <returns>读取到的长度</returns>
        public int Read(byte[] buffer, int offset, int length)
        {
            // Copies at most what remains of the window, e.g. capacity 10, position 7, request 5
            // gives n = 3. Returns 0 at the end instead of throwing.
            var n = Math.Min(length, __buffer_length - __position);

            Array.Copy(__buffer, __buffer_offset + __position, buffer, offset, n);

            __position += n;
            return n;
        }

        /// <summary>
        /// 写入一个字节
        /// </summary>
        /// <param name="data">数据</param>
        public void WriteByte(int data)
        {
            // Each write checks the capacity first, so a failing write leaves position, length and
            // buffer untouched.
            checkwritepos(1);

            __buffer[__buffer_offset + __position] = (byte)data;

            // Advancing the position and growing Length is shared with the other writes through
            // checkwritelen.
            checkwritelen(1);
        }
        
        /// <summary>
        /// 写入一个short字
        /// </summary>
        /// <param name="data">数据缓冲区</param>
        public void Write(short data)
        {
            checkwritepos(2);

            // BitConverter.GetBytes allocates a temporary array in host byte order, which is then
            // copied into the window.
            Array.Copy(BitConverter.GetBytes(data), 0, __buffer, __buffer_offset + __position, 2);

            checkwritelen(2);
        }

        /// <summary>
        /// 写入一个int字
        /// </summary>
        /// <param name="data">数据缓冲区</param>
        public void Write(int data)
        {
            checkwritepos(4);

            Array.Copy(BitConverter.GetBytes(data), 0, __buffer, __buffer_offset + __position, 4);

            checkwritelen(4);
        }

        /// <summary>
        /// 写入一个long双字
        /// </summary>
        /// <param name="data">数据缓冲区</param>
        public void Write(long data)
        {
            checkwritepos(8);

            Array.Copy(BitConverter.GetBytes(data), 0, __buffer, __buffer_offset + __position, 8);

            checkwritelen(8);
        }

        /// <summary>
        /// 写入一个自定义编码长度的字符串
        /// 超过252字节的字符串会占用额外空间
        /// </summary>
        /// <param name="data">数据缓冲区</param>
        public void Write(string data)
        {
            var ctn = Encoding.UTF8.GetBytes(data);
            var n = ctn.Length;

            // Short strings cost one prefix byte. 253 to 65535 bytes cost 3 (0xfd plus 2 bytes),
            // and longer ones cost 5 (0xfe plus 4 bytes).
            if (n <= 252)
            {
                this.WriteByte(n);
            }
            else if (n <= ushort.MaxValue)
            {
                this.WriteByte(0xfd);
                // Lengths above 32767 wrap to negative when cast to short, e.g. 40000 becomes
                // -25536. ReadString reinterprets them as ushort.
                this.Write((short)n);
            }
            else if (n <= int.MaxValue)
            {
                this.WriteByte(0xfe);
                this.Write(n);
            }
            else
            {
                throw new IndexOutOfRangeException();
            }

            this.Write(ctn);
        }

        /// <summary>
        /// 连写
        /// </summary>
        /// <param name="data">数据缓冲区</param>
        public void Write(byte[] data)
        {
            Write(data, 0, data.Length);
        }

        /// <summary>
        /// 连写
        /// </summary>
        /// <param name="data">数据缓冲区</param>
        /// <param name="offset">数据缓冲区偏移</param>
        /// <param name="length">数据长度</param>
        public void Write(byte[] data, int offset, int length)
        {
            checkwritepos(length);

            Array.Copy(data, offset, __buffer, __buffer_offset + __position, length);

            checkwritelen(length);
        }

        /// <summary>
        /// Read-side bound: requires length more bytes before Length, not before the window
        /// capacity.
        /// </summary>
        void checkreadpos(int length)
        {
            if (__position + length > __length) throw new System.IO.EndOfStreamException();
        }

        /// <summary>
        /// Write-side bound: requires length more bytes before the window capacity. Writes may
        /// therefore go past the current Length.
        /// </summary>
        void checkwritepos(int length)
        {
            if (__position + length > __buffer_length) throw new System.IO.EndOfStreamException();
        }

        /// <summary>
        /// Must run only after the bytes are copied. It moves the position past them and raises
        /// Length when the write extended the data, while overwrites inside existing data leave
        /// Length unchanged.
        /// </summary>
        void checkwritelen(int length)
        {
            __position += length;

            if (__position > __length)
            {
                __length = __position;
            }
        }
    }
}
