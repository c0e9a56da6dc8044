/*
 * Plain data for one help article as HelpView reads it. Text fields default to empty strings and
 * every list starts as a new empty list, so readers can count and iterate without null checks.
 */
using System.Collections.Generic;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Un article d'aide du HelpCatalog ; les listes non données restent vides.</summary>
public sealed class HelpEntry
{
    public string Title { get; init; } = "";
    public string Category { get; init; } = "";
    public string Icon { get; init; } = "";
    public string Summary { get; init; } = "";
    public List<string> WhatItDoes { get; init; } = new();
    public List<string> HowToUse { get; init; } = new();
    public List<string> Tips { get; init; } = new();
    public List<string> Related { get; init; } = new();
    public List<string> KeyFeatures { get; init; } = new();
}
