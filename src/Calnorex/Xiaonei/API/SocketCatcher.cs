/*
 * Sends one raw request over an IPv4 TCP connection and reads the whole reply as UTF-8 text. Calls
 * go in order: construct to connect, call getContent once, then Close. Only one call works because
 * getContent reads until the server closes the connection. Connect, send and receive failures each
 * surface as an ArgumentException with a short message. Besides returning the text, getContent
 * writes a copy, minus its first three characters, to a file in the temporary folder.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Calnorex.Xiaonei.API
{
    internal class SocketCatcher
    {
        private Socket socket;

        public SocketCatcher(string host, int port)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(host, port);
            }
            catch
            {
                socket.Close();
                throw new ArgumentException("Cannot connect to server!");
            }
        }

        public string getContent(byte[] postData)
        {
            string content = "";
            try
            {
                socket.Send(postData, postData.Length, SocketFlags.None);
            }
            catch
            {
                throw new ArgumentException("Send Error!");
            }
            try
            {
                byte[] buffer = new byte[1024];
                // One Decoder is kept across reads, so a multi-byte character split between two
                // 1024-byte chunks is decoded whole; chars is sized for the largest output of one
                // chunk.
                Decoder decoder = Encoding.UTF8.GetDecoder();
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                int count = 0;
                while (true)
                {
                    count = socket.Receive(buffer, buffer.Length, SocketFlags.None);
                    // Receive returns 0 once the peer closes its side, which ends the reply.
                    if (count <= 0)
                        break;
                    content += new string(chars, 0, decoder.GetChars(buffer, 0, count, chars, 0));
                }
            }
            catch
            {
                throw new ArgumentException("Get Data Error!");
            }
            // The same file name is overwritten on every call; the returned string still includes
            // the first three characters.
            StreamWriter writer = new StreamWriter(Path.Combine(Path.GetTempPath(), "2.swf"), false, Encoding.UTF8, 1024);
            writer.Write(content.Length > 3 ? content.Substring(3) : string.Empty);
            writer.Close();
            return content;
        }

        public void Close()
        {
            // Shutdown before Close ends both directions of the connection.
            socket.Shutdown(SocketShutdown.Both);
            socket.Close();
        }
    }
}
