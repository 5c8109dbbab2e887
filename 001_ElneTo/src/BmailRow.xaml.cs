/*
 * Shows one message of a thread as a row: a tappable header with the author's picture, name, date
 * and time, and an HTML description under it that can be collapsed. The owning page creates a row,
 * may call ShowHideDescription to expand it, and fills it through the setter methods. Tapping the
 * header toggles the description after that.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BmailRow: ContentView
	{
		public BmailRow()
		{
			InitializeComponent();

            description.ShouldRenderHtml = true;

            // Make the whole thing tappable add a gesture recognizer to the container
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                ShowHideDescription();
            };

            basicsContainer.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Each call flips the description's current visibility and keeps the arrow icon in step:
        /// drop-up while expanded, drop-down while collapsed. Calling it twice returns the row to
        /// its starting state.
        /// </summary>
        public void ShowHideDescription() 
        {
            if (!descriptionContainer.IsVisible)
            {
                arrow.LeftIcon = Common.GetPathToImage("ic_arrow_drop_up");
                descriptionContainer.IsVisible = true;
            }
            else 
            {
                arrow.LeftIcon = Common.GetPathToImage("ic_arrow_drop_down");
                descriptionContainer.IsVisible = false;
            }
        }

        public void SetDescription(string descriptionStr)
        {
            description.Text = descriptionStr;
        }

        /// <summary>
        /// An already-downloaded photo is shown from its local path. Otherwise the download is
        /// awaited, and the source is set only if a path comes back, so a null result leaves the
        /// picture unchanged.
        /// </summary>
        public async Task SetAuthorPicture(Photo photo) 
        {
            if (photo.IsDownloaded())
            {
                authorPicture.Source = photo.LocalPath;
            }
            else
            {
                string thumbnailPath = await photo.DownloadAsync();
                if (thumbnailPath != null)
                    authorPicture.Source = thumbnailPath;
            }
        }

        public void SetAuthorName(string authorName) 
        {
            author.Text = authorName;
        }

        public void SetDate(DateTime d) 
        {
            // MMM d, yyyy gives the abbreviated month, the day without a leading zero and a
            // four-digit year. hh:mm tt gives a zero-padded 12-hour time with an AM/PM designator.
            // Both follow the current culture.
            date.Text = String.Format("{0:MMM d, yyyy}", d);
            timestamp.Text = String.Format("{0:hh:mm tt}", d);
        }
    }
}
