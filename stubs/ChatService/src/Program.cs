// Stand-in for the chat service (HTTP API + TCP message server) that DaltaVo talks to; not part of the app.
// Serves until Ctrl+C; each JSON line typed on standard input is a request from a visitor or web client.
using System;
using System.Threading;

namespace ChatService;

internal static class Program
{
    static void Main()
    {
        ChatServer server = ChatServer.Start();
        Console.WriteLine("chat service: https 127.0.0.1:" + ChatServer.HttpPort + ", tcp 127.0.0.1:" + ChatServer.TcpPort);
        // stdin is read on a background thread, so EOF keeps the service running and Ctrl+C still ends it.
        var input = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                server.Handle(line);
            }
        });
        input.IsBackground = true;
        input.Start();
        server.WaitForShutdown();
    }
}
