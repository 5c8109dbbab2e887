/*
 * Contract that supplies the nav bar icon and opens a website, returning a bool.
 */
namespace ElneTo
{

    public interface INavUtil
    {
        string GetNavBarIcon();
        bool Browse(string websiteUrl);
    }
}
