using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace ElneTo
{
    /// <summary>
    /// The messages of one thread, newest first.
    /// </summary>
    public class Messages
    {
        public class Message
        {
            public UserInfo Author { get; set; }
            public DateTime Date { get; set; }
            /// <summary>
            /// The message body as HTML.
            /// </summary>
            public string Content { get; set; }
        }

        public List<Message> AllMessages { get; private set; }

        public static async Task<Messages> GetMessagesAsync(string threadId)
        {
            JObject resp = await LandeTor.GetMessagesAsync(threadId);
            // The server may send the messages in any order, so they are sorted here.
            return new Messages
            {
                AllMessages = resp["getMyPersonalMessagesResponse"]["messages"].Select(message => new Message
                {
                    Author = new UserInfo(BaseModel.ExtractString(message["author"]?["userName"]), BaseModel.ExtractString(message["author"]?["avatarUrl"])),
                    Date = BaseModel.ExtractDateTime(message["date"]),
                    Content = BaseModel.ExtractString(message["body"])
                }).OrderByDescending(message => message.Date).ToList()
            };
        }
    }
}
