using System.ComponentModel;

namespace CyreNex.Client.App.Views.Modules;

/// <summary>Une conversation du Forgeron dans la barre latérale ; le titre se renomme sur place.</summary>
public sealed class ConversationItem : INotifyPropertyChanged
{
    private string _title = "";

    public string SessionId { get; init; } = "";
    public string Subtitle { get; init; } = "";

    public string Title
    {
        get => _title;
        set { _title = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title))); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}

/// <summary>Un profil du Forgeron (modèle d'IA local du serveur).</summary>
public sealed class ProfileDto
{
    public string Id { get; set; } = "";
    public string Icon { get; set; } = "";
    public string Label { get; set; } = "";
    public string Model { get; set; } = "";
    public bool Installed { get; set; }
    public bool Loaded { get; set; }

    public override string ToString() => $"{Icon} {Label}";
}

/// <summary>État du Forgeron pour cet utilisateur : moteur, droits d'action, mode de confirmation, profils.</summary>
public sealed class StatusDto
{
    public bool Healthy { get; set; }
    public bool WriteEnabled { get; set; }
    public bool CanManageWrite { get; set; }
    public bool CanInstallModels { get; set; }
    public string Mode { get; set; } = "confirm";
    public int MaxActionsPerHour { get; set; }
    public List<ProfileDto> Profiles { get; set; } = new();
}
