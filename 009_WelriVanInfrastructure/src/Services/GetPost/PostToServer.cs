namespace WelriVan.Infrastructure.Services.GetPost
{
    public class PostToServer
    {
        public static bool isdebug = false;
    }
}
