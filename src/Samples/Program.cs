/*
 * Runs one of four modes (digital, timer, counter or watchdog) against a card that has the
 * matching function, then leaves through SampleUtils.ExitOnUserInput with exit code 0 or 1. Main
 * turns the mode into a capability filter and a label for choosing the card. It then sends the
 * device and the arguments to one Run method and turns any SelviVikException into exit code 1.
 * Digital mode writes a mask with output memory on, reads outputs and inputs back and can verify
 * them. Timer and watchdog modes share GetReloadMilliseconds and WaitForInterrupt, which set up
 * the shared interrupt callback, start the unit, poll it and tear everything down in reverse
 * order. Counter mode starts a counter, prints its status once and stops it.
 */
namespace SelviVik.Samples;

/// <summary>
/// Console sample: picks a mode and a card, then drives the card's digital outputs, a timer, a
/// counter or the watchdog. Every value comes from an option, else from a prompt.
/// </summary>
public static class Program {
    public static void Main(string[] args) {
        // The two lists pair each mode with its description by position. Each switch below matches
        // the first three mode strings exactly and sends any other value to the watchdog arm, so
        // these spellings must stay in step with those switches.
        string mode = SampleUtils.SelectMode(SampleUtils.GetOption(args, "mode", "m"),
            ["digital", "timer", "counter", "watchdog"],
            ["write digital outputs and read them back", "run a timer until its interrupt",
             "start a counter and read its status", "run the watchdog until its interrupt"]);
        // The filter reads the card information on each call and keeps a card only if it has at
        // least one unit of the chosen kind.
        Func<Device, bool> hasCapability = mode switch {
            "digital" => d => d.GetCardInformation().Functions.Digital.NumberOutputs > 0,
            "timer" => d => d.GetCardInformation().Functions.Timer.NumberTimers > 0,
            "counter" => d => d.GetCardInformation().Functions.Counter.NumberCounters > 0,
            _ => d => d.GetCardInformation().Functions.Watchdog.NumberWatchdogs > 0,
        };
        // This label is printed by SelectDeviceByCapability. SampleTests expects "[ERROR] No
        // device with timers capability found." for "timers".
        string capabilityName = mode switch {
            "digital" => "outputs", "timer" => "timers", "counter" => "counters", _ => "watchdogs",
        };
        // Null comes back when no card passes the filter, for example a named card without timers.
        Device? device = SampleUtils.SelectDeviceByCapability(SampleUtils.GetOption(args, "card", "c"), hasCapability, capabilityName);
        // With no card the run ends with exit code 1. The return keeps the code below from running
        // with a null device if ExitOnUserInput returns.
        if (device == null) {
            SampleUtils.ExitOnUserInput(1);
            return;
        }
        Console.WriteLine($"Using {device.GetCardInformation().Id} ({device.GetCardInformation().General.ProductName})");

        int exitCode;
        // Only SelviVikException is caught and turned into exit code 1. Any other exception leaves
        // Main.
        try {
            exitCode = mode switch {
                "digital" => RunDigital(device, args),
                "timer" => RunTimer(device, args),
                "counter" => RunCounter(device, args),
                _ => RunWatchdog(device, args),
            };
        } catch (SelviVikException e) {
            Console.WriteLine($"[ERROR] {e.Message}");
            exitCode = 1;
        }
        // Success and failure both end through this one call.
        SampleUtils.ExitOnUserInput(exitCode);
    }

    private static int RunDigital(Device device, string[] args) {
        int outputs = device.GetCardInformation().Functions.Digital.NumberOutputs;
        // The mask runs from 1 to 2^outputs − 1, so 16 outputs give 1..0xFFFF. The shift is done
        // in long before the cast to int. SampleTests passes "1234", which is read as 0x1234.
        int mask = SampleUtils.GetValidHex(SampleUtils.GetOption(args, "mask", "k"), "Output mask", 1,
            (int)((1L << outputs) - 1));
        // The answer "1" sets the masked outputs and "0" clears them.
        bool value = SampleUtils.GetValidString(SampleUtils.GetOption(args, "value", "v"), "Value (0 or 1): ", ["0", "1"]) == "1";

        // With output memory on, WriteAllDigitalOutput changes only the masked channels.
        // DigitalIoTests shows that with memory off the write replaces every output.
        device.DigitalIo.SetOutputMemoryOn();
        device.DigitalIo.WriteAllDigitalOutput((uint)mask, value);
        // Status is read once, and that one value is both printed and checked by --verify.
        uint status = device.DigitalIo.GetDigitalOutputStatus();
        Console.WriteLine($"Output status: 0x{status:X8}");
        // On sv-pcie-0 the inputs mirror the outputs, and SampleTests expects 0x00001234 on both
        // lines.
        Console.WriteLine($"Inputs:        0x{device.DigitalIo.ReadAllDigitalInput():X8}");

        if (SampleUtils.IsFlagSet(args, "verify", "V")) {
            // Only the masked bits are compared, because the other outputs keep whatever state
            // they had. For mask 0x1234 and value 1, status & 0x1234 must equal 0x1234. For value
            // 0 it must equal 0.
            uint expected = value ? (uint)mask : 0u;
            if ((status & (uint)mask) != expected) {
                Console.WriteLine($"[ERROR] Outputs 0x{status & (uint)mask:X8} under mask 0x{mask:X8}, wrote 0x{expected:X8}");
                return 1;
            }
            Console.WriteLine("[OK] Output status matches what was written");
        }
        return 0;
    }

    private static int RunTimer(Device device, string[] args) {
        TimerInformations info = device.GetCardInformation().Functions.Timer;
        // Valid ids run from 0 to NumberTimers − 1, so a card with 3 timers allows 0..2.
        byte id = (byte)SampleUtils.GetValidInt(SampleUtils.GetOption(args, "id", "i"), "Timer id", 0, info.NumberTimers - 1);
        int reload = GetReloadMilliseconds(args, info.MinReloadValue, info.MaxReloadValue);
        // The menu offers only the option bits set in ValidOptions. For a value of 0 it returns 0
        // without a prompt.
        uint options = SampleUtils.GetTcwOptions(info.ValidOptions);

        var timer = device.Timer;
        // The reload has already been limited to the card's ushort range for milliseconds, so the
        // cast keeps its value.
        timer.InitTimer(id, TimebaseUnits.Millisecond, (ushort)reload, options);
        // The delegates are passed in the order WaitForInterrupt uses them: enable, start, read,
        // stop, disable.
        return WaitForInterrupt(device, reload, () => timer.EnableTimerInterrupt(id), () => timer.StartTimer(id),
            () => timer.ReadTimerStatus(id), () => timer.StopTimer(id), () => timer.DisableTimerInterrupt(id));
    }

    private static int RunWatchdog(Device device, string[] args) {
        WatchdogInformations info = device.GetCardInformation().Functions.Watchdog;
        byte id = (byte)SampleUtils.GetValidInt(SampleUtils.GetOption(args, "id", "i"), "Watchdog id", 0, info.NumberWatchdogs - 1);
        int reload = GetReloadMilliseconds(args, info.MinReloadValue, info.MaxReloadValue);
        uint options = SampleUtils.GetTcwOptions(info.ValidOptions);

        var watchdog = device.Watchdog;
        watchdog.InitWatchdog(id, TimebaseUnits.Millisecond, (ushort)reload, options);
        return WaitForInterrupt(device, reload, () => watchdog.EnableWatchdogInterrupt(id), () => watchdog.StartWatchdog(id),
            () => watchdog.ReadWatchdogStatus(id), () => watchdog.StopWatchdog(id), () => watchdog.DisableWatchdogInterrupt(id));
    }

    private static int RunCounter(Device device, string[] args) {
        CounterInformations info = device.GetCardInformation().Functions.Counter;
        byte id = (byte)SampleUtils.GetValidInt(SampleUtils.GetOption(args, "id", "i"), "Counter id", 0, info.NumberCounters - 1);
        // GetValidHex takes int, so the card's uint maximum is capped. Math.Min runs on long here,
        // and 0xFFFFFFFF becomes 0x7FFFFFFF.
        int reload = SampleUtils.GetValidHex(SampleUtils.GetOption(args, "reload", "r"), "Reload value", 1,
            (int)Math.Min(info.MaxReloadValue, int.MaxValue));
        uint options = SampleUtils.GetTcwOptions(info.ValidOptions);

        device.Counter.InitCounter(id, (uint)reload, options);
        device.Counter.StartCounter(id);
        // The status is printed once, straight after the start, and the counter is stopped without
        // waiting for any edge.
        Console.WriteLine(device.Counter.ReadCounterStatus(id));
        device.Counter.StopCounter(id);
        return 0;
    }

    /// The reload in milliseconds, within the card's limits for that timebase.
    private static int GetReloadMilliseconds(string[] args, IReadOnlyList<ushort> min, IReadOnlyList<ushort> max) {
        // The millisecond enum value is the index into the card's per-timebase min and max lists.
        int timebase = (int)TimebaseUnits.Millisecond;
        return SampleUtils.GetValidInt(SampleUtils.GetOption(args, "reload", "r"), "Reload in milliseconds", min[timebase], max[timebase]);
    }

    /// Starts a timer or watchdog with its interrupt enabled and prints its status until
    /// SampleUtils.InterruptCallback has seen an interrupt, for at most two seconds past the reload.
    private static int WaitForInterrupt(Device device, int reloadMs, Action enableInterrupt, Action start,
                                        Func<object> readStatus, Action stop, Action disableInterrupt) {
        // The callback must be set before EnableCardInterrupts. InterruptTests shows that enabling
        // without a callback fails with NotInitialized.
        device.Interrupt.SetInterruptCallback(SampleUtils.InterruptCallback);
        device.Interrupt.EnableCardInterrupts();
        enableInterrupt();
        // The flag is cleared just before the start, so a flag left from an earlier interrupt
        // cannot end the loop at once.
        SampleUtils.ResetInterruptFlag();
        start();
        // The deadline gives the reload plus two seconds, so a 500 ms reload may wait up to 2.5 s.
        DateTime deadline = DateTime.UtcNow.AddMilliseconds(reloadMs + 2000);
        while (!SampleUtils.InterruptHappened && DateTime.UtcNow < deadline) {
            Console.WriteLine(readStatus());
            // The poll interval is a quarter of the reload, kept between 10 and 1000 ms. A 20 ms
            // reload gives 10 ms, 500 gives 125 and 10000 gives 1000.
            Thread.Sleep(Math.Clamp(reloadMs / 4, 10, 1000));
        }
        // Teardown runs in the reverse order of setup, whether or not an interrupt came.
        stop();
        disableInterrupt();
        device.Interrupt.DisableCardInterrupts();
        Console.WriteLine(readStatus());
        // The flag is read again after teardown, so an interrupt that arrived after the last poll
        // still counts as success.
        if (!SampleUtils.InterruptHappened) {
            Console.WriteLine("[ERROR] No interrupt arrived");
            return 1;
        }
        return 0;
    }
}
