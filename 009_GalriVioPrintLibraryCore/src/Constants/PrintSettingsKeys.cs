/*
 * String keys for print settings, each constant's value equal to its name. Each key carries an
 * EventSetting attribute that records its value type and, on some keys, a scope, a default or a
 * JSON type. Keys without an explicit Scope take whatever the attribute's default scope is.
 * Callers should reference these constants rather than retype the strings, so that a key and its
 * attribute metadata stay together.
 */
using GalriVio.BaseClassLibrary.Core.Settings;

namespace GalriVio.PrintLibrary.Core.Constants;

public static class PrintSettingsKeys
{
    #region Event Level
        /// <summary>
        /// JsonType "PickerEntry" marks a single picked printer, while SelectedPrinters below
        /// stores a list of the same entry shape.
        /// </summary>
        [EventSetting(SettingValueType.Json, Scope = SettingScope.EventDevice, JsonType = "PickerEntry")]
        public const string PrinterSelected = "PrinterSelected";

        [EventSetting(SettingValueType.Json, Scope = SettingScope.EventDevice, JsonType = "List<PickerEntry>")]
        public const string SelectedPrinters = "SelectedPrinters";

        [EventSetting(SettingValueType.Int)]
        public const string PrinterLimitPerSession = "PrinterLimitPerSession";

        [EventSetting(SettingValueType.Int)]
        public const string PrinterLimitPerEvent = "PrinterLimitPerEvent";

        [EventSetting(SettingValueType.Int)]
        public const string PrinterWindowMaximum = "PrinterWindowMaximum";
    #endregion

    #region Device Level
        [EventSetting(SettingValueType.String, Scope = SettingScope.DeviceOnly)]
        public const string PrinterEnabled = "PrinterEnabled";

        /// <summary>
        /// Defaults are written as strings for every value type, so "false" here and "1" on the Int
        /// key below are both text.
        /// </summary>
        [EventSetting(SettingValueType.String, Scope = SettingScope.DeviceOnly, Default = "false")]
        public const string PrinterAutoPrintEnabled = "PrinterAutoPrintEnabled";

        [EventSetting(SettingValueType.Int, Scope = SettingScope.DeviceOnly, Default = "1")]
        public const string PrinterAutoPrintCount = "PrinterAutoPrintCount";

        [EventSetting(SettingValueType.String, Default = "false")]
        public const string Printer2InchCutEnabled = "Printer2InchCutEnabled";

        [EventSetting(SettingValueType.IP)]
        public const string WcmPrinterHost = "WcmPrinterHost";
    #endregion
}
