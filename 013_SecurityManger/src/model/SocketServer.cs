using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;

namespace SecurityManger.model
{
    /// <summary>
    /// Plain TCP listener that shows the main window when a client sends JSON code 101.
    /// </summary>
    class SocketServer
    {
        private static Socket listenerSocket;

        public static void StartListening(string ipAddress, int port)
        {
            // 创建监听 IP 和端口的 socket
            IPEndPoint listenEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
            // Held in a static field so StopListening can close it; a second StartListening
            // overwrites the first socket.
            listenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                listenerSocket.Bind(listenEndPoint);
                // 10 is the pending-connection backlog, not a cap on concurrent clients; each
                // accepted client gets its own thread.
                listenerSocket.Listen(10); // 最大连接数

                Console.WriteLine("等待客户端连接...");
                // Blocks forever; closing the socket from StopListening makes Accept throw, which
                // ends the loop through the catch.
                while (true)
                {
                    Socket clientSocket = listenerSocket.Accept();
                    Console.WriteLine("客户端已连接！");

                    // 使用线程处理客户端请求
                    Thread clientThread = new Thread(() => HandleClient(clientSocket));
                    clientThread.Start();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Server Exception: " + ex.Message);
            }
        }

        private static void HandleClient(Socket clientSocket)
        {
            try
            {
                // JSON values are read from the stream one after another, so a message split across
                // reads or several arriving together are each parsed whole.
                using (NetworkStream stream = new NetworkStream(clientSocket, false))
                using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                using (JsonTextReader jsonReader = new JsonTextReader(streamReader) { SupportMultipleContent = true })
                {
                    JsonSerializer serializer = new JsonSerializer();
                    while (jsonReader.Read())
                    {
                        // 尝试将接收到的 JSON 数据解析为对象
                        CommandData commandData = serializer.Deserialize<CommandData>(jsonReader);
                        Console.WriteLine("收到消息: " + JsonConvert.SerializeObject(commandData));

                        // 打印解析后的数据
                        Console.WriteLine($"解析后的数据 - Code: {commandData.Code}, Message: {commandData.Message}");

                        // 执行命令
                        dosomething(commandData.Code);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("HandleClient Exception: " + ex.Message);
            }
            finally
            {
                // Shutdown can throw on an already reset socket; that is caught so Close still runs.
                try
                {
                    clientSocket.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException ex)
                {
                    Console.WriteLine("Shutdown Exception: " + ex.Message);
                }
                clientSocket.Close();
                Console.WriteLine("客户端连接已关闭。");
            }
        }

        /// <summary>
        /// Runs on the client thread; 101 shows the window, other codes are ignored.
        /// </summary>
        public static void dosomething(int code)
        {
                switch (code)
                {
                    case 101:
                        {
                            Console.WriteLine("显示安全管理");
                            ShowMainWindow();

                            break;
                        }
                    default:
                        break;
                }
            
        }

        /// <summary>
        /// The window may only be touched on the UI thread, so the call is handed to its dispatcher.
        /// </summary>
        private static void ShowMainWindow()
        {
            Application.Current.Dispatcher.Invoke(() => MainWindow.Instance.isWindowState(true));
        }

        // 停止监听并关闭服务
        public static void StopListening()
        {
            listenerSocket.Close();
            Console.WriteLine("服务器已停止监听。");
        }
    }
    public class CommandData
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}
