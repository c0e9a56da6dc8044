using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Contour de ligne cliquable : surligne au survol ou au focus et déclenche
/// <see cref="Cliquee"/> au clic gauche ou avec Entrée / Espace.
/// </summary>
public sealed class LigneCliquable : Border
{
    private readonly IBrush _normal;
    private readonly IBrush _survol;
    public event Action? Cliquee;

    /// <summary>
    /// With no subscribers this does nothing.
    /// </summary>
    public void Declencher() => Cliquee?.Invoke();

    private void SurvolDebut(object? sender, PointerEventArgs e) => Background = _survol;
    private void SurvolFin(object? sender, PointerEventArgs e) => Background = _normal;
    private void FocusRecu(object? sender, FocusChangedEventArgs e) => Background = _survol;
    private void FocusPerdu(object? sender, FocusChangedEventArgs e) => Background = _normal;
    private void PointeurRelache(object? sender, PointerReleasedEventArgs e)
    {
        // Tests the button that started the press, so only a left press followed by its release
        // fires; right or middle clicks never do.
        if (e.InitialPressMouseButton == MouseButton.Left) Declencher();
    }

    private void ToucheEnfoncee(object? sender, KeyEventArgs e)
    {
        // Marking the key handled keeps Enter or Space from also reaching parent controls after
        // the click fires.
        if (e.Key is Key.Enter or Key.Space) { Declencher(); e.Handled = true; }
    }
}
