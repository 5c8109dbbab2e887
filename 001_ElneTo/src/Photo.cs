using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElneTo
{
    /// <summary>
    /// A picture known by a remote URL, a local file path, or both once the URL has been
    /// downloaded. Bundled images are local from the start and never expire.
    /// </summary>
    public class Photo
    {
        /// <summary>
        /// Downloads are resized so their longest side is at most this many pixels, as picked and
        /// taken photos are.
        /// </summary>
        const int LargestDimension = 1000;

        readonly bool isBundled;

        public string LocalPath { get; private set; }
        public string RemoteUrl { get; private set; }

        public Photo(string pathOrUrl) : this(pathOrUrl, false)
        {
        }

        /// <summary>
        /// An http or https address becomes the RemoteUrl; anything else non-empty is a local
        /// path. isBundled is true only for images shipped with the app.
        /// </summary>
        public Photo(string pathOrUrl, bool isBundled)
        {
            this.isBundled = isBundled;
            if (string.IsNullOrEmpty(pathOrUrl))
                return;
            if (!isBundled && Uri.TryCreate(pathOrUrl, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                RemoteUrl = pathOrUrl;
            else
                LocalPath = pathOrUrl;
        }

        /// <summary>
        /// A photo with a URL counts as downloaded while a cached copy exists that has not
        /// expired; the cache is looked up the first time. A photo with only a local path always
        /// counts as downloaded.
        /// </summary>
        public bool IsDownloaded()
        {
            if (isBundled || RemoteUrl == null)
                return LocalPath != null;

            var imageUtil = DependencyService.Get<IImageUtil>();
            if (LocalPath == null)
                LocalPath = imageUtil.TryGetLocalPath(RemoteUrl);
            return LocalPath != null && !imageUtil.HasImageExpired(LocalPath);
        }

        /// <summary>
        /// Fetches the remote picture unless it is already downloaded, and returns the local path
        /// (null if there is neither a URL nor a path, or the download gave none).
        /// </summary>
        public async Task<string> DownloadAsync()
        {
            if (RemoteUrl == null || IsDownloaded())
                return LocalPath;

            LocalPath = await DependencyService.Get<IImageUtil>().DownloadImageAsync(RemoteUrl, LargestDimension);
            return LocalPath;
        }

        public Photo Copy()
        {
            return (Photo)MemberwiseClone();
        }
    }
}
