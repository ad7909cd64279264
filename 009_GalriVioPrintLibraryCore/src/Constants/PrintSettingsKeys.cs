using GalriVio.BaseClassLibrary.Core.Settings;

namespace GalriVio.PrintLibrary.Core.Constants;

public static class PrintSettingsKeys
{
    #region Event Level
        /// <summary>
        /// Holds one picker entry, while SelectedPrinters stores a list of the same entry type.
        /// </summary>
        [EventSetting(SettingValueType.PickerEntry, Scope = SettingScope.EventDevice, JsonType = "PickerEntry")]
        public const string PrinterSelected = "PrinterSelected";

        [EventSetting(SettingValueType.PickerEntry, Scope = SettingScope.EventDevice, JsonType = "List<PickerEntry>")]
        public const string SelectedPrinters = "SelectedPrinters";

        /// <summary>
        /// These limit keys set no scope or default in the attribute.
        /// </summary>
        [EventSetting(SettingValueType.Integer)]
        public const string PrinterLimitPerSession = "PrinterLimitPerSession";

        [EventSetting(SettingValueType.Integer)]
        public const string PrinterLimitPerEvent = "PrinterLimitPerEvent";

        [EventSetting(SettingValueType.Integer)]
        public const string PrinterWindowMaximum = "PrinterWindowMaximum";
    #endregion

    #region Device Level
        /// <summary>
        /// Stored per device. No default is declared here, unlike the auto-print flag.
        /// </summary>
        [EventSetting(SettingValueType.String, Scope = SettingScope.DeviceLocal)]
        public const string PrinterEnabled = "PrinterEnabled";

        /// <summary>
        /// On/off flags are stored as the strings "true" and "false", not as booleans.
        /// </summary>
        [EventSetting(SettingValueType.String, Scope = SettingScope.DeviceLocal, Default = "false")]
        public const string PrinterAutoPrintEnabled = "PrinterAutoPrintEnabled";

        /// <summary>
        /// Defaults to printing one copy.
        /// </summary>
        [EventSetting(SettingValueType.Integer, Scope = SettingScope.DeviceLocal, Default = "1")]
        public const string PrinterAutoPrintCount = "PrinterAutoPrintCount";

        [EventSetting(SettingValueType.String, Default = "false")]
        public const string Printer2InchCutEnabled = "Printer2InchCutEnabled";

        [EventSetting(SettingValueType.IP)]
        public const string WcmPrinterHost = "WcmPrinterHost";
    #endregion
}
