/*
 * Abstract base for list-row view models that concrete row types fill from a model through
 * ConvertModel, exposing texts, colors, icons, a tap action and up to two context menu items for
 * data binding. Only SecondaryText, SecondaryTextIcon, RowIcon and the two context actions raise
 * PropertyChanged when set. A static queue shared by all rows collects photo downloads with
 * callbacks, which DownloadPhotosAsync works through and then empties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElneTo
{
    public abstract class CommonListViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each concrete row type implements this to populate the properties below from the given
        /// model, tap handler and context menu items.
        /// </summary>
        public abstract void ConvertModel(BaseModel model, Action onTap, List<MenuItem> contextActions);

        /// <summary>
        /// Each entry pairs a callback that receives the downloaded file path with the photo to
        /// fetch; entries accumulate until DownloadPhotosAsync clears them.
        /// </summary>
        public static List<KeyValuePair<Action<string>, Photo>> PhotosToDownload = new List<KeyValuePair<Action<string>, Photo>>();
        public string RightText { get; set; }
        public string MainText { get; set; }
        public string WarningText { get; set; }
        /// <summary>
        /// WarningText has a plain auto-property setter, so changing it raises no notification for
        /// this flag.
        /// </summary>
        public bool IsWarningTextVisible { get { return WarningText != null; } }

        string secondaryText;
        public string SecondaryText
        {
            get
            {
                return secondaryText;
            }
            set
            {
                secondaryText = value;
                OnPropertyChanged("SecondaryText");
            }
        }

        string secondaryTextIcon;
        public string SecondaryTextIcon
        {
            get
            {
                return secondaryTextIcon;
            }
            set
            {
                secondaryTextIcon = value;
                OnPropertyChanged("SecondaryTextIcon");
            }
        }
        /// <summary>
        /// True only for a non-null, non-empty icon; setting SecondaryTextIcon notifies only
        /// "SecondaryTextIcon", not this flag.
        /// </summary>
        public bool IsSecondaryTextIconVisible { get { return SecondaryTextIcon != null && SecondaryTextIcon.Length > 0; } }

        public string TertiaryText { get; set; }
        public bool IsTertiaryTextShowing { get { return TertiaryText != null && TertiaryText.Length > 0; } }

        string rowIcon;
        public string RowIcon
        {
            get
            {
                return rowIcon;
            }
            set
            {
                rowIcon = value;
                OnPropertyChanged("RowIcon");
            }
        }

        public bool IsRowIconVisible { get; set; }

        public Color SecondaryTextColor { get; set; }
        public bool IsNew { get; set; }
        /// <summary>
        /// Always the negation of IsNew.
        /// </summary>
        public bool IsOld { get { return !IsNew; } }
        public Color BackgroundColor { get; set; }

        public Action OnTap { get; set; }

        MenuItem contextAction1;
        public MenuItem ContextAction1
        {
            get
            {
                return contextAction1;
            }
            set
            {
                contextAction1 = value;
                OnPropertyChanged("ContextAction1");
            }
        }

        MenuItem contextAction2;
        public MenuItem ContextAction2
        {
            get
            {
                return contextAction2;
            }
            set
            {
                contextAction2 = value;
                OnPropertyChanged("ContextAction2");
            }
        }

        /// <summary>
        /// Photos are downloaded one at a time in queue order; entries whose RemoteUrl is null are
        /// skipped and their callbacks never run.
        /// </summary>
        public static async Task DownloadPhotosAsync()
        {
            foreach (var entry in PhotosToDownload)
            {
                if (entry.Value.RemoteUrl != null)
                {
                    // The list must not change while this awaits, or the enumerator throws
                    // InvalidOperationException when the loop resumes.
                    string path = await entry.Value.DownloadAsync();
                    Common.RunInMainThread(() =>
                    {
                        entry.Key(path);
                    });
                }
            }

            // If any download throws, this is never reached and every entry stays queued.
            PhotosToDownload.Clear();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
