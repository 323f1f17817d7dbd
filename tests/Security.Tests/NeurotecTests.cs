/*
 * Checks that NResult.Check accepts zero and positive codes but throws an ExternalException
 * carrying a negative code.
 */
using System.Runtime.InteropServices;
using Neurotec;
using Xunit;

namespace Security.Tests;

public class NeurotecTests
{
    [Fact]
    public void NResult_Check_throws_only_on_negative_codes()
    {
        NResult.Check(0);
        NResult.Check(1);
        var ex = Assert.Throws<ExternalException>(() => NResult.Check(-10));
        Assert.Equal(-10, ex.ErrorCode);
        Assert.Contains("-10", ex.Message);
    }
}
