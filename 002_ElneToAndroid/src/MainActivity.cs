/*
 * Hosts the Xamarin.Forms app on Android. At start-up it stores screen size, device, language,
 * version and any notification target in static App fields, registers for push messaging, requests
 * storage and camera permissions, and then loads App. It also carries out image picking: a caller
 * stores a callback with SetOnImagesPickedFromGallery or SetOnPictureTaken (and sets PhotoTaken
 * for the camera) before the result arrives. OnActivityResult then turns each returned URI into a
 * file path with GetPathToImage, resizes it through ImageUtil_Android and hands the results to the
 * stored callback once. Back presses go to the popup library first.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Provider;
using AndroidX.Core.App;
using Android.Widget;
using ElneTo.Android;
using Java.IO;
using Java.Util;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions;
using Rg.Plugins.Popup;
using Xamarin.Forms.Platform.Android;

namespace ElneTo.Android
{
    /// <summary>
    /// Listing ScreenSize and Orientation means rotation does not recreate the activity, so
    /// OnCreate and the App fields it sets are not rerun on rotation.
    /// </summary>
    [Activity(Label = "ElneTo", Theme = "@style/CustomActionBarTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsApplicationActivity
    {

        Action<List<ImageInfo>> onImagesPickedFromGallery;
        Action<ImageInfo> onPictureTaken;
        public File PhotoTaken { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Popup.Init(this);

            // Density converts pixels to density-independent units, e.g. WidthPixels 1080 at
            // Density 3.0 gives ScreenWidth 360, with any fraction dropped by the int cast.
            App.Scale = Resources.DisplayMetrics.Density;
            App.ScreenWidth = (int)(Resources.DisplayMetrics.WidthPixels / App.Scale);
            App.ScreenHeight = (int)(Resources.DisplayMetrics.HeightPixels / App.Scale);

            App.DeviceDescriptor = GetDeviceName() + " with Android Version " + Build.VERSION.Release;

            // The locale is only read on versions newer than M; on older ones App.Language is not
            // set here.
            if (Build.VERSION.SdkInt > BuildVersionCodes.M)
                App.Language = Locale.GetDefault(Locale.Category.Display).Language;

            App.IsAndroid = true;
            // App.AppVersion gets the version name string, while push registration on the next
            // line receives the numeric code from GetAppVersion.
            App.AppVersion = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            GoogleCloudMessagingUtil.Register(this, GetAppVersion(this), false);
            // A tapped push notification (GcmNotificationListenerService) starts this activity with
            // the message's type; without one, or with a type the app doesn't know, it stays
            // Unrecognized.
            Enum.TryParse(Intent.GetStringExtra("notificationTypeValue"), out App.ForNotificationWhereToNavigateTo);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                GetPermissions();

            // Forms must be initialised before App is constructed and loaded.
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }

        public override void OnBackPressed()
        {
            // Popup handles back first and calls the base handler only when no popup consumed it.
            Popup.SendBackPressed(base.OnBackPressed);
        }

        /// <summary>
        /// Returns the package's numeric version code; any failure is reported to App Center
        /// Crashes and yields int.MinValue instead of throwing.
        /// </summary>
        public static int GetAppVersion(Context context)
        {
            try
            {
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return int.MinValue;
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Records that the selection went past the limit, so that a single toast is shown
            // after the loop rather than one per extra item.
            bool isAtLimit = false;
            List<ImageInfo> images = new List<ImageInfo>();
            var imageUtil = new ImageUtil_Android();
            try
            {
                if (resultCode == Result.Ok && data != null)
                {
                    //multi file 
                    if (data.ClipData != null)
                    {
                        for (int i = 0; i < data.ClipData.ItemCount; i++)
                        {
                            // Indices 0 to 14 are processed; reaching index 15 means a 16th item
                            // exists, so 20 selected images give 15 ImageInfo entries plus the
                            // toast.
                            if (i > 14)
                            {
                                isAtLimit = true;
                                break;
                            }
                            var uri = data.ClipData.GetItemAt(i).Uri;
                            // Each pick is passed by file path to ResizeAndSave with 1000 as its
                            // size argument, and the returned ImageInfo, not the URI, goes to the
                            // caller.
                            ImageInfo resized = imageUtil.ResizeAndSave(GetPathToImage(uri), 1000);
                            images.Add(resized);
                        }
                    }
                    //single file
                    else
                    {
                        var uri = data.Data;
                        ImageInfo resized = imageUtil.ResizeAndSave(GetPathToImage(uri), 1000);
                        images.Add(resized);
                    }
                    if (isAtLimit)
                        Toast.MakeText(Xamarin.Forms.Forms.Context, "Only the top 15 images will be added", ToastLength.Long).Show();
                }
                // The gallery callback runs even for a cancelled or empty result, receiving an
                // empty list, and is cleared so it fires once per pick.
                if (onImagesPickedFromGallery != null)
                {
                    onImagesPickedFromGallery(images);
                    onImagesPickedFromGallery = null;
                }
                // Camera results reuse this path; the photo is handed on only when the shot was
                // taken, and the photo file and callback are both cleared after one result.
                if (onPictureTaken != null && PhotoTaken != null)
                {
                    if (resultCode == Result.Ok)
                    {
                        var image = imageUtil.ResizeAndSave(PhotoTaken.AbsolutePath, 1000);
                        onPictureTaken(image);
                    }
                    onPictureTaken = null;
                    PhotoTaken = null;
                }
            }
            catch (Exception e)
            {
                Toast.MakeText(Xamarin.Forms.Forms.Context, "Unable to open, error:" + e, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Stores a one-shot callback that OnActivityResult invokes and then clears, so it must be
        /// set again before each pick.
        /// </summary>
        public void SetOnImagesPickedFromGallery(Action<List<ImageInfo>> action)
        {
            onImagesPickedFromGallery = action;
        }

        /// <summary>
        /// The camera callback is used only while PhotoTaken is also set, because OnActivityResult
        /// reads the photo from that file.
        /// </summary>
        public void SetOnPictureTaken(Action<ImageInfo> action)
        {
            onPictureTaken = action;
        }

        /// <summary>
        /// Hands permission results to the Permissions plugin so it can see the outcome of the
        /// requests it made.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        void GetPermissions()
        {
            // Only write permission is checked; if it is missing, read, write and camera are
            // requested together with request code 0.
            if (CheckSelfPermission(global::Android.Manifest.Permission.WriteExternalStorage) != global::Android.Content.PM.Permission.Granted)
            {
                RequestPermissions(new String[] { global::Android.Manifest.Permission.ReadExternalStorage, global::Android.Manifest.Permission.WriteExternalStorage, global::Android.Manifest.Permission.Camera }, 0);
            }
        }

        //used this rather than getting path directly as I got a private access error to media store
        string GetPathToImage(global::Android.Net.Uri uri)
        {
            // Resolves the URI in two queries. The first reads column 0 of its row and keeps the
            // text after the last colon, e.g. "image:42" gives "42", or the whole string if there
            // is no colon. The second looks that id up in external MediaStore images and returns
            // the Data column.
            string id = "";
            using (var cursor = ContentResolver.Query(uri, null, null, null, null))
            {
                cursor.MoveToFirst();
                var documentId = cursor.GetString(0);
                id = documentId.Substring(documentId.LastIndexOf(":") + 1);
            }

            string path = null;
            string selector = MediaStore.Images.Media.InterfaceConsts.Id + " =? ";
            using (var cursor = ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, null, selector, new string[] { id }, null))
            {
                // When this query returns no cursor, the caller gets a null path.
                if (cursor == null) return path;
                var columnIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                cursor.MoveToFirst();
                path = cursor.GetString(columnIndex);
            }

            return path;
        }

        string GetDeviceName()
        {
            string manufacturer = Build.Manufacturer;
            string model = Build.Model;
            // Avoids repeating the maker, e.g. manufacturer "Maker" with model "Maker M1" gives
            // "Maker M1", and with model "M1" also gives "Maker M1"; the prefix check is
            // case-sensitive.
            if (model.StartsWith(manufacturer))
            {
                return model;
            }
            return manufacturer + " " + model;
        }

    }
}
