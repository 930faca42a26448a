/*
 * Reads one complete JSON object at a time from a socket. Received bytes stay in a static buffer
 * between calls. When one read brings in more than one object, the first is returned and the rest
 * waits for the next call. The buffer belongs to one socket and is cleared when a different socket
 * is passed.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace SELBENOR.Comm
{
    /// <summary>
    /// Socket 读取：消息是首尾相连的 JSON 对象，按字符串外的花括号计数切分
    /// </summary>
    public class IBuffer
    {
        /// <summary>
        /// 上次读多的字节，留给下次
        /// </summary>
        private static readonly List<byte> rest = new List<byte>();
        private static Socket restSocket;

        public static string Read(Socket socket)
        {
            lock (rest)
            {
                if (restSocket != socket)
                {
                    rest.Clear();
                    restSocket = socket;
                }
                byte[] buffer = new byte[4096];
                while (true)
                {
                    // Leftover bytes are checked before receiving, so an object already in the
                    // buffer is returned without blocking.
                    int end = ObjectEnd(rest);
                    if (end > 0)
                    {
                        string text = Encoding.UTF8.GetString(rest.GetRange(0, end).ToArray());
                        rest.RemoveRange(0, end);
                        return text;
                    }
                    int count = socket.Receive(buffer);
                    // Receiving zero bytes means the peer closed the connection, which is reported
                    // as a reset.
                    if (count == 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                    rest.AddRange(new ArraySegment<byte>(buffer, 0, count));
                }
            }
        }

        /// <summary>
        /// 第一个完整对象结束后的位置，不完整为 0
        /// </summary>
        private static int ObjectEnd(List<byte> bytes)
        {
            int depth = 0;
            bool inString = false, escape = false;
            for (int i = 0; i < bytes.Count; i++)
            {
                // Multi-byte UTF-8 bytes are all 0x80 or above, so they never match the quote,
                // backslash or brace characters.
                char c = (char)bytes[i];
                if (inString)
                {
                    if (escape) escape = false;
                    else if (c == '\\') escape = true;
                    else if (c == '"') inString = false;
                }
                else if (c == '"') inString = true;
                else if (c == '{') depth++;
                else if (c == '}' && depth > 0 && --depth == 0) return i + 1;
            }
            return 0;
        }
    }
}
