using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ElneTo
{
    /// <summary>
    /// Singleton holding one page of threads for each mail box, plus the inbox unread count.
    /// </summary>
    public class Threads : BaseSingletonModel
    {
        /// <summary>
        /// The order matches the tabs, so (int)box is the tab index.
        /// </summary>
        public enum Box { Inbox, Saved, Sent }

        public const int InvalidNumUnreadMessages = -1;

        /// <summary>
        /// Stays InvalidNumUnreadMessages while the count cannot be fetched.
        /// </summary>
        public int UnreadMessages { get; private set; } = InvalidNumUnreadMessages;

        private readonly Dictionary<Box, PageContainer<Thread>> boxes = new Dictionary<Box, PageContainer<Thread>>
        {
            { Box.Inbox, new PageContainer<Thread>() },
            { Box.Saved, new PageContainer<Thread>() },
            { Box.Sent, new PageContainer<Thread>() },
        };

        public static async Task<Threads> GetInstanceAsync()
        {
            var retrieveThreads = !HasValueForType(typeof(Threads));
            var threads = (Threads) SingletonInstance(typeof(Threads), () => new Threads());
            if (retrieveThreads)
                await threads.ReloadAsync();
            return threads;
        }

        private Threads()
        {
        }

        /// <summary>
        /// Items is null when the last fetch of that box failed.
        /// </summary>
        public PageContainer<Thread> GetThreadsOfType(Box box)
        {
            return boxes[box];
        }

        /// <summary>
        /// Loads the current page of every box and the unread count. A failed fetch is reported
        /// and leaves that box's Items null (or the count invalid) rather than throwing.
        /// </summary>
        public async Task ReloadAsync()
        {
            foreach (var box in boxes.Keys.ToList())
            {
                var container = boxes[box];
                try
                {
                    var response = await LandeTor.GetThreadsAsync(container.CurrPage, box == Box.Saved, box == Box.Sent, box == Box.Inbox);
                    var lists = response["getMessageListsResponse"];
                    container.NumItemsAcrossAllPages = ExtractInt(lists["totalEntries"]);
                    container.Items = lists["messageLists"].Select(thread => new Thread(thread)).ToList();
                }
                catch (Exception e)
                {
                    Common.ReportError(e);
                    container.Items = null;
                }
            }

            try
            {
                var response = await LandeTor.GetUnreadThreads();
                UnreadMessages = ExtractInt(response["getMessageListsResponse"]["unreadCount"]);
            }
            catch (Exception e)
            {
                Common.ReportError(e);
                UnreadMessages = InvalidNumUnreadMessages;
            }
            TimeLastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Deletes the thread on the server, then drops it from the loaded boxes. On failure it
        /// throws and the boxes keep the thread.
        /// </summary>
        public async Task DeleteAsync(Thread thread)
        {
            await LandeTor.DeleteThreadAsync(thread.ThreadId);
            foreach (var container in boxes.Values)
            {
                if (container.Items != null && container.Items.RemoveAll(t => t.ThreadId == thread.ThreadId) > 0)
                    container.NumItemsAcrossAllPages--;
            }
        }
    }
}
