// Stands in for Windows.ApplicationModel.StartupTaskState of the Windows SDK projection.
namespace Windows.ApplicationModel;

public enum StartupTaskState
{
    Disabled = 0,
    DisabledByUser = 1,
    Enabled = 2,
    DisabledByPolicy = 3,
    EnabledByPolicy = 4,
}
