/*
 * Shows one message thread as a stack of rows and lets the user reply to it, delete it and, for
 * inbox threads, save it. ShowThreadAsync loads the thread's messages once, reusing AllMessages
 * until Refresh clears it. It then builds the rows through ShowThread and wires the button
 * handlers, but only on its first complete run. Both OnAppearing and Refresh go through it, and
 * spinnerContainer covers the page while work is under way. Send, delete and save leave the page
 * through GoBackOnePage when their call succeeds; when it fails they hide the spinner again and
 * display and report the error.
 */
using Microsoft.AppCenter.Analytics;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Net;

namespace ElneTo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BmailThreadPage : BaseContentPage
    {
        /// <summary>
        /// Shared thread model. Its AllMessages serves as a cache that ShowThreadAsync fills and
        /// Refresh clears.
        /// </summary>
        Thread thread;
        bool isInbox;
        /// <summary>
        /// Set on the first complete run of ShowThreadAsync, so the event handlers are attached
        /// only once per page instance.
        /// </summary>
        bool handlersAdded;

        public BmailThreadPage(Thread thread, bool isInbox)
        {
            InitializeComponent();
            this.spinnerContainer.Opacity = 0.7f;
            this.isInbox = isInbox;
            this.thread = thread;
        }

        public override async Task Refresh()
        {
            spinnerContainer.IsVisible = true;
            // Clearing AllMessages makes ShowThreadAsync fetch the messages again instead of
            // redrawing the cached ones.
            thread.AllMessages = null;
            await ShowThreadAsync();
            spinnerContainer.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The task is not awaited, so OnAppearing returns before loading finishes. Load
            // failures are caught inside ShowThreadAsync.
            ShowThreadAsync().Forget();
        }

        /// <summary>
        /// Requires thread.AllMessages to be loaded already. The container stays hidden while rows
        /// are rebuilt in message order and is shown again at the end.
        /// </summary>
        void ShowThread()
        {
            threadContainer.IsVisible = false;

            // Rows shown before (a Refresh) are cleared, so each call shows one full set of rows.
            threadContainer.Children.Clear();
            foreach(Messages.Message message in thread.AllMessages.AllMessages)
            {
                BmailRow row = new BmailRow();

                // Only the 2 most recent messages should default to expanded, the other should remain collapsed
                if (thread.AllMessages.AllMessages.IndexOf(message) < 2)
                    row.ShowHideDescription();

                // The picture loads without being awaited, so a row can appear before its picture
                // does.
                row.SetAuthorPicture(message.Author.ProfilePic).Forget();
                row.SetAuthorName(message.Author.UserName);
                row.SetDate(message.Date);
                row.SetDescription(message.Content);
                threadContainer.Children.Add(row);
            }

            subject.Text = thread.Subject;
            threadContainer.IsVisible = true;
        }

        async Task ShowThreadAsync() 
        {
            if (thread.AllMessages == null)
            {
                try
                {
                    thread.AllMessages = await Messages.GetMessagesAsync(thread.ThreadId);
                }
                catch (Exception e)
                {
                    // On a load failure no rows are drawn, the buttons and reply bar stay in their
                    // earlier state, and the page navigates back.
                    DisplayException("Sorry, unable to load the messages in this thread", e);
                    Common.ReportError(e);
                    await GoBackOnePage(this);
                    return;
                }
            }
            ShowThread();
            spinnerContainer.IsVisible = false;
            topButtons.IsVisible = true;
            replyLayout.IsVisible = true;

            // Handlers are added only the first time this method runs (OnAppearing and Refresh run
            // it again), so a reply, send or delete tap fires its handler once.
            if (handlersAdded)
                return;
            handlersAdded = true;
            // Whenever the reply button changes size, the bottom bar is reset to its collapsed
            // reply state. Its height is recomputed from the button's new height.
            reply.SizeChanged += (sender, e) =>
            {
                ShowReplyUI();
            };

            reply.OnClicked += delegate
            {
                ShowSendUI();
                // Set the height in code, because on Android, changing IsVisible for both
                // the BmailEditor and the send button at the same time causes this changed
                // text to go unrecognized
                AbsoluteLayout.SetLayoutBounds(replyLayout,
                        new Rectangle(1, 1, 1, reply.Height + replyLayout.Padding.Top * 2 + editor.HeightRequest + replyLayout.Spacing));
            };

            // The reply bar is hidden while the reply is posted. The editor text is HTML-encoded
            // and wrapped in a paragraph, so any markup the user types goes out as literal text.
            // If posting fails, the editor comes back with its text intact.
            send.OnClicked += async delegate
            {
                if (!await CheckInternetConnection()) return;

                this.spinnerContainer.IsVisible = true;
                HideSendReplyUI();

                Analytics.TrackEvent("Sent reply to b-mail thread");
                try
                {
                    await thread.ReplyAsync("<p>" + WebUtility.HtmlEncode(editor.Text) + "</p>");
                    await GoBackOnePage(this);
                }
                catch (Exception e)
                {
                    this.spinnerContainer.IsVisible = false;
                    ShowSendUI();
                    DisplayException("Sorry, we were unable to send your reply", e);
                    Common.ReportError(e);
                }
            };

            delete.OnClicked += async delegate
            {
                if (!await CheckInternetConnection()) return;
                // The spinner shows before the confirm dialog and is hidden again when the seller
                // answers No or the delete fails.
                spinnerContainer.IsVisible = true;

                if (await DisplayAlert("Delete Thread", "Are you certain you want to delete this entire thread?", "Yes", "No"))
                {
                    try
                    {
                        // Deletion goes through the shared Threads instance rather than through
                        // the thread object itself.
                        Threads threads = await Threads.GetInstanceAsync();
                        await threads.DeleteAsync(thread);
                        await BaseContentPage.GoBackOnePage(this);
                    }
                    catch (Exception e)
                    {
                        spinnerContainer.IsVisible = false;
                        Common.ReportError(e);
                        DisplayException("Unable to delete this thread", e);
                    }
                }
                else
                    spinnerContainer.IsVisible = false;
            };

            //Show the save button on the inbox
            if (isInbox)
            {
                save.OnClicked += async delegate
                {
                    if (!await CheckInternetConnection()) return;

                    this.spinnerContainer.IsVisible = true;
                    try
                    {
                        await thread.SaveAsync();
                        await BaseContentPage.GoBackOnePage(this);
                    }
                    catch (Exception e)
                    {
                        this.spinnerContainer.IsVisible = false;
                        DisplayException("Unable to save this thread", e);
                        Common.ReportError(e);
                    }
                };
            }
            else
                save.IsVisible = false;
        }

        /// <summary>
        /// Collapsed state: only the reply button shows, and the editor is emptied and hidden. The
        /// bar's height is set to the button height plus the top padding counted twice, as if
        /// padding were equal above and below. For example, with a 40-unit button and 8 units of
        /// top padding, the height is 40 + 16 = 56.
        /// </summary>
        private void ShowReplyUI()
        {
            editor.Text = "";
            editor.IsVisible = false;
            send.IsVisible = false;

            replyLayout.IsVisible = true;
            reply.IsVisible = true;

            replyLayout.VerticalOptions = LayoutOptions.End;

            AbsoluteLayout.SetLayoutBounds(replyLayout,
                        new Rectangle(1, 1, 1, reply.Height + replyLayout.Padding.Top * 2));
            AbsoluteLayout.SetLayoutFlags(replyLayout, AbsoluteLayoutFlags.All);
        }

        /// <summary>
        /// Expanded state. The reply click handler sets the taller bounds that make room for the
        /// editor and spacing.
        /// </summary>
        private void ShowSendUI()
        {

            reply.IsVisible = false;
            editor.IsVisible = true;
            send.IsVisible = true;
            replyLayout.IsVisible = true;
        }

        /// <summary>
        /// Hides the whole bar, reply button included. A failed send brings it back through
        /// ShowSendUI.
        /// </summary>
        private void HideSendReplyUI()
        {
            replyLayout.IsVisible = false;
        }
    }
}
