/*
 * Immutable record of text fields and flags, with the last three parameters optional.
 */
namespace CyreNex.Client.App.Services;


public sealed record GabaritProfil(
    string Cle, string Nom, string Description, string RoleParDefaut, bool Personnalise,
    Guid? Id = null, bool Libre = false, int[]? Modules = null);
