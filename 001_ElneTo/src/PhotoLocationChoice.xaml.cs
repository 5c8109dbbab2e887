/*
 * Shows a camera button, a gallery button and a tappable background, and turns each into a
 * callback the host supplies through the three Set methods. Photo results come from the platform
 * IImageUtil service via DependencyService and reach the host as lists of Photo. The Set methods
 * only attach handlers, so calling one again adds a second handler.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoLocationChoice : ContentView
    {
        public PhotoLocationChoice()
        {
            InitializeComponent();
        }

        public void SetOnPhotoTaken(Action<List<Photo>> handleTakenPhoto, Action<String> displayAlert)
        {
            camera.Clicked += (sender, e) =>
            {
                DependencyService.Get<IImageUtil>().TakePhoto((result) =>
                {
                    // A single camera shot is still wrapped in a list, so both buttons hand the
                    // host the same shape.
                    List<Photo> images = new List<Photo>();
                    images.Add(new Photo(result.Path, false));
                    handleTakenPhoto(images);
                });
            };
        }

        public void SetOnPhotosChosen(Action<List<Photo>> handleChosenPhotos, Action<String> displayAlert)
        {
            gallery.Clicked += (sender, e) =>
            {
                DependencyService.Get<IImageUtil>().ChooseImages((images) =>
                {
                    List<Photo> newList = new List<Photo>();
                    foreach (ImageInfo image in images)
                    {
                        // Null entries or entries without a path are skipped; if every entry is
                        // skipped, the host still gets an empty list.
                        if (image != null && image.Path != null)
                        {
                            // Each gallery image is replaced by the path of the copy ResizeAndSave
                            // returns, while a camera shot's path is used as it is.
                            var resizedImage = DependencyService.Get<IImageUtil>().ResizeAndSave(image.Path, 1000);
                            newList.Add(new Photo(resizedImage.Path, false));
                        }
                    }
                    handleChosenPhotos(newList);
                });
            };
        }

        public void SetOnCancel(Action onCancel)
        {
            TapGestureRecognizer tapClose = new TapGestureRecognizer();
            tapClose.Command = new Command((obj) =>
            {
                onCancel();
            });

            // Tapping the upper background counts as cancelling.
            upperBackground.GestureRecognizers.Add(tapClose);
        }
    }
}
