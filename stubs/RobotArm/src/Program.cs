// Console start of the robot arm stand-in (stubs/RobotArm): `dotnet run --project stubs/RobotArm`. It listens
// until Ctrl+C.
using RobotArm;

using var arm = RobotArmStandIn.Start(RobotArmStandIn.AddressFromSetting());
Console.WriteLine($"Robot arm stand-in on {arm.Address}: Dobot Nova 5 TCP {DobotArm.DashboardPort}/{DobotArm.MotionPort}/{DobotArm.FeedbackPort}, " +
                  $"Fairino FR5 TCP {FairinoArm.CommandPort}/{FairinoArm.StatusPort}, KUKA iiwa 14 UDP {KukaArm.Port}. Ctrl+C ends it.");
var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.TrySetResult(); };
await stopped.Task;
