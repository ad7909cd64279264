// Stand-in for the glambot's robot arm (stubs/RobotArm): the three arms whose drivers the program holds, each on
// its driver's own ports of one loopback address. The drivers fix those ports, so one stand-in at a time can
// listen on an address. Setting: STUB_ROBOTARM_ADDRESS, a loopback address (default 127.0.0.1).
using System.Net;

namespace RobotArm;

public sealed class RobotArmStandIn : IDisposable
{
    public const string AddressSetting = "STUB_ROBOTARM_ADDRESS";

    private RobotArmStandIn(IPAddress address)
    {
        Address = address;
        try
        {
            Dobot = new DobotArm(address);
            Fairino = new FairinoArm(address);
            Kuka = new KukaArm(address);
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public IPAddress Address { get; }
    public DobotArm Dobot { get; } = null!;
    public FairinoArm Fairino { get; } = null!;
    public KukaArm Kuka { get; } = null!;

    /// <summary>Starts the arms on <paramref name="address"/>, which must be a loopback address.</summary>
    public static RobotArmStandIn Start(IPAddress address)
    {
        if (!IPAddress.IsLoopback(address))
            throw new ArgumentException($"The robot arm stand-in listens on loopback only, not on {address}.", nameof(address));
        return new RobotArmStandIn(address);
    }

    /// <summary>The address from <see cref="AddressSetting"/>, else 127.0.0.1.</summary>
    public static IPAddress AddressFromSetting()
        => Environment.GetEnvironmentVariable(AddressSetting) is { Length: > 0 } text ? IPAddress.Parse(text) : IPAddress.Loopback;

    public void Dispose()
    {
        Dobot?.Dispose();
        Fairino?.Dispose();
        Kuka?.Dispose();
    }
}
