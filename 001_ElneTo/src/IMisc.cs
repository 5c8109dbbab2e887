/*
 * Contract for platform helpers: an HttpClient, a sleep, and an online check.
 */
namespace ElneTo
{

    public interface IMisc
    {
        System.Net.Http.HttpClient HttpClient();
        void Sleep(int milliseconds);
        bool IsOnline();
    }
}
