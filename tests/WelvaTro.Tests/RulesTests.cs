using WelvaTro;
using Xunit;

namespace WelvaTro.Tests
{
    public class RulesTests
    {
        [Fact]
        public void ProgressBarTextFollowsItsMode()
        {
            var bar = new cProgressBar { Maximum = 96, Value = 12, CustomText = "Searching..." };
            Assert.Equal("Searching...", bar.Text);
            bar.VisualMode = cProgressBarMode.TextAndCurrProgress;
            Assert.Equal("Searching... 12/96", bar.Text);
        }
    }
}
