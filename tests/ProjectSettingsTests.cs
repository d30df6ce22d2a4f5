using System.Collections.Generic;
using Xunit;

namespace SharpAnimator.Tests
{
    public class ProjectSettingsTests
    {
        [Fact]
        public void FullFrameCountAddsLengths()
        {
            var ps = new ProjectSettings();
            Assert.Equal(0, ps.FullFrameCount);
        }
    }
}
