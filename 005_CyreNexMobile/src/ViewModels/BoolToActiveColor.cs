/*
 * Turns a boolean binding value into one of two fixed brushes, so a control can show whether it is
 * active. A null or non-bool value counts as inactive, and only the one-way conversion is
 * supported.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CyreNex.Mobile.Views;
using Avalonia.Controls.ApplicationLifetimes;

namespace CyreNex.Mobile.ViewModels
{
    public sealed class BoolToActiveColor : Avalonia.Data.Converters.IValueConverter
    {
        public static readonly BoolToActiveColor Instance = new();

        public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            bool isActive = value is bool b && b;
            return isActive
                ? Avalonia.Media.Brush.Parse("#0F2A47")
                : Avalonia.Media.Brush.Parse("#9AA5B1");
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
            => throw new NotSupportedException();
    }
}
