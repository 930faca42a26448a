// Stand-in for the phone's launcher (the host's part only): launches the app's MainLauncher activity on the
// phone stand-in, whose network leads to the chat service stand-in (setting CHAT_ADDRESS).

namespace Device
{
    public static class Program
    {
        public static void Main()
        {
            Android.Host.Phone.Start(typeof(DaltaVo.SplashActivity).Assembly);
            Android.Host.Phone.RunConsole();
        }
    }
}
