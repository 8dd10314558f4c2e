using BRIGHT.Shared.Implementation.Helpers;
using Xunit;

namespace BRIGHT.Tests;

public class SharedImplementationTests
{
    [Fact]
    public void VersionHelper_GetVersion_GivesMajorMinorBuild()
    {
        Assert.Matches(@"^\d+\.\d+\.\d+(-DEBUG)?$", VersionHelper.GetVersion());
    }
}
