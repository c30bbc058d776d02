using Xunit;

namespace Lorlerix.Tests
{
    public class HardwareVariantTests
    {
        [Fact]
        public void Placeholder() { Assert.True(true); }
    }
}
