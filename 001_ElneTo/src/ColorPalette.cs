using Xamarin.Forms;

namespace ElneTo
{
    /// <summary>
    /// Named colours used by the newer controls.
    /// </summary>
    public static class ColorPalette
    {
        public static Color INACTIVE_ORANGE = Color.FromHex("f7c89b");
    }
}
