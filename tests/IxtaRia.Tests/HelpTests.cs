using Xunit;

namespace IxtaRia.Tests
{
    public class HelpTests : IxtaRiaTestBase
    {
        [Theory]
        [InlineData(null)]
        [InlineData("-NoSuchSwitch")]
        public void MissingOrUnknownSwitch_ShowsTheHelpAndReturnsMinusOne(string @switch)
        {
            Assert.Equal(-1, @switch == null ? Run() : Run(@switch));

            Assert.Contains("-AddMapiServiceSections", Output);
            Assert.Contains("press a key to exit", Output);
        }
    }
}
