/*
 * Runs the Bmail screens against the stub server's seed: opening thread t101 marks it read and
 * lists its messages newest first, a reply is stored on the server and then shown at the top, a
 * refresh repeats no message, and failed deletes and saves end in an error with no spinner left.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ElneTo.Tests
{
    public class BmailTests
    {
        [Fact]
        public void OpeningAnUnreadThreadMarksItReadAndAReplyShowsInTheThread()
        {
            using var phone = new Phone();
            phone.SignIn();
            phone.Do("menu");
            phone.Tap("[Bmail]");
            // The seed's unread count before any thread is opened.
            Assert.Contains("[Inbox 3 new]", phone.Screen);

            var screen = phone.Tap("Question about the brass lamp");
            Assert.Contains("(BmailThreadPage)", screen);
            // Newest first, the two newest open, the oldest closed until its row is tapped.
            Assert.True(screen.IndexOf("is the shade <b>original</b>?") < screen.IndexOf("it has the original pull chain"), screen);
            Assert.DoesNotContain("Does the lamp have a pull chain", screen);
            // The last row naming buyer_anna is the oldest message, and its first word is the
            // number to tap.
            var oldest = screen.Split('\n').Last(l => l.Contains("[buyer_anna ")).Trim().Split(' ')[0];
            Assert.Contains("Does the lamp have a pull chain", phone.Do("tap " + oldest));
            var thread = phone.Server.State.Threads.Single(t => t.Id == "t101");
            Assert.All(thread.Messages, m => Assert.True(m.Read));

            phone.Tap("[Reply]");
            // The & checks that the body is stored HTML-escaped and wrapped in a paragraph.
            phone.Type("<>:", "Yes, the shade is original & signed.");
            screen = phone.Tap("[Send]");
            Assert.Contains("(TabbedBmailPage)", screen);
            // Back in the list the count falls from 3 to 2, because opening the thread marked it
            // read.
            Assert.Contains("[Inbox 2 new]", screen);
            var reply = thread.Messages.Last();
            Assert.Equal(("maple_attic", "<p>Yes, the shade is original &amp; signed.</p>"), (reply.From, reply.Body));

            screen = phone.Tap("Question about the brass lamp");
            Assert.True(screen.IndexOf("original &amp; signed.") < screen.IndexOf("is the shade <b>original</b>?"), screen);
            // Three seed messages plus the one reply.
            Assert.Equal(4, thread.Messages.Count);
        }

        [Fact]
        public void ARefreshedThreadShowsEachMessageOnceAndSendsOneReply()
        {
            using var phone = new Phone();
            phone.SignIn();
            phone.Do("menu");
            phone.Tap("[Bmail]");
            phone.Tap("Question about the brass lamp");
            var screen = phone.Tap("[Refresh]");
            Assert.Single(Regex.Matches(screen, Regex.Escape("is the shade <b>original</b>?")));

            phone.Tap("[Reply]");
            phone.Type("<>:", "It is.");
            phone.Tap("[Send]");
            // Still four after the refresh, so exactly one reply was sent.
            Assert.Equal(4, phone.Server.State.Threads.Single(t => t.Id == "t101").Messages.Count);
        }

        [Fact]
        public void AFailedDeleteOrSaveLeavesTheThreadShownWithoutTheSpinner()
        {
            using var phone = new Phone();
            phone.SignIn();
            phone.Do("menu");
            phone.Tap("[Bmail]");
            phone.Tap("Question about the brass lamp");
            // Gone from the server meanwhile: deleting and saving it fail.
            phone.Server.State.Threads.RemoveAll(t => t.Id == "t101");

            // Delete asks for confirmation, so the error appears only after Yes, and each Ok must
            // leave the thread page idle.
            phone.Tap("[Delete]");
            Assert.Contains("!! Error: Unable to delete this thread", phone.Tap("[Yes]"));
            Assert.DoesNotContain("[busy]", phone.Tap("[Ok]"));
            Assert.Contains("!! Error: Unable to save this thread", phone.Tap("[Save]"));
            Assert.DoesNotContain("[busy]", phone.Tap("[Ok]"));
        }
    }
}
