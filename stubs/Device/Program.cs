// Stand-in for the phone's launcher (the host's part only): routes the phone's HTTP through the chat
// service stand-in as its proxy (setting CHAT_PROXY) and launches the app's MainLauncher activity.
using System;
using System.Net;
using System.Net.Http;

namespace Device
{
    public static class Program
    {
        public static void Main()
        {
            HttpClient.DefaultProxy = new WebProxy(Environment.GetEnvironmentVariable("CHAT_PROXY") ?? "http://127.0.0.1:5080");
            Android.Host.Phone.Start(typeof(DaltaVo.SplashActivity).Assembly);
            Android.Host.Phone.RunConsole();
        }
    }
}
