/*
 * Shows short-lived notification cards in a vertical stack anchored to the bottom-right of a host
 * panel. Initialize adds one shared StackPanel to the host. Show does nothing until that has
 * happened. Show posts the card's construction to the Avalonia UI thread, so callers need not be
 * on it. A one-shot timer then removes that card after the chosen delay. The four shorthand
 * methods pass their kind and keep the default duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace CyreNex.Client.App.Services;

public enum ToastKind { Success, Error, Info, Warning }

/// <summary>
/// Toast notifications stacked bottom-right. Auto-dismiss after 4s.
/// Initialize once with the host Panel.
/// </summary>
public static class ToastService
{
    /// <summary>
    /// The single container for all toasts; it stays null until Initialize runs.
    /// </summary>
    private static StackPanel? _container;

    public static void Initialize(Panel host)
    {
        // Later calls return here, so the container stays in the first host even if another panel
        // is passed.
        if (_container is not null) return;
        // ZIndex 9999 keeps the stack drawn above the host's other children.
        _container = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment   = VerticalAlignment.Bottom,
            Margin              = new Thickness(0, 0, 24, 24),
            Spacing             = 8,
            ZIndex              = 9999,
        };
        host.Children.Add(_container);
    }

    public static void Show(string message, ToastKind kind = ToastKind.Info, int durationMs = 4000)
    {
        // Before Initialize, messages are dropped without any error.
        if (_container is null) return;
        Dispatcher.UIThread.Post(() =>
        {
            // Info has no arm of its own and takes the default colours and icon.
            var (bg, fg, icon) = kind switch
            {
                ToastKind.Success => ("#27AE60", "white", "✓"),
                ToastKind.Error   => ("#E74C3C", "white", "✗"),
                ToastKind.Warning => ("#E67E22", "white", "⚠"),
                _                 => ("#0F2A47", "white", "ℹ"),
            };
            var border = new Border
            {
                Background   = Brush.Parse(bg),
                CornerRadius = new CornerRadius(8),
                Padding      = new Thickness(16, 12),
                MinWidth     = 280,
                MaxWidth     = 480,
                BoxShadow    = BoxShadows.Parse("0 4 12 0 #40000000"),
            };
            var stack = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            stack.Children.Add(new TextBlock
            {
                Text = icon, FontSize = 18, Foreground = Brush.Parse(fg),
                FontWeight = FontWeight.Bold, VerticalAlignment = VerticalAlignment.Center
            });
            stack.Children.Add(new TextBlock
            {
                Text = message, Foreground = Brush.Parse(fg), FontSize = 13, FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 380,
            });
            border.Child = stack;
            // Each new card is added as the last child, so the newest toast sits lowest in the
            // bottom-aligned stack.
            _container.Children.Add(border);

            DispatcherTimer.RunOnce(() =>
            {
                // The Contains check skips removal when the card is no longer in the container.
                if (_container.Children.Contains(border))
                    _container.Children.Remove(border);
            }, TimeSpan.FromMilliseconds(durationMs));
        });
    }

    public static void Success(string m) => Show(m, ToastKind.Success);
    public static void Error(string m)   => Show(m, ToastKind.Error);
    public static void Warning(string m) => Show(m, ToastKind.Warning);
    public static void Info(string m)    => Show(m, ToastKind.Info);
}
