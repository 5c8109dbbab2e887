/*
 * Shows mail threads in three boxes (Inbox, Saved, Sent), each in its own list control, with a tab
 * strip to switch between them and page arrows for the selected box. Refresh runs on every
 * appearance: it shows a spinner, rebuilds the tabs, loads or reloads the shared Threads data,
 * then on the main thread fills all three lists and the arrows. SetListSource turns one box's
 * threads into rows with open and delete actions. The visibility helpers swap the spinner for the
 * list of selectedBox, which also drives the tabs and the pagination.
 */
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedBmailPage : BaseContentPage
    {
        /// <summary>
        /// Stays null until the first Refresh finishes; tab taps are ignored while it is null.
        /// </summary>
        private Threads threads;
        /// <summary>
        /// Chooses which list is shown, which box the page arrows act on and which tab is
        /// highlighted; it starts at the enum's default value.
        /// </summary>
        private Threads.Box selectedBox;
        private Dictionary<Threads.Box, CommonList> listForBox;

        public TabbedBmailPage()
        {
            Title = "Mail";
            InitializeComponent();
            Analytics.TrackEvent("Opened BMail Page");
            // Lets every helper reach a box's list control by its box value.
            listForBox = new Dictionary<Threads.Box, CommonList> {
                { Threads.Box.Inbox, this.inbox },
                { Threads.Box.Saved, this.saved },
                { Threads.Box.Sent, this.sent },
            };
            // The page shows a loading state from construction until OnAppearing's Refresh fills
            // the lists.
            ShowSpinner();
        }

        public override async Task Refresh()
        {
            HideAllLists();
            ShowSpinner();
            SetUpTabs();
            // The first call fetches the instance; later calls reload that same object, which the
            // row and refresh closures already hold.
            if (threads == null) {
                threads = await Threads.GetInstanceAsync();
            } else {
                await threads.ReloadAsync();
            }
            // The work after the awaits touches views, so it runs on the main thread.
            Common.RunInMainThread(() => {
                HideSpinnerShowThreadList();
                DisplayThreadsAsync(shouldResetListSources: true).Forget();
                // An unread count of 3 gives "3 new" under the Inbox tab, and zero gives an empty
                // string, which clears it.
                tabs.SetSubTextOfTab((int)Threads.Box.Inbox, (threads.UnreadMessages > 0 ? threads.UnreadMessages.ToString() + " new" : ""));
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Refresh().Forget();
        }

        /// <summary>
        /// Builds exactly one of three contents: a warning row when Items is null, a "no mail" row
        /// when it is empty, or one row per thread.
        /// </summary>
        private void SetListSource(Threads.Box box)
        {
            ObservableCollection<CommonListViewModel> threadModels = new ObservableCollection<CommonListViewModel>();
            if (threads.GetThreadsOfType(box).Items == null)
            {
                var noThreadsFound = new MissingDataViewModel();
                noThreadsFound.WarningText = "Sorry, we were unable to get the messages in this box; try refreshing";
                threadModels.Add(noThreadsFound);
            }
            else if (threads.GetThreadsOfType(box).Items.Count == 0)
            {
                var noThreadsYet = new MissingDataViewModel();
                noThreadsYet.WarningText = "You have no mail in this box";
                threadModels.Add(noThreadsYet);
            }
            else
            {
                foreach (Thread t in threads.GetThreadsOfType(box).Items)
                {
                    var deleteItem = new MenuItem
                    {
                        Text = "Delete",
                        IsDestructive = true
                    };

                    // The row is removed from the list before the delete call returns. If either
                    // step throws, the error is reported and shown, and all three lists are
                    // rebuilt from the current threads data.
                    deleteItem.Clicked += async (sender, e) => {
                        try {
                            listForBox[box].Delete(sender, null);
                            await threads.DeleteAsync(t);
                        } catch (Exception error) {
                            Common.ReportError(error);
                            DisplayException("Unable to delete this thread", error);
                            DisplayThreadsAsync(shouldResetListSources: true).Forget();
                        }
                    };

                    var model = new BmailThreadViewModel();
                    // A tap awaits navigation to the thread page and only then marks the thread
                    // read, and only if it holds new mail.
                    model.ConvertModel(t, async () => {
                        var page = new BmailThreadPage(t, isInbox: box == Threads.Box.Inbox);
                        await NavigateTo(Navigation, page);
                        if (t.ContainsNewEmail) {
                            await t.MarkRead();
                        } 
                    }, contextActions: new List<MenuItem> { deleteItem });
                    threadModels.Add(model);
                }
            }

            listForBox[box].SetSource(threadModels);
            // Pull-to-refresh reloads the data for every box but rebuilds the tabs and only this
            // box's list.
            listForBox[box].SetRefresh(async () => {
                await threads.ReloadAsync();
                SetUpTabs();
                SetListSource(box);
            });
        }

		/// <summary>
		/// With the flag false, as on a tab switch, the list sources are kept and only the arrows
		/// and the visible list change.
		/// </summary>
		private async Task DisplayThreadsAsync(bool shouldResetListSources = true)
		{
            if (shouldResetListSources) {
                SetListSource(Threads.Box.Inbox);
                SetListSource(Threads.Box.Sent);
                SetListSource(Threads.Box.Saved);
            }

            View paginationContent = null;
            pagination.Content = null;
            // The arrows are built inside Task.Run and are attached only after the await
            // completes.
            await Task.Run(() => {
                paginationContent = Common.BuildPageArrows(threads.GetThreadsOfType(selectedBox), async (int newPageNum) => {
                    HideAllLists();
                    farBackground.BackgroundColor = Color.White;
                    ShowSpinner();
                    // A page change sets CurrPage on the selected box, reloads, and then rebuilds
                    // every list.
                    threads.GetThreadsOfType(selectedBox).CurrPage = newPageNum;
                    await threads.ReloadAsync();
                    DisplayThreadsAsync(shouldResetListSources: true).Forget();
                });
            });
            pagination.Content = paginationContent;
            HideSpinnerShowThreadList();

            // Photos download after the list is visible, so rows appear before their images.
            await CommonListViewModel.DownloadPhotosAsync();
		}

        private void ShowSpinner()
        {
            farBackground.BackgroundColor = Color.White;
            pagination.Content = null;
            spinner.IsRunning = true;
            spinner.IsVisible = true;
            HideAllLists();
        }

        private void HideAllLists()
        {
            inbox.IsVisible = false;
            saved.IsVisible = false;
            sent.IsVisible = false;
        }

        private void HideSpinnerShowThreadList()
        {
            spinner.IsRunning = false;
            spinner.IsVisible = false;
            farBackground.BackgroundColor = Common.BgColor;
            // Only the list visibility goes through the main-thread helper; the spinner and
            // background are set on the calling thread.
            Common.RunInMainThread(() => {
                HideAllLists();
                listForBox[selectedBox].IsVisible = true;
                tabs.IsVisible = true;
            });
        }

        private void SetUpTabs()
        {
            Action<Threads.Box> UpdateBox = (targetBoxType) =>
            {
                if (threads == null) { return; }
                ShowSpinner();
                selectedBox = targetBoxType;
                pagination.Content = null;
                DisplayThreadsAsync(shouldResetListSources: false).Forget();
            };

            // The three lists must be the same length. Each box's integer value is used as a tab
            // index, so the tab order has to match the enum.
            tabs.ConfigureTabs(new List<string> { "Inbox", "Saved", "Sent" }, new List<string> { "", "", "" }, new List<Action> {
                () => { UpdateBox(Threads.Box.Inbox); },
                () => { UpdateBox(Threads.Box.Saved); },
                () => { UpdateBox(Threads.Box.Sent); }
            },
            Common.BmailColor,
            selectedTab: (int)this.selectedBox);
        }
    }
}
