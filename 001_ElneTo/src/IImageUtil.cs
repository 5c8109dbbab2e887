/*
 * Platform contract for image work: resizing and saving to a size limit, downloading with
 * resizing, reading bytes, picking or taking photos through callbacks, mapping remote URLs to
 * local paths and checking whether an image has expired.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElneTo
{

    public interface IImageUtil
    {
        ImageInfo ResizeAndSave(string imagePath, int largestDimension);
        Task<string> DownloadImageAsync(string url, int resizeTo);
        byte[] GetBytesFromImage(string pathToImage);
        void ChooseImages(System.Action<List<ImageInfo>> actionOnPicked);
        void TakePhoto(System.Action<ImageInfo> actionOnTaken);
        string TryGetLocalPath(string remoteUrl);
        bool HasImageExpired(string imagePath);
    }
}
