using Avalonia.Controls;

namespace CyreNex.Mobile.Views;

/// <summary>One free-entry line card (description, quantity, unit price) built by AddGenericLineRow.</summary>
public sealed record GenericLineRow(TextBox Description, TextBox Quantity, TextBox UnitPrice, Border Card)
{
    /// <summary>Run by the card's ✕ button; set by the caller after the row is built.</summary>
    public Action? RemoveCallback { get; set; }
}
