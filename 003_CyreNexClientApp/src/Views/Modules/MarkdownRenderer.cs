/*
 * Turns a Markdown string into a tree of Avalonia controls stacked in a vertical panel. Render
 * calls BuildBlocks, which reads the text line by line. It sorts each line into a code fence,
 * table, blank line, heading, check-mark line, bullet, numbered item, colon label or paragraph
 * text, and adds one control per block in source order. Every text block sends its content through
 * ParseInlines, which cuts it into styled runs for inline code, bold, italic and links. Code
 * blocks get a toolbar whose buttons copy the code, save it, or open an SVG/HTML preview from a
 * temp file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input.Platform;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>
/// Rendu Markdown → Avalonia Controls (100% C#, sans dépendance externe).
/// Couvre : titres #..####, gras **, italique *, code `inline`, blocs ```code```
/// avec barre Copier/Enregistrer, tableaux | |, listes à puces / numérotées,
/// symboles ✔✖⚠ colorés, paragraphes.
/// Utilisé par le Forgeron (fiches techniques riches).
/// </summary>
public static class MarkdownRenderer
{
    /// <summary>
    /// Font fallback list shared by inline code runs and the code block body.
    /// </summary>
    static readonly FontFamily Mono = new("Cascadia Code, Consolas, Menlo, monospace");
    static readonly IBrush CodeFg = Brush.Parse("#C7254E");
    static readonly IBrush LinkFg = Brush.Parse("#2E86DE");
    static readonly IBrush OkFg = Brush.Parse("#1E7E34"), KoFg = Brush.Parse("#C0392B"), WarnFg = Brush.Parse("#9C6500");
    static readonly IBrush TableBorder = Brush.Parse("#D6DCE3"), TableHead = Brush.Parse("#EEF3F8");

    /// <summary>
    /// Alternatives are tried left to right at each position, so backtick code wins over emphasis
    /// inside it and `**x**` matches as bold before single-star italic. Single-star italic needs no
    /// word character or star on either side and a non-space first character, so `2*3*4` and `a *
    /// b` stay plain. Underscore italic needs no adjacent word character, so snake_case names stay
    /// literal.
    /// </summary>
    static readonly Regex Inline = new(
        @"(`[^`]+`)|(\*\*[^*]+\*\*)|((?<![\w*])\*[^*\s][^*]*\*(?![\w*]))|((?<!\w)_[^_\s][^_]*_(?!\w))|(\[[^\]]+\]\([^)]+\))",
        RegexOptions.Compiled);

    /// <summary>Markdown → arbre de contrôles.</summary>
    public static Control Render(string markdown, IBrush textBrush)
    {
        var root = new StackPanel { Spacing = 8 };
        try
        {
            BuildBlocks(root, markdown ?? "", textBrush);
            // Whitespace-only or empty input produces no blocks, so the raw text is added as one
            // paragraph and the result always has at least one child.
            if (root.Children.Count == 0)
                root.Children.Add(Paragraph(markdown ?? "", textBrush));
        }
        catch // repli << texte brut >> : jamais de crash UI
        {
            // Removes blocks built before the exception so the fallback is the only child.
            root.Children.Clear();
            root.Children.Add(new SelectableTextBlock
            {
                Text = markdown ?? "", TextWrapping = TextWrapping.Wrap, Foreground = textBrush
            });
        }
        return root;
    }

    /* ============ Parser de blocs ============ */

    static void BuildBlocks(StackPanel panel, string md, IBrush text)
    {
        // CRLF is replaced before lone CR so that "\r\n" becomes one break, not two.
        var lines = md.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
        int i = 0;
        // Collects consecutive plain lines, which FlushPara joins with spaces, so single line
        // breaks inside a paragraph are soft.
        var para = new List<string>();

        // Every other block type calls this first, so pending paragraph text is emitted before the
        // block that ends it.
        void FlushPara()
        {
            if (para.Count == 0) return;
            panel.Children.Add(Paragraph(string.Join(" ", para), text));
            para.Clear();
        }

        while (i < lines.Length)
        {
            string line = lines[i];

            // Bloc de code ```lang ... ```
            if (line.TrimStart().StartsWith("```"))
            {
                FlushPara();
                // Example: "```Python " trims to "```Python", loses its backticks and becomes
                // "python".
                string lang = line.Trim().TrimStart('`').Trim().ToLowerInvariant();
                var code = new StringBuilder();
                i++;
                // Any line whose trimmed start is ``` closes the block, whatever follows it. With
                // no closing fence, the block runs to the end of the input.
                while (i < lines.Length && !lines[i].TrimStart().StartsWith("```")) { code.AppendLine(lines[i]); i++; }
                // If the fence was unterminated, this pushes i past the end and the outer loop
                // stops.
                i++; // saute la fence fermante
                // AppendLine adds a newline after every line, and TrimEnd removes the last one
                // along with any trailing blank lines.
                panel.Children.Add(CodeBlock(code.ToString().TrimEnd('\n', '\r'), lang));
                continue;
            }

            // Tableau | a | b | suivi d'une ligne |---|---|
            if (line.TrimStart().StartsWith("|") && i + 1 < lines.Length &&
                Regex.IsMatch(lines[i + 1].Trim(), @"^\|?\s*:?-{2,}"))
            {
                FlushPara();
                // A table needs a pipe-led line followed by a separator such as "|---|" or ":--".
                // i += 2 skips the header and separator, then rows continue while lines start with
                // a pipe. A pipe line without a separator falls through to paragraph text.
                var rows = new List<string[]> { SplitRow(line) };
                i += 2;
                while (i < lines.Length && lines[i].TrimStart().StartsWith("|"))
                    rows.Add(SplitRow(lines[i++]));
                panel.Children.Add(Table(rows, text));
                continue;
            }

            // Ligne vide = fin de paragraphe
            if (string.IsNullOrWhiteSpace(line)) { FlushPara(); i++; continue; }

            // Titres
            var h = Regex.Match(line, @"^(#{1,4})\s+(.*)$");
            // Only 1 to 4 hashes followed by whitespace count, so "#####" or "#title" becomes
            // paragraph text.
            if (h.Success)
            {
                FlushPara();
                // The hash count is the heading level.
                panel.Children.Add(Heading(h.Groups[2].Value, h.Groups[1].Value.Length, text));
                i++; continue;
            }

            // Symbole de vérification en tête : ✔/✖/⚠ {libellé}
            var mk = Regex.Match(line, @"^\s*([✔✖⚠])\s*(.*)$");
            if (mk.Success)
            {
                FlushPara();
                // The check mark is kept as the list marker and only its colour changes.
                var brush = mk.Groups[1].Value == "✔" ? OkFg : mk.Groups[1].Value == "✖" ? KoFg : WarnFg;
                panel.Children.Add(ListItem(mk.Groups[1].Value + "  ", mk.Groups[2].Value, text, brush));
                i++; continue;
            }

            // Liste à puces
            var ul = Regex.Match(line, @"^\s*[-*+•]\s+(.*)$");
            // A line like "**bold** text" is not a bullet, because \s+ must follow the single
            // marker character.
            if (ul.Success) { FlushPara(); panel.Children.Add(ListItem("•  ", ul.Groups[1].Value, text)); i++; continue; }

            // Liste numérotée
            var ol = Regex.Match(line, @"^\s*(\d+)[.)]\s+(.*)$");
            // The source number is kept but always shown with a dot, so "3) x" renders as "3.  x".
            // Indentation is ignored for every list type, so nested lists render flat.
            if (ol.Success) { FlushPara(); panel.Children.Add(ListItem(ol.Groups[1].Value + ".  ", ol.Groups[2].Value, text)); i++; continue; }

            // Libellé isolé se terminant par « : » → gras
            if (line.TrimEnd().EndsWith(":") && para.Count == 0)
            {
                // A colon-ending line becomes a bold label only when no paragraph is pending;
                // otherwise it joins the current paragraph.
                panel.Children.Add(Paragraph(line.Trim(), text, bold: true));
                i++; continue;
            }

            para.Add(line.Trim());
            i++;
        }
        FlushPara();
    }

    static string[] SplitRow(string line)
    {
        // Example: "| a || b |" loses its outer pipes and splits to ["a", "", "b"], so empty cells
        // are kept.
        var t = line.Trim();
        if (t.StartsWith("|")) t = t[1..];
        if (t.EndsWith("|")) t = t[..^1];
        return t.Split('|').Select(c => c.Trim()).ToArray();
    }

    /* ============ Composants ============ */

    static Control Table(List<string[]> rows, IBrush text)
    {
        // The widest row sets the column count. The caller always passes at least the header row,
        // so Max has input.
        int cols = rows.Max(r => r.Length);
        var grid = new Grid();
        for (int c = 0; c < cols; c++) grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

        for (int r = 0; r < rows.Count; r++)
        {
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            for (int c = 0; c < cols; c++)
            {
                // Rows shorter than the widest are padded with empty cells.
                string cell = c < rows[r].Length ? rows[r][c] : "";
                bool head = r == 0;
                // Bold markers are removed before the test, so "**1 234,50 $**" is right-aligned.
                // Header cells are never treated as numeric.
                bool numeric = !head && NumberCell.IsMatch(cell.Replace("**", ""));
                var tb = new SelectableTextBlock
                {
                    TextWrapping = TextWrapping.Wrap, MaxWidth = 280, Foreground = text,
                    FontSize = 12.5, FontWeight = head ? FontWeight.SemiBold : FontWeight.Normal,
                    TextAlignment = numeric ? TextAlignment.Right : TextAlignment.Left
                };
                foreach (var run in ParseInlines(cell, text)) tb.Inlines!.Add(run);

                var border = new Border
                {
                    BorderBrush = TableBorder,
                    BorderThickness = new Thickness(c == 0 ? 1 : 0, r == 0 ? 1 : 0, 1, 1),
                    Background = head ? TableHead : (r % 2 != 0 ? Brushes.White : Brush.Parse("#FAFBFD")),
                    Padding = new Thickness(10, 5),
                    Child = tb
                };
                Grid.SetRow(border, r); Grid.SetColumn(border, c);
                grid.Children.Add(border);
            }
        }
        // Wide tables scroll sideways, and vertical scrolling is disabled so the table keeps its
        // natural height inside the outer panel.
        return new ScrollViewer
        {
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
            Content = grid
        };
    }

    static Control Paragraph(string s, IBrush text, bool bold = false)
    {
        var tb = new SelectableTextBlock
        {
            TextWrapping = TextWrapping.Wrap, Foreground = text, LineHeight = 21,
            FontWeight = bold ? FontWeight.SemiBold : FontWeight.Normal
        };
        foreach (var run in ParseInlines(s, text)) tb.Inlines!.Add(run);
        return tb;
    }

    static Control Heading(string s, int level, IBrush text)
    {
        var tb = new SelectableTextBlock
        {
            TextWrapping = TextWrapping.Wrap, Foreground = text, FontWeight = FontWeight.Bold,
            FontSize = level == 1 ? 17 : level == 2 ? 15 : 14, Margin = new Thickness(0, 2, 0, 0)
        };
        foreach (var run in ParseInlines(s, text)) tb.Inlines!.Add(run);
        return tb;
    }

    static Control ListItem(string marker, string s, IBrush text, IBrush? markerBrush = null)
    {
        // The marker sits in an Auto column and the text in a star column, so wrapped lines stay
        // aligned under the text rather than the marker.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), Margin = new Thickness(4, 0, 0, 0) };
        var dot = new TextBlock { Text = marker, Foreground = markerBrush ?? text, FontWeight = FontWeight.SemiBold };
        var body = new SelectableTextBlock
        {
            TextWrapping = TextWrapping.Wrap, Foreground = text, LineHeight = 21
        };
        foreach (var run in ParseInlines(s, text)) body.Inlines!.Add(run);
        Grid.SetColumn(dot, 0); Grid.SetColumn(body, 1);
        grid.Children.Add(dot); grid.Children.Add(body);
        return grid;
    }

    static Control CodeBlock(string code, string lang)
    {
        // SVG is detected from an "svg" tag, or from "xml" or no tag when the content starts with
        // "<svg".
        bool isSvg = lang == "svg" || (lang is "xml" or "" && code.TrimStart().StartsWith("<svg", StringComparison.OrdinalIgnoreCase));
        bool isHtml = lang is "html" or "htm" || (lang == "" && code.TrimStart().StartsWith("<!doctype html", StringComparison.OrdinalIgnoreCase));

        var bar = new StackPanel
        {
            Orientation = Orientation.Horizontal, Spacing = 6,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right
        };
        var tag = new TextBlock
        {
            Text = isSvg ? "SVG" : isHtml ? "HTML" : (lang.Length > 0 ? lang.ToUpperInvariant() : "CODE"),
            Foreground = Brush.Parse("#8FA3B8"), FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0)
        };
        bar.Children.Add(tag);
        // Nothing happens if the button is not attached to a top level with a clipboard; after a
        // copy, the label changes to confirm it.
        bar.Children.Add(BarButton("📋 Copier", async b =>
        {
            var clip = TopLevel.GetTopLevel(b)?.Clipboard;
            if (clip is not null) { await clip.SetTextAsync(code); b.Content = "✔ Copié"; }
        }));
        if (isSvg || isHtml)
        {
            bar.Children.Add(BarButton("👁 Aperçu", _ =>
            {
                try
                {
                    // SVG markup is wrapped in a minimal centred HTML page, while HTML code is
                    // written unchanged.
                    string doc = isSvg
                        ? "<!doctype html><html><head><meta charset=\"utf-8\"><title>Aperçu Forgeron</title></head><body " +
                          "style=\"margin:0;display:grid;place-items:center;min-height:100vh;background:#f4f6f9\">" + code + "</body></html>"
                        : code;
                    // A fresh Guid in "N" format gives each preview click its own file name.
                    string path = Path.Combine(Path.GetTempPath(), $"forgeron-apercu-{Guid.NewGuid():N}.html");
                    File.WriteAllText(path, doc, new UTF8Encoding(false));
                    // Shell execution lets the OS open the .html file with its default handler.
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                }
                catch { /* aperçu indisponible */ }
                return Task.CompletedTask;
            }));
        }
        bar.Children.Add(BarButton("💾 Enregistrer", async b =>
        {
            var sp = TopLevel.GetTopLevel(b)?.StorageProvider;
            if (sp is null) return;
            // SVG and HTML take precedence over the language tag, and unknown tags save as .txt.
            string ext = isSvg ? "svg" : isHtml ? "html" : lang switch
            {
                "python" or "py" => "py", "csharp" or "cs" or "c#" => "cs", "js" or "javascript" => "js",
                "sql" => "sql", "powershell" or "ps1" => "ps1", "css" => "css", "json" => "json",
                "sh" or "bash" => "sh", _ => "txt"
            };
            var file = await sp.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Enregistrer",
                SuggestedFileName = $"forgeron.{ext}",
                DefaultExtension = ext
            });
            // The picker returns null when the user cancels.
            if (file is null) return;
            await using var stream = await file.OpenWriteAsync();
            // UTF-8 without a BOM. The writer is disposed before the stream, so its buffer is
            // flushed into the file.
            await using var w = new StreamWriter(stream, new UTF8Encoding(false));
            await w.WriteAsync(code);
            b.Content = "✔ Enregistré";
        }));

        // Code is never wrapped. The scroll viewer below scrolls in both directions and caps the
        // height at 460.
        var body = new SelectableTextBlock
        {
            Text = code, FontFamily = Mono, FontSize = 12.5,
            Foreground = Brush.Parse("#E6EDF3"), TextWrapping = TextWrapping.NoWrap
        };
        var scroll = new ScrollViewer
        {
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            MaxHeight = 460,
            Content = body
        };

        var panel = new StackPanel { Spacing = 6 };
        panel.Children.Add(bar);
        panel.Children.Add(scroll);
        return new Border
        {
            Background = Brush.Parse("#0F1B2A"), CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14, 8, 14, 10),
            Child = panel
        };
    }

    static Button BarButton(string text, Func<Button, Task> onClick)
    {
        var b = new Button
        {
            Content = text, FontSize = 11, Padding = new Thickness(8, 2),
            Background = Brush.Parse("#1D3047"), Foreground = Brush.Parse("#DCE6F0"),
            BorderThickness = new Thickness(0), CornerRadius = new CornerRadius(5)
        };
        // The button is passed to the action so it can relabel itself. Any exception from the
        // action is swallowed here, so copy or save failures never leave the handler.
        b.Click += async (_, _) => { try { await onClick(b); } catch { } };
        return b;
    }

    /* ============ Inlines ============ */

    static IEnumerable<Inline> ParseInlines(string s, IBrush text)
    {
        // pos marks the end of the previous match, and the text between matches becomes plain
        // runs. Example: "a **b** `c`" yields "a ", bold "b", " " and code "c". The sequence is
        // produced lazily as it is enumerated.
        int pos = 0;
        foreach (Match m in Inline.Matches(s))
        {
            if (m.Index > pos) yield return new Run(s.Substring(pos, m.Index - pos)) { Foreground = text };
            string v = m.Value;
            // Trim removes every backtick at both ends of the code span.
            if (v.StartsWith("`"))
                yield return new Run(v.Trim('`')) { FontFamily = Mono, Foreground = CodeFg };
            else if (v.StartsWith("**"))
                yield return new Run(v[2..^2]) { FontWeight = FontWeight.Bold, Foreground = text };
            else if (v.StartsWith("*") || v.StartsWith("_"))
                yield return new Run(v[1..^1]) { FontStyle = FontStyle.Italic, Foreground = text };
            else
            {
                // Only the label is shown, in link colour; the URL is dropped and the run has no
                // click action.
                var link = Regex.Match(v, @"^\[([^\]]+)\]\(([^)]+)\)$");
                yield return new Run(link.Success ? link.Groups[1].Value : v) { Foreground = LinkFg };
            }
            pos = m.Index + m.Length;
        }
        // Emits any text after the last match, or the whole string when nothing matched.
        if (pos < s.Length) yield return new Run(s[pos..]) { Foreground = text };
    }

    /// <summary>
    /// Accepts an optional sign (hyphen, minus or plus), optional parentheses, and digits mixed
    /// with space characters. An optional decimal part with "." or "," and an optional "$", "%" or
    /// "j" suffix may follow, so "(12)" and "45 %" match. Cells are trimmed, so an empty cell never
    /// matches.
    /// </summary>
    static readonly Regex NumberCell = new(@"^[-−+]?\(?[\d\s  ]+([.,]\d+)?\)?\s*(\$|%|j)?$", RegexOptions.Compiled);
}
