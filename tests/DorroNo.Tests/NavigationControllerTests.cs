/*
 * Drives a NavigationController through browser-like history. It visits pages a, b and c, goes
 * back twice to a, then forward to b. A new page d then clears the forward entries.
 */
using Xunit;

namespace DorroNo.Tests
{
    public class NavigationControllerTests
    {
        [Fact]
        public void BackAndForwardWalkTheHistory()
        {
            NavigationController navigator = new NavigationController();
            navigator.NavigateToNew("a");
            Assert.False(navigator.CanGoBack);

            navigator.NavigateToNew("b");
            navigator.NavigateToNew("c");
            Assert.Equal("b", navigator.GetBackUri());
            Assert.Equal("a", navigator.GetBackUri());
            Assert.False(navigator.CanGoBack);
            // Stepping back past the oldest page yields an empty string, not null.
            Assert.Equal(string.Empty, navigator.GetBackUri());

            Assert.Equal("b", navigator.GetForwardUri());
            Assert.True(navigator.CanGoForward);

            // a new page drops the forward history
            navigator.NavigateToNew("d");
            Assert.False(navigator.CanGoForward);
            Assert.Equal(string.Empty, navigator.GetForwardUri());

            // ReplaceBackUri swaps the entry behind d, so back gives x and forward returns to d.
            navigator.ReplaceBackUri("x");
            Assert.Equal("x", navigator.GetBackUri());
            Assert.Equal("d", navigator.GetForwardUri());
        }
    }
}
