/*
 * Value converters for XAML bindings: one turns an email string into a validity flag, one negates
 * booleans, and a multi-value one swaps a feature label between its monthly and annual localized
 * texts. All three keep no state. Only the boolean inverter converts back; the other two throw
 * NotSupportedException, so they fit one-way bindings.
 */
using Microsoft.Maui.Controls;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Converters;

public class EmailValidationConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null, empty and whitespace-only input all yield true, so a blank value counts as valid
        // rather than as an error.
        if (value == null) return true;

        var email = value.ToString();
        if (string.IsNullOrWhiteSpace(email)) return true;

        // Daha toleranslı email regex - TLD'ler için daha geniş aralık
        var emailRegex = @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$";
        return Regex.IsMatch(email, emailRegex);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Bool değerini tersine çevirir
/// </summary>
public class InvertedBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return !boolValue;
        }

        // Any non-bool input, including null, becomes false rather than being passed through.
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return !boolValue;
        }

        return false;
    }
}

/// <summary>
/// Feature1 (Ücretli Geçiş) butonu dinamik metin converter'ı
/// </summary>
public class Feature1BillingConverter : IMultiValueConverter
{
    public object? Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length < 2)
        {
            return values?[0] ?? string.Empty;
        }

        string currentText = values[0]?.ToString() ?? string.Empty;
        // A missing or non-bool second value is treated as monthly.
        bool isYearly = values[1] is bool flag && flag;

        string feature1Text = LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue("Feature1", "Settings");
        string feature1YearText = LocalizationLibrary.UI.MAUI.Services.LocalizationService.GetValue("Feature1Annual", "Settings");

        // Text equal to either localized label is replaced by the label for the current period.
        // For example, the Feature1 text with isYearly true becomes the Feature1Annual text. Any
        // other text is returned unchanged.
        if (currentText == feature1Text)
        {
            return isYearly ? feature1YearText : feature1Text;
        }

        if (currentText == feature1YearText)
        {
            return isYearly ? feature1YearText : feature1Text;
        }

        return currentText;
    }

    public object[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
