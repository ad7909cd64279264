/*
 * Registers one guest-text group for the glambot page as a singleton in the dependency injection
 * container: a title and four movement names, each with a settings key, a label key and a
 * culture-dependent default taken from RoboticsGuestContent.
 */
using GalriVio.Client.RoboticsLibrary.Localization;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.RoboticsLibrary.Extensions;

public static class RoboticsGuestTextsExtensions
{
    public static IServiceCollection AddRoboticsGuestTexts(this IServiceCollection services)
    {
        return services.AddSingleton(new GuestTextGroupInfo
        {
            Id = "glambot",
            LabelKey = "GlamBotPage",
            DescriptionKey = "GlamBotPageDesc",
            Order = 20,
            Texts =
            [
                Text("GlambotTitleText", "GlamBotScreenTitle", RoboticsGuestContent.PickMovement),
                Text("GlambotHalfCircleText", RoboticsGuestContent.HalfCircle, RoboticsGuestContent.HalfCircle),
                Text("GlambotZigZagText", RoboticsGuestContent.ZigZag, RoboticsGuestContent.ZigZag),
                Text("GlambotCircleText", RoboticsGuestContent.Circle, RoboticsGuestContent.Circle),
                Text("GlambotZoomInText", RoboticsGuestContent.ZoomIn, RoboticsGuestContent.ZoomIn),
            ],
        });
    }

    /// <summary>
    /// Default is a delegate, so the resource lookup runs each time a culture is supplied, not at
    /// registration; a missing resource yields the bracketed key from Get.
    /// </summary>
    private static GuestTextInfo Text(string settingKey, string labelKey, string contentKey) => new()
    {
        SettingKey = settingKey,
        LabelKey = labelKey,
        Default = culture => RoboticsGuestContent.Get(contentKey, culture),
    };
}
