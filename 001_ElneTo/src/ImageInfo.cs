namespace ElneTo
{
    /// <summary>
    /// Image information
    /// </summary>
    public class ImageInfo
    {
        /// <summary>
        /// Path of the image
        /// </summary>
        public string Path { set; get; }

        /// <summary>
        /// Width of the image, in pixels
        /// </summary>
        public int Width { set; get; }

        /// <summary>
        /// Height of the image, in pixels
        /// </summary>
        public int Height { set; get; }
    }

}
