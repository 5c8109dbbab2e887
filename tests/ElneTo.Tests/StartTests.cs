/*
 * Checks that a freshly opened Phone starts on the logo page with a Log In control.
 */
using Xunit;

namespace ElneTo.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppOpensOnTheLogoPageWithItsMenu()
        {
            using var phone = new Phone();
            Assert.Contains("(LogoPage)", phone.Screen);
            Assert.Contains("[Log In]", phone.Screen);
            // Opening the menu must list all six navigation entries.
            var menu = phone.Do("menu");
            foreach (var entry in new[] { "[Home]", "[Booth]", "[Orders]", "[Bmail]", "[About]", "[Log out]" })
                Assert.Contains(entry, menu);
        }
    }
}
