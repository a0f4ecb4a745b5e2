/*
 * Checks that discovery returns both simulated cards in a fixed order with every information field
 * decoded: general, functions and bus. It also checks that lookup by id opens a card and rejects
 * an unknown id with a decoded error.
 */
using Xunit;

namespace SelviVik.Tests;

public class DeviceDiscoveryTests
{
    [Fact]
    public void GetDevices_ReturnsBothCardsWithEveryFieldDecoded()
    {
        var cards = DeviceDiscovery.GetDevices().Select(d => d.GetCardInformation()).ToList();

        // The order is part of the contract: cards[0] is the PCIe card and cards[1] is the PCI
        // card.
        Assert.Equal(["sv-pcie-0", "sv-pci-1"], cards.Select(c => c.Id));
        var pcie = cards[0];
        Assert.Equal("SV16-0001", pcie.General.SerialNumber);
        Assert.Equal("SelviVik PCIe-1616 Zeitgeber", pcie.General.ProductName);
        Assert.Equal("fw 3.2.1", pcie.General.FirmwareVersion);
        Assert.Equal("lib 1.4.0", pcie.General.LibraryVersion);
        Assert.Equal("drv 5.10.2", pcie.General.DriverVersion);
        Assert.Equal("/dev/selvivik0", pcie.General.DevicePath);
        Assert.Equal("Prüfstand-A", pcie.General.CustomId);
        Assert.Equal(CallaLorDeviceType.Pcie, pcie.General.DeviceType);

        var f = pcie.Functions;
        Assert.Equal((16, 16, 2, 0xFFFFu),
            (f.Digital.NumberInputs, f.Digital.NumberOutputs, f.Digital.NumberOfPorts, f.Digital.InterruptMask));
        Assert.Equal(3, f.Timer.NumberTimers);
        // Each per-timebase list has four entries. The sample's GetReloadMilliseconds picks its
        // bounds from these lists by timebase index.
        Assert.Equal([20, 1, 1, 1], f.Timer.MinReloadValue);
        Assert.Equal([65535, 65535, 3600, 65535], f.Timer.MaxReloadValue);
        // ValidOptions is an OR of option flags. The timers allow two, and the watchdog allows
        // none, so the sample's option menu returns 0 for it without a prompt.
        Assert.Equal((uint)(CallaLorTcwOptions.CountDirectionUp | CallaLorTcwOptions.SingleCycle), f.Timer.ValidOptions);
        Assert.Equal(1, f.Watchdog.NumberWatchdogs);
        Assert.Equal([20, 1, 1, 1], f.Watchdog.MinReloadValue);
        Assert.Equal([65535, 65535, 3600, 65535], f.Watchdog.MaxReloadValue);
        Assert.Equal(0u, f.Watchdog.ValidOptions);
        // The counter maximum 0xFFFFFFFF is the value that the sample's counter mode caps to
        // int.MaxValue.
        Assert.Equal((3, 0xFFFFFFFFu, 0x33u), (f.Counter.NumberCounters, f.Counter.MaxReloadValue, f.Counter.ValidOptions));

        var bus = pcie.Bus;
        Assert.Equal((0x5356, 0x1616, 1u, 3u, 2u), (bus.VendorId, bus.DeviceId, bus.Number, bus.DeviceNumber, bus.BusNumber));
        Assert.Equal([0xF7C00000ul, 0x3000000000ul, 0, 0, 0xE000, 0], bus.BaseAddressRegister);
        Assert.Equal(17, bus.InterruptNumber);
        Assert.True(bus.IsPcie);

        var pci = cards[1];
        Assert.Equal(("SelviVik PCI-0808", "bench-B", CallaLorDeviceType.Pci), (pci.General.ProductName, pci.General.CustomId, pci.General.DeviceType));
        // The PCI card has 8 outputs on one port, a zero interrupt mask and no timers, so the
        // sample's timer filter never picks it.
        Assert.Equal((8, 1, 0u, 0), (pci.Functions.Digital.NumberOutputs, pci.Functions.Digital.NumberOfPorts,
            pci.Functions.Digital.InterruptMask, pci.Functions.Timer.NumberTimers));
        Assert.False(pci.Bus.IsPcie);
    }

    [Fact]
    public void GetDeviceFromId_OpensTheCardAndRejectsAnUnknownId()
    {
        Assert.Equal("/dev/selvivik1", DeviceDiscovery.GetDeviceFromId("sv-pci-1").GetCardInformation().General.DevicePath);

        // The error for an unknown id is decoded into its source, function and reason fields.
        var e = Assert.Throws<SelviVikException>(() => DeviceDiscovery.GetDeviceFromId("sv-none"));
        Assert.Equal((CallaLorSource.Api, CallaLorFunction.EnsureId, CallaLorReason.InvalidId), (e.Source, e.Function, e.Reason));
        Assert.Equal("CallaLorGetDeviceStructFromDeviceName: no card with id 'sv-none'", e.Message);
    }
}
