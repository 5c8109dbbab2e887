using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ElneTo
{
    /// <summary>
    /// One mail thread as listed in a box; its messages are loaded separately into AllMessages.
    /// </summary>
    public class Thread : BaseModel
    {
        public string ThreadId { get; private set; }
        public string Subject { get; private set; }
        public DateTime MostRecentDate { get; private set; }
        /// <summary>
        /// The people in the thread, two or more, in the order the server lists them.
        /// </summary>
        public List<UserInfo> Authors { get; private set; }
        public bool ContainsNewEmail { get; private set; }

        /// <summary>
        /// Null until the messages are loaded, or after they are cleared to force a reload.
        /// </summary>
        public Messages AllMessages { get; set; }

        /// <summary>
        /// Reads one entry of getMessageListsResponse.messageLists.
        /// </summary>
        public Thread(JToken json)
        {
            ThreadId = ExtractString(json["messageListID"]);
            Subject = ExtractString(json["subject"]);
            MostRecentDate = ExtractDateTime(json["mostRecentDate"]);
            ContainsNewEmail = (bool?)json["hasUnread"] == true;
            Authors = json["authors"].Select(author => new UserInfo(ExtractString(author["userName"]), ExtractString(author["avatarUrl"]))).ToList();
            TimeLastUpdated = DateTime.Now;
        }

        /// <summary>
        /// html is sent as the message body as it is.
        /// </summary>
        public async Task ReplyAsync(string html)
        {
            await LandeTor.ReplyAsync(html, ThreadId);
        }

        public async Task SaveAsync()
        {
            await LandeTor.SaveMessageListAsync(ThreadId);
        }

        public async Task MarkRead()
        {
            await LandeTor.MarkMessageListAsRead(ThreadId);
            ContainsNewEmail = false;
        }
    }
}
