/*
 * Marks a property or field as a configurable event setting, recording its value type, scope,
 * editability, numeric bounds, enum constraints and default for code that reads the attribute by
 * reflection.
 */
using System;

namespace GalriVio.BaseClassLibrary.Core.Settings
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class EventSettingAttribute : Attribute
    {
        /// <summary>
        /// NaN means no bound or step is given. Test it with double.IsNaN, because NaN never equals
        /// itself.
        /// </summary>
        public double Min { get; set; } = double.NaN;
        public double Max { get; set; } = double.NaN;
        public double Step { get; set; } = double.NaN;

        /// <summary>
        /// The value type is the only required argument; everything else is set through named
        /// properties.
        /// </summary>
        public EventSettingAttribute(SettingValueType valueType)
        {
            ValueType = valueType;
        }

        public SettingValueType ValueType { get; }

        public SettingScope Scope { get; set; } = SettingScope.Event;
        public bool ApiEditable { get; set; }
        public string Group { get; set; }
        public string? Default { get; set; }

        // Enum constraints
        public Type? EnumType { get; set; }
        public string[]? AllowedValues { get; set; }

        // Json-only contract hint
        public string? JsonType { get; set; }
        public string? SinceVersion { get; set; }  // semver string

        public string? Description { get; set; }
    }

    /// <summary>
    /// Members number from 0 in declaration order, so inserting or reordering members changes
    /// stored numeric values.
    /// </summary>
    public enum SettingScope
    {
        Event,
        OperatorPreference,
        DeviceOnly,
        Private,
        TenantApp,
        Internal,
        System,
        EventDevice,
        Admin
    }

    public enum SettingValueType
    {
        Bool,
        Int,
        Number,
        String,
        Color,
        File,
        Enum,
        Json,
        DecimalString,
        Media,
        Image,
        ImageName,
        IP,
    }
}
