using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

namespace CyreNex.Client.App.Services;

/// <summary>Capture le contexte de l'écran pour le forgeron : vue courante, article sélectionné,
/// valeurs de champs. Le plus prudent possible : chaque capture est protégée (try/catch), et les
/// champs sensibles (mots de passe, jetons, clés, IBAN, cartes…) sont exclus automatiquement.</summary>
public static class ForgeronEcranContexte
{
    /// <summary>
    /// Matched against field labels and property names, not values. The unanchored alternatives
    /// match anywhere, so "Passport" or "KeyDate" are excluded too; only "nas" and "sin" must end
    /// the name.
    /// </summary>
    private static readonly Regex Sensible = new(
        "pass|secret|token|jeton|iban|swift|account|compte|nas$|sin$|ssn|cvv|card|carte|key|cle|hash|salt|storage|path|url",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Order only matters per item: the first public property whose name matches (case-insensitive)
    /// becomes the label, in reflection order.
    /// </summary>
    private static readonly string[] LabelProps = ["Name", "Nom", "Number", "InvoiceNumber", "Numero", "Title", "Titre", "FileName", "DisplayName", "Email", "Description"];

    /// <summary>Capture le contexte d'une vue. <paramref name="vue"/> = contenu de l'onglet actif.</summary>
    public static ForgeronEcran Capturer(Control? vue, ModuleEntry? module)
    {
        var ctx = new ForgeronEcran(module is null ? null : (int?)module.Id, module?.DisplayFr, null, null, null, null, null);
        if (vue is null) return ctx;
        try
        {
            // Vue qui fournit elle-même son contexte.
            if (vue is IForgeronContexte fournisseur) return fournisseur.Contexte(ctx);

            // Materialised once so the list selection and the filter scans walk the same visible
            // controls.
            var controles = vue.GetVisualDescendants().OfType<Control>().Where(c => c.IsEffectivelyVisible).ToList();

            // 1) Article sélectionné : premier élément sélectionné de liste/grille qui n'est PAS un champ de
            //    saisie ni un contrôle visuel (hors ComboBox).
            var selection = controles.OfType<SelectingItemsControl>()
                .FirstOrDefault(l => l is not ComboBox && l.SelectedItem is not null and not Control)?.SelectedItem;
            // With no selection, the record fields stay unset and only the filters below are
            // captured.
            if (selection is not null)
            {
                var (type, id, label, fields) = Decrire(selection);
                ctx = ctx with { RecordType = type, RecordId = id, RecordLabel = label, Fields = fields };
            }

            // 2) Valeurs saisies par l'usager : zones de texte remplies et choix sélectionnés (hors sensible).
            var valeurs = new Dictionary<string, string>();
            // Multiline boxes and masked boxes (any PasswordChar) are skipped before the label is
            // even checked.
            foreach (var t in controles.OfType<TextBox>().Where(t => !string.IsNullOrWhiteSpace(t.Text) && !t.AcceptsReturn && t.PasswordChar == '\0'))
            {
                var nom = Nom(t, t.PlaceholderText);
                // At most 8 entries overall; text boxes are taken first, so a busy form can leave
                // no room for combo choices. A repeated label overwrites the earlier value.
                if (nom.Length > 0 && !Sensible.IsMatch(nom) && valeurs.Count < 8) valeurs[nom] = t.Text!.Trim();
            }
            foreach (var c in controles.OfType<ComboBox>().Where(c => c.SelectedItem is not null))
            {
                var nom = Nom(c, null);
                // A ComboBoxItem's own ToString would give the control type, so its Content is
                // read instead.
                var val = c.SelectedItem is ComboBoxItem cbi ? cbi.Content?.ToString() : c.SelectedItem?.ToString();
                if (nom.Length > 0 && !string.IsNullOrWhiteSpace(val) && !Sensible.IsMatch(nom) && valeurs.Count < 8)
                    valeurs[nom] = val!;
            }
            // Filters stays unset rather than empty when nothing qualifies.
            if (valeurs.Count > 0) ctx = ctx with { Filters = valeurs };
        }
        catch { /* contexte partiel : jamais bloquant */ }
        return ctx;
    }

    /// <summary>Libellé d'un contrôle de filtre (saisie ou choix) : AutomationProperties.Name, sinon le
    /// filigrane, sinon le nom technique.</summary>
    private static string Nom(Control c, string? marque)
    {
        // Empty or whitespace at each step falls through; a control with no name at all yields ""
        // and is dropped by the caller.
        var nom = AutomationProperties.GetName(c);
        if (string.IsNullOrWhiteSpace(nom)) nom = marque;
        if (string.IsNullOrWhiteSpace(nom)) nom = c.Name;
        return (nom ?? "").Trim();
    }

    /// <summary>Décrit un élément de liste : type + identifiant + libellé humain + champs textuels pertinents.</summary>
    public static (string Type, string? Id, string Label, Dictionary<string, string>? Fields) Decrire(object item)
    {
        var type = item.GetType();
        var champs = new Dictionary<string, string>();
        string? id = null, libelle = null;

        foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            // Indexers cannot be read without arguments.
            if (p.GetIndexParameters().Length > 0) continue;
            var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            // On ne garde que des valeurs simples (pas de sous-objets, pas de collections).
            if (!t.IsPrimitive && t != typeof(string) && t != typeof(decimal) && t != typeof(DateTime)
                && t != typeof(DateOnly) && t != typeof(Guid) && !t.IsEnum) continue;
            object? v;
            // A throwing getter only skips that property.
            try { v = p.GetValue(item); } catch { continue; }
            if (v is null) continue;
            // Dates keep the day only, so the time of day never reaches the context.
            var s = v is DateTime dt ? dt.ToString("yyyy-MM-dd") : v is DateOnly dO ? dO.ToString("yyyy-MM-dd") : v.ToString() ?? "";

            // Id is taken before the sensitive check and is never counted among the fields.
            if (string.Equals(p.Name, "Id", StringComparison.Ordinal)) { id = s; continue; }
            // Empty strings and the all-zero Guid carry no information.
            if (Sensible.IsMatch(p.Name) || s.Length == 0 || s == Guid.Empty.ToString()) continue;
            if (libelle is null && LabelProps.Contains(p.Name, StringComparer.OrdinalIgnoreCase)) libelle = s;
            // Guids may serve as the label but never as a field; at most 12 fields, each cut to
            // 100 characters.
            if (champs.Count < 12 && t != typeof(Guid)) champs[p.Name] = s.Length > 100 ? s[..100] : s;
        }

        // Falls back to ToString when no label property had a value.
        return (type.Name, id, libelle ?? item.ToString()!, champs);
    }
}
