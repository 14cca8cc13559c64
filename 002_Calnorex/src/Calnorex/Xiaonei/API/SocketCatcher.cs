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
                throw new ArgumentException("Cannot connect to server!");
            }
        }

        public string getContent(byte[] postData)
        {
            string content = "";
            StreamWriter writer = new StreamWriter("c:\\2.swf", false, Encoding.UTF8, 1024);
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
                int count = 0;
                while (true)
                {
                    count = socket.Receive(buffer, buffer.Length, SocketFlags.None);
                    if (count <= 0)
                        break;
                    content += Encoding.UTF8.GetString(buffer, 0, count);
                }
            }
            catch
            {
                throw new ArgumentException("Get Data Error!");
            }
            writer.Write(content.Substring(3));
            writer.Close();
            return content;
        }

        public void Close()
        {
            socket.Shutdown(SocketShutdown.Both);
            socket.Close();
        }
    }
}
