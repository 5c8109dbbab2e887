/*
 * A content view that switches between an empty placeholder frame and a frame showing a photo,
 * with an optional delete control and a main marker. AddPhotoAsync records the photo and shows it,
 * first downloading it behind a spinner when it has a remote URL but no local copy. RemovePhoto
 * restores the placeholder and clears DisplayPhoto, and the delete handler runs it before the
 * caller's action. Each SetOnClicked or SetOnDeleted call adds a handler rather than replacing
 * one.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    public partial class ChoosePhotoButton : ContentView
    {
        public Photo DisplayPhoto { get; private set; }

        public ChoosePhotoButton()
        {
            InitializeComponent();
            imageButton.IsOnlyImage = true;
        }

        public void SetOnClicked(Action a)
        {
            innerButton.OnClicked += () => a();
        }

        public void SetOnDeleted(Action a)
        {
            deletePhoto.OnClicked += () =>
            {
                RemovePhoto();
                a();
            };
        }

        public void RemovePhoto()
        {
            frame.IsVisible = true;
            frameWithPhoto.IsVisible = false;
            deletePhotoFrame.IsVisible = false;
            main.IsVisible = false;
            DisplayPhoto = null;
        }

        public async Task AddPhotoAsync(Photo photo, bool isMain = false, bool shouldShowDelete = true, bool shouldMakeSquare = true)
        {
            // A null photo leaves the view and DisplayPhoto unchanged.
            if (photo == null) return;

            // Set before any download, so DisplayPhoto is already non-null while the placeholder
            // still shows.
            DisplayPhoto = photo;
            if (photo.RemoteUrl != null && !photo.IsDownloaded())
            {
                spinner.IsVisible = true;
                spinner.IsRunning = true;

                await photo.DownloadAsync();

                // View changes after the await go through Common.RunInMainThread.
                Common.RunInMainThread(() =>
                {
                    spinner.IsVisible = false;
                    ShowLocalPhoto(photo, isMain, shouldShowDelete, shouldMakeSquare);
                });
            }
            else if (photo.IsDownloaded())
            {
                ShowLocalPhoto(photo, isMain, shouldShowDelete, shouldMakeSquare);
            }
        }

        private void ShowLocalPhoto(Photo photo, bool isMain, bool shouldShowDelete, bool shouldMakeSquare = true)
        {
            frame.IsVisible = false;
            frameWithPhoto.IsVisible = true;
            deletePhotoFrame.IsVisible = shouldShowDelete;
            // The main marker is only switched on here; only RemovePhoto hides it again.
            if (isMain) main.IsVisible = true;
            if (shouldMakeSquare)
            {
                imageButton.LeftIconAspectRatio = 1;
                // Height is -1 until the button has been laid out, so the height request is only
                // pinned once a real height exists.
                if (imageButton.Height > -1) imageButton.HeightRequest = imageButton.Height;
            }
            else
            {
                imageButton.LeftIconAspectRatio = 0;
            }
            imageButton.LeftIcon = photo.LocalPath;
        }
    }
}
