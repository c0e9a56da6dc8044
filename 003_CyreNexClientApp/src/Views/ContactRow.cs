namespace CyreNex.Client.App.Views;

/// <summary>Contact créé par NewContactDialog : client ou fournisseur, avec de quoi l'afficher dans une liste.</summary>
public sealed class ContactRow
{
    public Guid Id { get; set; }
    /// <summary>« Client » ou « Fournisseur ».</summary>
    public string Kind { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Subtitle { get; set; }
}
