using System;
using System.IO;
using Android.Host;
using ChatService;
using SELBENOR.Config;
using SELBENOR.Controller;

namespace DaltaVo.Tests
{
    /// <summary>The chat service in-process and the app started on the phone stand-in, as the Device does.</summary>
    public class AppSession : IDisposable
    {
        public const string Visitor = "71b0380f-6851-43cb-a551-c6aa5f2e5f3c";
        public readonly ChatServer Server;

        public AppSession(bool login = true, Action beforeStart = null)
        {
            string folder = Path.Combine(Path.GetTempPath(), "daltavo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ValueString.DBPath = Path.Combine(folder, "{0}.db3");
            DataSouse.socketClose = false;
            DataSouse.socket = null;
            DataSouse.GetMessage.Clear();
            DataSouse.GetActivityMessage.Clear();
            DataSouse.listActivity.Clear();
            beforeStart?.Invoke();
            Server = ChatServer.Start();
            Phone.Start(typeof(SplashActivity).Assembly);
            if (login)
            {
                Login("zhangwei", "zw123456");
            }
        }

        /// <summary>Runs the commands on the screen; returns all they printed.</summary>
        public string Do(params string[] commands)
        {
            string printed = string.Empty;
            foreach (string command in commands)
            {
                printed += Phone.Command(command);
            }
            return printed;
        }

        /// <summary>Looks at the screen until done says so, at most ten seconds; returns the last look.</summary>
        public string Until(Func<string, bool> done)
        {
            string screen = Phone.Command("screen");
            for (int i = 0; i < 40 && !done(screen); i++)
            {
                screen = Do("wait 0.25", "screen");
            }
            return screen;
        }

        public string Until(string text)
        {
            return Until(screen => screen.Contains(text));
        }

        public string Login(string userNo, string password)
        {
            return Until("== LoginActivity") + Do("type editTextUserNo " + userNo, "type editTextPassword " + password, "tap buttonLogin", "wait 2");
        }

        /// <summary>Acts as a visitor or web client typing a line on the service's standard input.</summary>
        public void Send(string json)
        {
            Server.Handle(json);
        }

        public void Dispose()
        {
            DataSouse.socketClose = true;
            DataSouse.socket?.Close();
            Phone.Stop();
            Server.Stop();
        }
    }
}
