/*
 * Contract for clearing the web view cache.
 */
namespace ElneTo
{

    public interface IWebViewUtil
    {
        void ClearWebViewCache();   
    }
}
