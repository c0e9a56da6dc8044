/*
 * Draws a vertical bar chart onto a Canvas that serves as the control's content. Every shape and
 * label is rebuilt from scratch whenever SetData, ValueFormat, BarBrush or a size change calls
 * Render. Render scales the bars against a rounded-up maximum from NiceMax and draws five
 * gridlines with axis labels. It switches to a two-decimal format through WithCents when grid
 * values have fractions, and blanks the inner labels when HasAdjacentDuplicates finds repeated
 * text. Layout uses fixed pixel margins: 24 at the top, 36 for category labels, 40 for the axis
 * column and 12 on the right.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Media;

namespace CyreNex.Client.App.Views.Controls;

/// <summary>
/// Vertikale Balkenchart per Avalonia-Canvas. Bewusst ohne externe
/// Chart-Bibliothek gehalten — fuer laufende Kosten ("in Euro") reicht ein
/// Balkendiagramm mit Wert-Beschriftung auf der Y-Achse.
/// </summary>
public sealed class BarChart : UserControl
{
    private readonly Canvas _canvas;
    private System.Collections.Generic.List<(string Label, decimal Value)> _data =
        new();
    /// <summary>
    /// "C0" formats as currency with no decimals in the current culture.
    /// </summary>
    private string _valueFormat = "C0";
    private IBrush _barBrush = Brush.Parse("#2E86DE");
    private IBrush _bgBrush = Brush.Parse("#F4F6F8");

    public BarChart()
    {
        _canvas = new Canvas { Background = Brushes.Transparent };
        Content = _canvas;
        // Bounds are zero before layout, so Render returns early until a size change gives it a
        // real area.
        SizeChanged += (_, _) => Render();
    }

    public string ValueFormat { get => _valueFormat; set { _valueFormat = value; Render(); } }
    public IBrush BarBrush { get => _barBrush; set { _barBrush = value; Render(); } }

    public void SetData(System.Collections.Generic.IEnumerable<(string label, decimal value)> data)
    {
        // ToList takes a snapshot, so later renders read this list and never enumerate the
        // caller's sequence again.
        _data = data.ToList();
        Render();
    }

    private void Render()
    {
        // The canvas is cleared first, so an early return below leaves it empty rather than
        // showing a stale chart.
        _canvas.Children.Clear();
        if (_data.Count == 0 || Bounds.Width <= 0 || Bounds.Height <= 0)
        {
            return;
        }

        const double labelHeight = 36;
        const double axisWidth = 40;

        double w = Bounds.Width;
        double h = Bounds.Height;
        double plotW = w - axisWidth - 12;
        double plotH = h - 24 - labelHeight;
        if (plotW <= 0 || plotH <= 0)
        {
            return;
        }

        double maxValue = (double)_data.Max(d => d.Value);
        // When all values are zero or negative, the 1 keeps niceMax positive, so the bar-height
        // division never divides by zero.
        if (maxValue <= 0) maxValue = 1;
        double niceMax = NiceMax(maxValue);

        // Y-Achse: 5 Gitterlinien ueber den vollen Bereich, mit Wert-Beschriftung.
        // Hat einer der Gitterwerte Nachkommastellen (typisch bei max kleiner 1),
        // wird mit zwei Nachkommastellen ("F2"/"C2") formatiert, sonst
        // verschwinden die Kostenspruenge komplett hinter "€0".
        var steps = Enumerable
            .Range(0, 5)
            .Select(i => (decimal)(niceMax * (1d - i / 4d)))
            .ToList();
        // For example, a maximum of 3 gives niceMax 5 and steps 5, 3.75, 2.5, 1.25, 0; the
        // fractions switch the labels to cents.
        bool needsCents = steps.Any(v => v != decimal.Truncate(v));
        var axisLabels = steps
            .Select(v => v.ToString(needsCents ? WithCents(_valueFormat) : _valueFormat))
            .ToList();
        // A custom ValueFormat can round neighbouring grid values to the same text, and then only
        // the top and bottom labels are kept.
        if (HasAdjacentDuplicates(axisLabels))
        {
            // Bei gleichen Nachbarn nur Ober- und Untergrenze beschriften.
            axisLabels = axisLabels
                .Select((t, i) => i is > 0 and < 4 ? "" : t)
                .ToList();
        }

        for (int i = 0; i <= 4; i++)
        {
            // i = 0 is the top line (niceMax) and i = 4 the baseline (zero), matching the order of
            // steps.
            double y = 24 + plotH * i / 4;
            var line = new Avalonia.Controls.Shapes.Line
            {
                StartPoint = new Avalonia.Point(axisWidth, y),
                EndPoint = new Avalonia.Point(w - 12, y),
                Stroke = Brush.Parse("#E5E9EE"),
                StrokeThickness = 1,
            };
            _canvas.Children.Add(line);

            if (axisLabels[i].Length > 0)
            {
                var label = new TextBlock
                {
                    Text = axisLabels[i],
                    FontSize = 9,
                    Foreground = Brush.Parse("#5A6675"),
                };
                Canvas.SetLeft(label, 4);
                Canvas.SetTop(label, y - 6);
                _canvas.Children.Add(label);
            }
        }

        // Bars have 6 px gaps before, between and after them: plotW 300 with 4 bars gives (300 -
        // 30) / 4 = 67.5 px per bar.
        double barW = (plotW - 6 * (_data.Count + 1)) / Math.Max(1, _data.Count);

        for (int i = 0; i < _data.Count; i++)
        {
            (string Label, decimal Value) bar = _data[i];
            var value = bar.Value;
            // Example: value 150 with niceMax 200 and plotH 200 gives 150 px; zero or negative
            // values get height 0.
            double barH = value > 0 ? (double)(value / (decimal)niceMax) * plotH : 0;
            double x = axisWidth + 6 + i * (barW + 6);
            double y = 24 + plotH - barH;

            // Bars under one pixel high are skipped, but their category label is still drawn
            // below.
            if (barH >= 1)
            {
                var rect = new Avalonia.Controls.Shapes.Rectangle
                {
                    Width = barW, Height = barH,
                    Fill = _barBrush,
                    RadiusX = 3, RadiusY = 3,
                };
                Canvas.SetLeft(rect, x);
                Canvas.SetTop(rect, y);
                _canvas.Children.Add(rect);
            }

            // Wert-Beschriftung oben im Balken (nur wenn es passt, sonst
            // verschwimmt es).
            if (barH > 16 && value > 0)
            {
                var valueLabel = new TextBlock
                {
                    Text = value.ToString(_valueFormat),
                    FontSize = 9, FontWeight = FontWeight.SemiBold,
                    Foreground = Brushes.White,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    Width = barW, TextAlignment = TextAlignment.Center,
                };
                Canvas.SetLeft(valueLabel, x);
                Canvas.SetTop(valueLabel, y + 4);
                _canvas.Children.Add(valueLabel);
            }

            var categoryLabel = new TextBlock
            {
                Text = bar.Label, FontSize = 9,
                Foreground = Brush.Parse("#5A6675"),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                Width = barW, TextAlignment = TextAlignment.Center,
            };
            Canvas.SetLeft(categoryLabel, x);
            Canvas.SetTop(categoryLabel, 24 + plotH + 6);
            _canvas.Children.Add(categoryLabel);
        }
    }

    private static bool HasAdjacentDuplicates(System.Collections.Generic.IReadOnlyList<string> labels)
    {
        for (int i = 1; i < labels.Count; i++)
        {
            // Empty strings are ignored, so labels that have already been blanked never count as
            // duplicates.
            if (labels[i].Length > 0 && labels[i] == labels[i - 1])
            {
                return true;
            }
        }
        return false;
    }

    private static string WithCents(string format)
    {
        // Only C, N and F formats keep their type letter with precision 2, so "C0" becomes "C2"
        // and "n" becomes "n2"; any other format becomes "N2".
        if (format.Length < 1 || !"CcNnFf".Contains(format[0]))
        {
            return "N2";
        }

        char first = format[0];
        Span<char> withCents = stackalloc char[] { first, '2' };
        return withCents.ToString();
    }

    private static double NiceMax(double max)
    {
        if (max <= 0) return 1;
        // Rounds up to 1, 2, 5 or 10 times a power of ten: 340 gives exp 2 and frac 3.4, so 5 ×
        // 100 = 500.
        double exp = Math.Floor(Math.Log10(max));
        double frac = max / Math.Pow(10, exp);
        double nice = frac <= 1 ? 1 : frac <= 2 ? 2 : frac <= 5 ? 5 : 10;
        return nice * Math.Pow(10, exp);
    }
}
