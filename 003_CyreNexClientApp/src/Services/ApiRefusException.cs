using System;

namespace CyreNex.Client.App.Services;

/// <summary>Refus du serveur : statut HTTP, message français du corps <c>{ error }</c> et son <c>code</c> s'il y en a un.</summary>
public sealed class ApiRefusException(int status, string message, string? code = null) : Exception(message)
{
    public int Status { get; } = status;
    public string? Code { get; } = code;
}
