/*
 * The first test runs the built sample as a child process in digital verify mode and checks its
 * output and its exit code. The other tests call SampleUtils directly through WithConsole, which
 * swaps the console input and output for a string reader and writer and then restores them.
 */
using System.Diagnostics;
using SelviVik.Samples;
using Xunit;

namespace SelviVik.Tests;

public class SampleTests
{
    [Fact]
    public async Task Sample_InDigitalModeWithVerify_WritesTheMaskReadsItBackAndExitsZero()
    {
        // "dotnet Samples.dll" is started from the test output folder. Its input and output are
        // redirected.
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        foreach (var arg in new[] { "Samples.dll", "--mode", "digital", "--card", "sv-pcie-0", "--mask", "1234", "--value", "1", "--verify" })
            start.ArgumentList.Add(arg);
        using var sample = Process.Start(start)!;
        // Input is closed, so any read of the console input ends at once and cannot block the
        // child.
        sample.StandardInput.Close();
        // The output read and the wait are cancelled after 30 s, and the finally block then kills
        // a child that is still running.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        string output;
        try
        {
            // Output is read to the end before the wait, so a full pipe cannot stall the child.
            output = await sample.StandardOutput.ReadToEndAsync(timeout.Token);
            await sample.WaitForExitAsync(timeout.Token);
        }
        finally
        {
            if (!sample.HasExited) sample.Kill();
        }

        Assert.Equal(0, sample.ExitCode);
        Assert.Contains("Using sv-pcie-0 (SelviVik PCIe-1616 Zeitgeber)", output);
        Assert.Contains("Output status: 0x00001234", output);
        Assert.Contains("Inputs:        0x00001234", output);
        Assert.Contains("[OK] Output status matches what was written", output);
    }

    /// <summary>Runs <paramref name="run"/> with <paramref name="input"/> as the console's input.</summary>
    private static (T Result, string Output) WithConsole<T>(string input, Func<T> run)
    {
        // The old streams are restored in finally, even when run throws.
        var (oldIn, oldOut) = (Console.In, Console.Out);
        var output = new StringWriter();
        Console.SetIn(new StringReader(input));
        Console.SetOut(output);
        try
        {
            // run() is evaluated before output.ToString(), so the captured text includes
            // everything run wrote.
            return (run(), output.ToString());
        }
        finally
        {
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
        }
    }

    [Fact]
    public void GetTcwOptions_ListsOnlyTheValidOptions_AndTogglesTheChosenOnes()
    {
        // The answers are 1, 5, 9, 3 and a blank line that ends the menu. The 9 is outside the
        // menu and gets the error line. HARDWARE_GATE never appears because its bit is not in
        // 0x33.
        var (selected, output) = WithConsole("1\n5\n9\n3\n\n", () => SampleUtils.GetTcwOptions(0x33));

        Assert.Equal(0x21u, selected);
        Assert.Contains("  1) [ ] COUNT_DIRECTION_UP (default : COUNT_DIRECTION_DOWN)", output);
        Assert.Contains("  3) [ ] COUNTER_FALLING_EDGE_COUNT", output);
        Assert.Contains("  5) [x] COUNTER_BOTH_EDGE_COUNT", output);
        Assert.Contains($"  4) [x] COUNTER_RISING_EDGE_COUNT{Environment.NewLine}  5) [ ] COUNTER_BOTH_EDGE_COUNT", output);
        Assert.DoesNotContain("HARDWARE_GATE", output);
        Assert.Contains("[ERROR] Invalid value. Try again.", output);

        // With no valid options, the method returns 0, prints nothing and leaves the input unread.
        Assert.Equal((0u, ""), WithConsole("1\n", () => SampleUtils.GetTcwOptions(0)));
    }

    [Fact]
    public void GetValidHexAndGetValidString_TakeAValidArgument_ElsePromptUntilAValidAnswer()
    {
        // A valid argument such as "10" is read as hex 0x10 without a prompt, and "0x10" is
        // accepted as well.
        Assert.Equal(0x10, WithConsole("", () => SampleUtils.GetValidHex("10", "Mask", 1, 0xFF)).Result);
        Assert.Equal(0x10, WithConsole("1\n", () => SampleUtils.GetValidHex("0x10", "Mask", 1, 0xFF)).Result);
        // With no argument the method prompts. "100" is 0x100, above 0xFF, and is rejected before
        // "7F" is accepted. The prompt shows the range as four-digit hex.
        var (mask, output) = WithConsole("100\n7F\n", () => SampleUtils.GetValidHex(null, "Mask", 1, 0xFF));
        Assert.Equal(0x7F, mask);
        Assert.Contains("Mask [0x0001-0x00FF]: [ERROR] Invalid value. Try again.", output);

        // "5" is not in the list, so the method prompts and reads "1". The output is the prompt
        // alone, with no error line.
        Assert.Equal(("1", "Value (0 or 1): "), WithConsole("1\n", () => SampleUtils.GetValidString("5", "Value (0 or 1): ", ["0", "1"])));
    }

    [Fact]
    public void SelectDeviceByCapability_TakesTheOneCardAFilterLeaves_ElseFailsOrPrompts()
    {
        Func<Device, bool> hasTimers = d => d.GetCardInformation().Functions.Timer.NumberTimers > 0;
        Func<Device, bool> hasOutputs = d => d.GetCardInformation().Functions.Digital.NumberOutputs > 0;

        // "pci-0808" finds the PCI card through its product name despite the different case. "PCI"
        // could match both cards, but the timer filter leaves only sv-pcie-0.
        Assert.Equal("sv-pci-1", WithConsole("", () => SampleUtils.SelectDeviceByCapability("pci-0808", hasOutputs, "outputs"))
            .Result!.GetCardInformation().Id);
        Assert.Equal("sv-pcie-0", WithConsole("", () => SampleUtils.SelectDeviceByCapability("PCI", hasTimers, "timers"))
            .Result!.GetCardInformation().Id);

        // A named card that fails the filter gives null and an error line, with no prompt.
        var (none, output) = WithConsole("", () => SampleUtils.SelectDeviceByCapability("sv-pci-1", hasTimers, "timers"));
        Assert.Null(none);
        Assert.Contains("[ERROR] No device with timers capability found.", output);

        // With no option the method lists the cards and prompts. "2" is rejected and "1" picks
        // sv-pci-1, the card listed as [1].
        var (chosen, prompt) = WithConsole("2\n1\n", () => SampleUtils.SelectDeviceByCapability(null, hasOutputs, "outputs"));
        Assert.Equal("sv-pci-1", chosen!.GetCardInformation().Id);
        Assert.Contains("[1] sv-pci-1 (SelviVik PCI-0808)", prompt);
        Assert.Contains("[ERROR] Invalid choice. Try again.", prompt);
    }
}
