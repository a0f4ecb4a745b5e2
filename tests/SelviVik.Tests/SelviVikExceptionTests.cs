/*
 * Checks that an error code is split into its source, domain, function and reason fields, and that
 * the native test error supplies the message, the last-error text and the stderr print. Parallel
 * runs are turned off for the whole assembly because the tests share the simulated cards, the
 * console and file descriptor 2.
 */
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelviVik.Tests;

public class SelviVikExceptionTests
{
    [Fact]
    public void ThrowIfErrorForTest_DecodesEveryFieldOfTheCode()
    {
        // A code of 0 does not throw.
        SelviVikException.ThrowIfErrorForTest(0);
        // Code keeps the full value, and each enum field is decoded from it.
        var e = Assert.Throws<SelviVikException>(() => SelviVikException.ThrowIfErrorForTest(0x81020304));
        Assert.Equal(CallaLorSource.Api, e.Source);
        Assert.Equal(CallaLorDomain.Counter, e.Domain);
        Assert.Equal(CallaLorFunction.IoctlCall, e.Function);
        Assert.Equal(CallaLorReason.OutOfBounds, e.Reason);
        Assert.Equal(0x81020304u, e.Code);
    }

    [Fact]
    public void TestError_ThrowsTheNativeCodeAndMessage_AndPrintLastErrorPrintsIt()
    {
        var e = Assert.Throws<SelviVikException>(() => SelviVikException.TestError("sv-pci-1"));
        Assert.Equal((CallaLorSource.Api, CallaLorDomain.Generic, CallaLorFunction.Test, CallaLorReason.Unknown),
            (e.Source, e.Domain, e.Function, e.Reason));
        Assert.Equal("CallaLorTestError: artificial test error on card sv-pci-1", e.Message);
        // The last-error text equals the thrown message.
        Assert.Equal(e.Message, SelviVikException.GetCallaLorLastError());

        // PrintLastError writes to file descriptor 2, not to Console.Error, so the output is
        // captured at that level.
        Assert.Equal(e.Message + "\n", NativeStderr(SelviVikException.PrintLastError));
    }

    [DllImport("libc")] private static extern int dup(int fd);
    [DllImport("libc")] private static extern int dup2(int from, int to);

    /// <summary>What <paramref name="action"/> writes to the process's file descriptor 2.</summary>
    private static string NativeStderr(Action action)
    {
        string path = Path.GetTempFileName();
        // Descriptor 2 is saved, pointed at the temp file while the action runs, and restored
        // before the file is closed.
        int saved = dup(2);
        using (var file = File.OpenWrite(path))
        {
            dup2((int)file.SafeFileHandle.DangerousGetHandle(), 2);
            action();
            dup2(saved, 2);
        }
        // The file is read only after the using block has closed it.
        string text = File.ReadAllText(path);
        File.Delete(path);
        return text;
    }
}
