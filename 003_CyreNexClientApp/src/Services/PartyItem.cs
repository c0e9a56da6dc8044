/*
 * Copies a customer or vendor Party into a flat item for autocomplete through From, then builds
 * display strings from those fields: DisplayText, which ToString also returns, and Details, which
 * joins city, phone and email with " · ".
 */
using CyreNex.Tenant.Domain.Entities;

namespace CyreNex.Client.App.Services;

/// <summary>Élément système pour l'autocomplète des clients et des fournisseurs (n° · nom + coordonnées).</summary>
public sealed class PartyItem
{
    public Guid Id { get; set; }
    public string Number { get; set; } = "";
    public string Name { get; set; } = "";
    public string? LegalName { get; set; }
    public string? ContactName { get; set; }
    public string? City { get; set; }
    public string? Province { get; set; }
    public string? Phone { get; set; }
    public string? Mobile { get; set; }
    public string? Email { get; set; }
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// With a blank Number this shows Name alone; otherwise it shows "Name · Number".
    /// </summary>
    public string DisplayText => string.IsNullOrWhiteSpace(Number) ? Name : $"{Name} · {Number}";

    /// <summary>Coordonnées renseignées, prêtes à afficher (ville · téléphone · courriel).</summary>
    public string Details
    {
        get
        {
            var parts = new List<string>(3);
            if (!string.IsNullOrWhiteSpace(City)) parts.Add(City.Trim());
            // Mobile is used only when Phone is null or whitespace: Phone " " and Mobile "555"
            // give "555".
            var phone = !string.IsNullOrWhiteSpace(Phone) ? Phone : Mobile;
            if (!string.IsNullOrWhiteSpace(phone)) parts.Add(phone.Trim());
            if (!string.IsNullOrWhiteSpace(Email)) parts.Add(Email.Trim());
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// Details is rebuilt on each read, so this is true when at least one of city, phone or email
    /// is not blank.
    /// </summary>
    public bool HasDetails => Details.Length > 0;
    public bool IsInactive => !IsActive;

    public override string ToString() => DisplayText;

    /// <summary>
    /// ContactName is read from a Customer first, then from a Vendor; any other Party type leaves
    /// it null. A null Number or Name becomes an empty string.
    /// </summary>
    public static PartyItem From(Party p) => new()
    {
        Id = p.Id, Number = p.Number ?? "", Name = p.Name ?? "", LegalName = p.LegalName,
        ContactName = (p as Customer)?.ContactName ?? (p as Vendor)?.ContactName,
        City = p.City, Province = p.Province, Phone = p.Phone, Mobile = p.Mobile, Email = p.Email,
        IsActive = p.IsActive,
    };
}
