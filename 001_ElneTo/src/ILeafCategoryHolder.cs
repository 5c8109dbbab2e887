/*
 * Contract for anything that can report the name of its selected leaf category.
 */
namespace ElneTo
{

    public interface ILeafCategoryHolder
    {
        string SelectedLeafCategoryName();
    }
}
