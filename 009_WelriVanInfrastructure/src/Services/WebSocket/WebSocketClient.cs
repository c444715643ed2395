namespace WelriVan.Infrastructure.Services.WebSocket
{
    public class WebSocketClient
    {
        public static bool isdebug = false;
    }
}
