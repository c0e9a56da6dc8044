using System;
using System.Collections.Generic;
using CyreNex.Client.App.Services;
using AvaloniaApplication = Avalonia.Application;
using AvaloniaControl = Avalonia.Controls.Control;
using AvaloniaEasing = Avalonia.Animation.Easings.Easing;
using AvaloniaWindow = Avalonia.Controls.Window;

namespace CyreNex.Client.App.Services;

/// <summary>Un utilisateur de l'entreprise.</summary>
public sealed record UtilisateurEntreprise(
    Guid Id,
    string FullName,
    string Email,
    string Role,
    bool IsActive,
    bool TousLesModules,
    int[] Modules,
    DateTime? LastLoginUtc,
    DateTime CreatedAtUtc,
    bool DeuxFacteurs,
    bool MustChangePassword,
    bool DeuxFacteursRequis = false,
    bool JournalRenforce = false,
    bool VueRestreinte = false);

/// <summary>Les utilisateurs de l'entreprise, le nombre d'actifs et le nombre maximum autorisé.</summary>
public sealed record ListeUtilisateurs(List<UtilisateurEntreprise> Utilisateurs, int Actifs, int Maximum);
