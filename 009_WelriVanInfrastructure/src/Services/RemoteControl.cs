namespace WelriVan.Infrastructure.Services
{
    public class RemoteControl
    {
        public static bool isdebug = false;
    }
}
