/*
 * Defines the descriptive metadata and main view type that each module exposes.
 */
using CyreNex.Shared.Modules;
using System;

namespace CyreNex.Modules.Abstractions;

public interface IModule
{
    ModuleId Id { get; }
    string DisplayName { get; }
    string DisplayNameEn { get; }
    string IconKey { get; }
    string Category { get; }
    int SortOrder { get; }
    Type MainViewType { get; }
    /// <summary>
    /// The default implementation reports no dependencies; implementers can supply their own.
    /// </summary>
    public ModuleId[] Dependencies => Array.Empty<ModuleId>();
}
