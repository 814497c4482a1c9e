/*
 * Adds blocking TCP helpers to Socket: an IPv4 connect with keep-alive probing, a close that does
 * not throw, an exact-length read and sends of whole buffers or segments. Read reports failures as
 * false. It logs socket errors at Debug level through the default logger, with the remote endpoint
 * as category.
 */
using System;
using System.Net.Sockets;

namespace Gob
{
    public class SocketEx
    {
        public static Socket Connect(string host, int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            socket.Connect(host, port);
            // Probes start after 60000 ms idle and repeat every 10000 ms.
            socket.SetKeepAlive(60000, 10000);
            return socket;
        }
    }

    public static class SocketExtensions
    {
        // TCP keep alive
        public static int SetKeepAlive(this Socket socket, int time, int interval)
        {
            // Packs three 4-byte unsigned values in machine byte order: the on flag 1, the idle
            // time and the probe interval in milliseconds. This is the input
            // IOControlCode.KeepAliveValues takes. The result is IOControl's returned byte count.
            int size = sizeof(uint);

            byte[] data = new byte[size * 3];
            BitConverter.GetBytes((uint)1).CopyTo(data, 0);
            BitConverter.GetBytes((uint)time).CopyTo(data, size);
            BitConverter.GetBytes((uint)interval).CopyTo(data, size * 2);
            return socket.IOControl(IOControlCode.KeepAliveValues, data, null);
        }

        public static void TryClose(this Socket socket)
        {
            // Null is ignored. An exception from Shutdown, such as on an unconnected socket, is
            // swallowed so Close still runs.
            if (socket == null) return;

            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch { }
            finally
            {
                socket.Close();
            }
        }

        public static bool Read(this Socket socket, byte[] buffer)
        {
            return socket.Read(buffer, 0, buffer.Length);
        }

        public static bool Read(this Socket socket, byte[] buffer, int offset, int length)
        {
            // Reading RemoteEndPoint first captures the name for log lines. It also returns false
            // without logging when the socket is disposed or not connected.
            string remote;
            try
            {
                // disposed...
                remote = socket.RemoteEndPoint.ToString();
            }
            catch
            {
                return false;
            }

            var logger = Logging.Logger.Default;
            try
            {
                int recv = 0;
                // Receive can return fewer bytes than asked, so the loop runs until length bytes
                // arrive. For length 100, returns of 60 then 40 give true; a return of 0 means the
                // peer closed and gives false; length 0 gives true at once.
                while (recv < length)
                {
                    int rc = socket.Receive(buffer, offset + recv, length - recv, SocketFlags.None);
                    if (rc == 0)
                        return false;

                    recv += rc;
                }
                return true;
            }
            catch (SocketException se)
            {
                logger.Log(Logging.LogLevel.Debug, null, remote, "socket ReadSync error:", se.SocketErrorCode);
            }
            catch (NullReferenceException)
            {
                logger.Log(Logging.LogLevel.Debug, null, remote, "socket ReadSync error:", "NullReferenceException");
            }
            catch (ObjectDisposedException)
            {
                logger.Log(Logging.LogLevel.Debug, null, remote, "socket ReadSync error:", "ObjectDisposedException");
            }
            // Exception types not caught above reach the caller.
            return false;
        }

        /// <summary>
        /// The Send helpers return the count Socket.Send reports and do not loop over partial
        /// sends.
        /// </summary>
        public static int Send(this Socket socket, byte[] buffer, int size)
        {
            return socket.Send(buffer, 0, size, SocketFlags.None);
        }

        public static int Send(this Socket socket, byte[] buffer, int offset, int size)
        {
            return socket.Send(buffer, offset, size, SocketFlags.None);
        }

        public static int Send(this Socket socket, ArraySegment<byte> segment)
        {
            return socket.Send(segment.Array, segment.Offset, segment.Count, SocketFlags.None);
        }
    }
}
