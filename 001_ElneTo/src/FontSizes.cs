namespace ElneTo
{
    /// <summary>
    /// Font size choice for a line of TwoLineButton; no sizes are defined yet, so the fields stay
    /// null.
    /// </summary>
    public class FontSizes
    {
    }
}
