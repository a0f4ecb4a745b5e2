using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelviVik.Tests;

public class SelviVikExceptionTests
{
    [Fact]
    public void ThrowIfErrorForTest_DecodesEveryFieldOfTheCode()
    {
        SelviVikException.ThrowIfErrorForTest(0);
        var e = Assert.Throws<SelviVikException>(() => SelviVikException.ThrowIfErrorForTest(0x81020304));
        Assert.Equal(CallaLorSource.Api, e.Source);
        Assert.Equal(CallaLorDomain.Counter, e.Domain);
        Assert.Equal(CallaLorFunction.IoctlCall, e.Function);
        Assert.Equal(CallaLorReason.OutOfBounds, e.Reason);
        Assert.Equal(0x81020304u, e.Code);
    }
}
