namespace SelviVik.Samples;

public static class SampleUtils {
    /// <summary>
    /// Volatile because the callback sets it from the native interrupt thread while the sample's
    /// main thread polls it.
    /// </summary>
    private static volatile bool _interruptHappened;

    /// Reads a named argument (long or short form) in "--name value" or "-n value" form.
    public static string? GetOption(string[] args, string name, string shortName) {
        // Stops one short of the end so that args[i + 1] always exists; a name given as the last
        // argument yields null.
        for (int i = 0; i < args.Length - 1; i++) {
            if (args[i] == "--" + name || args[i] == "-" + shortName) {
                return args[i + 1];
            }
        }
        return null;
    }

    /// Returns true if a flag (e.g. "--verify") is present.
    public static bool IsFlagSet(string[] args, string name, string shortName) {
        return args.Any(a => a == "--" + name || a == "-" + shortName);
    }

    /// Discovers all cards via DeviceDiscovery and lets the user pick one.
    /// If cardFilter is given and matches either the card ProductName or the Id
    /// of a single capable device, returns it without user interaction.
    /// If multiple devices remain, the user picks from a list.
    public static Device? SelectDeviceByCapability(string? cardFilter, Func<Device, bool> hasCapability, string capabilityName) {
        IReadOnlyList<Device> all;
        try {
            all = DeviceDiscovery.GetDevices();
        } catch (SelviVikException e) {
            Console.WriteLine($"[ERROR] Device discovery failed: {e.Message}");
            return null;
        }

        // The filter matches substrings case-insensitively, so a short filter can match several
        // cards and lead to the selection prompt.
        var devices = all
                                .Where(hasCapability)
                                .Where(d =>
                                    cardFilter == null ||
                                    d.GetCardInformation().General.ProductName.Contains(cardFilter, StringComparison.OrdinalIgnoreCase) ||
                                    d.GetCardInformation().Id.Contains(cardFilter, StringComparison.OrdinalIgnoreCase)
                                )
                                .ToList();

        if (devices.Count == 0) {
            Console.WriteLine($"[ERROR] No device with {capabilityName} capability found.");
            return null;
        }

        // A single match, filtered or not, is returned without asking the user.
        if (devices.Count == 1) {
            return devices[0];
        }

        Console.WriteLine($"--- Available devices with {capabilityName} capability ---");
        for (int i = 0; i < devices.Count; i++) {
            var dev = devices[i].GetCardInformation();
            Console.WriteLine($"[{i}] {dev.Id} ({dev.General.ProductName})");
        }

        // Loops until a valid index is read; a closed input stream yields null, which never
        // parses, so the loop does not end.
        while (true) {
            Console.Write($"Select device [0-{devices.Count - 1}]: ");
            if (int.TryParse(Console.ReadLine(), out int sel) && sel >= 0 && sel <= devices.Count - 1) {
                return devices[sel];
            }
            Console.WriteLine("[ERROR] Invalid choice. Try again.");
        }
    }

    /// Lets the user select a mode from a list. Returns the selected mode value.
    /// If argMode is provided and matches any mode, returns it directly.
    public static string SelectMode(string? argMode, string[] modes, string[] descriptions, string type = "mode") {
        // An argument not in the list falls back to the interactive prompt instead of failing.
        if (argMode != null && modes.Contains(argMode)) {
            return argMode;
        }
        Console.WriteLine($"--- Select {type} ---");
        for (int i = 0; i < modes.Length; i++) {
            Console.WriteLine($"[{i}] {modes[i]} - {descriptions[i]}");
        }

        while (true) {
            Console.Write($"Select mode [0-{modes.Length - 1}]: ");
            if (int.TryParse(Console.ReadLine(), out int sel) && sel >= 0 && sel <= modes.Length - 1) {
                return modes[sel];
            }
            Console.WriteLine("[ERROR] Invalid choice. Try again.");
        }
    }

    /// Returns the provided value if valid, otherwise prompts the user until a valid number is entered.
    public static int GetValidInt(string? argValue, string prompt, int min, int max) {
        if (argValue != null && int.TryParse(argValue, out int val) && val >= min && val <= max) {
            return val;
        }

        while (true) {
            Console.Write($"{prompt} [{min}-{max}]: ");
            string? input = Console.ReadLine();
            if (int.TryParse(input, out int input_val) && input_val >= min && input_val <= max) {
                return input_val;
            }
            Console.WriteLine("[ERROR] Invalid value. Try again.");
        }
    }
    
    /// Returns the provided value if valid, otherwise prompts the user until a valid number is entered.
    public static int GetValidHex(string? argValue, string prompt, int min, int max) {
        // The argument takes the same "0x", "0X" or "$" prefix as a typed answer.
        if (argValue != null && (argValue.StartsWith("0x") || argValue.StartsWith("0X") || argValue.StartsWith("$"))) {
            argValue = argValue.Substring(argValue.StartsWith("$") ? 1 : 2);
        }
        if (argValue != null && int.TryParse(argValue, System.Globalization.NumberStyles.HexNumber, null, out int val) && val >= min && val <= max) {
            return val;
        }

        while (true) {
            Console.Write($"{prompt} [0x{min:X4}-0x{max:X4}]: ");
            string? input = Console.ReadLine();
            try {
                // Accepts a "0x", "0X" or "$" prefix before hex parsing.
                if (input!.StartsWith("0x") || input.StartsWith("0X")) {
                    input = input.Substring(2);
                } else if (input.StartsWith("$")) {
                    input = input.Substring(1);
                }
                int input_val = int.Parse(input, System.Globalization.NumberStyles.HexNumber);
                if (input_val >= min && input_val <= max) {
                    return input_val;
                }
            } catch (Exception) {
                // An unparsable answer is reported below, like an out-of-range one.
            }
            Console.WriteLine("[ERROR] Invalid value. Try again.");
        }
    }

    /// Resets the interrupt flag before waiting.
    public static void ResetInterruptFlag() {
        _interruptHappened = false;
    }

    /// True if the interrupt callback was invoked since the last reset.
    public static bool InterruptHappened => _interruptHappened;

    /// <summary>
    /// Runs on the interrupt thread; it only sets the flag and prints, so it returns quickly.
    /// </summary>
    public static void InterruptCallback(CallaLorDeviceStruct device, InterruptData data) {
        _interruptHappened = true;
        Console.Write($"[INTERRUPT] device={device.Id} source=0x{data.InterruptSource:X} " +
            $"mask=0x{data.InterruptMask:X} args=[{string.Join(", ", data.Args)}]\n");
    }

    public static void ExitOnUserInput(int exitCode) {
            Console.WriteLine("Press Enter to exit...");
            Console.ReadLine();
            Environment.Exit(exitCode);
    }

    /// Returns the provided option if it is in the provided list, otherwise prompts the user until a valid option is entered.
    public static string GetValidString(string? argValue, string prompt, string[] acceptedValues) {
        if (argValue != null && acceptedValues.Contains(argValue)) {
            return argValue;
        }
        string? ret = null;
        while (true) {
            Console.Write(prompt);
            ret = Console.ReadLine();
            if (acceptedValues.Contains(ret)) {
                return ret;
            }
            Console.WriteLine("\n[ERROR] Invalid input. Try again.");
        }
    }

    /// Returns 0 if no tcw option is allowed, otherwise lets the user toggle the allowed options until an empty input is entered.
    public static uint GetTcwOptions(uint validOptions) {
        string[] optionNames = [
            "COUNT_DIRECTION_DOWN", 
            "COUNT_DIRECTION_UP",
            "SINGLE_CYCLE",
            "EXTERNAL_TRIGGER",
            "HARDWARE_GATE",
            "COUNTER_FALLING_EDGE_COUNT",
            "COUNTER_RISING_EDGE_COUNT",
            "COUNTER_BOTH_EDGE_COUNT"
        ];
        // Values match CALLALOR_TCW_OPTIONS; index order must match optionNames. Entry 0 is never
        // shown because down counting is the absence of the up bit.
        uint[] optionValues = [
            (uint)CallaLorTcwOptions.CountDirectionDown,
            (uint)CallaLorTcwOptions.CountDirectionUp,
            (uint)CallaLorTcwOptions.SingleCycle,
            (uint)CallaLorTcwOptions.ExternalTrigger,
            (uint)CallaLorTcwOptions.HardwareGate,
            (uint)CallaLorTcwOptions.CounterFallingEdgeCount,
            (uint)CallaLorTcwOptions.CounterRisingEdgeCount,
            (uint)CallaLorTcwOptions.CounterBothEdgeCount
        ];
        if (validOptions == 0) return 0;

        uint selected = 0;

        // Build a list of the valid options (index -> bitmask value)
        var validList = new Dictionary<int, uint>();
        int optionIdx = 0;
        for (int i = 0; i < optionValues.Length; i++) {
            // Requires all bits of an option to be valid, so 48 (both edges) is listed only when
            // 16 and 32 are both allowed.
            if (optionValues[i] != 0 && (validOptions & optionValues[i]) == optionValues[i]) {
                optionIdx += 1;
                validList.Add(optionIdx, optionValues[i]);
            }
        }

        while (true) {
            // Display options
            optionIdx = 0;
            Console.WriteLine("Select the tcw options: (empty to exit)");
            for (int i = 0; i < optionValues.Length; i++) {
                if (optionValues[i] != 0 && (validOptions & optionValues[i]) == optionValues[i]) {
                    optionIdx += 1;
                    bool isSelected = (selected & optionValues[i]) == optionValues[i];
                    Console.WriteLine($"  {optionIdx}) {(isSelected ? "[x] " : "[ ] ")}{optionNames[i]}{(optionValues[i] == (uint)CallaLorTcwOptions.CountDirectionUp ? " (default : COUNT_DIRECTION_DOWN)" : "")}");
                }
            }

            // Prompt until valid number or empty input
            while (true) {
                Console.Write($"> [1-{optionIdx}]: ");
                string? input = Console.ReadLine();

                // Empty input means exit
                if (string.IsNullOrEmpty(input)) {
                    return selected;
                }

                if (int.TryParse(input, out int opt) && opt >= 1 && opt <= optionIdx) {
                    if (validList.TryGetValue(opt, out uint flag)) {
                        // Toggles the whole mask: selecting 48 when 16 is set adds 32, and
                        // deselecting 48 clears both edge bits.
                        selected = (selected & flag) == flag ? selected & ~flag : selected | flag;
                        break; // Break inner loop to refresh display
                    } else {
                        Console.WriteLine("[ERROR] Invalid value. Try again.");
                    }
                } else {
                    Console.WriteLine("[ERROR] Invalid value. Try again.");
                }
            }
        }
    }
}
