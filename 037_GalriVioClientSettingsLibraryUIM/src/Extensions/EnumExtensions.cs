/*
 * Returns the Description attribute text of an enum member, or its plain name when there is no
 * such attribute or no matching field.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;

public static class EnumExtensions
{
    public static string GetDescription(this Enum value)
    {
        return value.GetType()
            .GetField(value.ToString())
            ?.GetCustomAttribute<DescriptionAttribute>()?.Description
            ?? value.ToString();
    }
}
