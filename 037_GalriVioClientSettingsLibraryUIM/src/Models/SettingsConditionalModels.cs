/*
 * Conditions on setting values that can be checked against a single setting component or against
 * the settings service. A leaf condition compares a read value with an expected one and can invert
 * the result. A group joins child conditions with All when its operator is And, and with Any for
 * every other operator. Groups can be nested, and HasKey reports whether a condition or any nested
 * child uses a given key.
 */
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Controls;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models
{
    public class SettingCondition<T>(string key, T expectedValue, bool shouldMatch = true) : ISettingCondition
    {
        public string Key { get; set; } = key;
        public T ExpectedValue { get; set; } = expectedValue;
        public bool ShouldMatch { get; set; } = shouldMatch;

        public bool HasKey(string key) => Key == key;

        /// <summary>
        /// Key is not used here; the value is read from the component passed in.
        /// </summary>
        public bool Evaluate(BaseSettingComponent settingComponent)
        {
            var value = settingComponent.GetValue<T>();
            // Static Equals treats two nulls as equal. For example, an expected value of 5 and a
            // read value of 5 give true, which becomes false when ShouldMatch is false.
            var isMatch = Equals(value, ExpectedValue);
            return ShouldMatch ? isMatch : !isMatch;
        }

        public bool Evaluate(ISettingsService settingService)
        {
            var value = settingService.GetValue<T>(Key);
            var isMatch = Equals(value, ExpectedValue);
            return ShouldMatch ? isMatch : !isMatch;
        }
    }

    public class SettingConditionGroup(LogicalOperator op) : ISettingCondition
    {
        public LogicalOperator Operator { get; set; } = op;
        public List<ISettingCondition> Conditions { get; set; } = [];

        public bool Evaluate(BaseSettingComponent settingComponent)
        {
            // An empty Conditions list gives true under And and false under any other operator.
            return Operator == LogicalOperator.And
                ? Conditions.All(cond => cond.Evaluate(settingComponent))
                : Conditions.Any(cond => cond.Evaluate(settingComponent));
        }

        public bool HasKey(string key) => Conditions.Any(c => c.HasKey(key));

        public bool Evaluate(ISettingsService settingService)
        {
            return Operator == LogicalOperator.And
                ? Conditions.All(cond => cond.Evaluate(settingService))
                : Conditions.Any(cond => cond.Evaluate(settingService));
        }
    }
}
