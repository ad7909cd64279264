/*
 * Test-lab detection that always answers false on every device.
 */
using Microsoft.Maui.Devices;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Diagnostics;

public static class TestLabDevice
{
    public static bool IsFirebaseTestLab() => false;
}
