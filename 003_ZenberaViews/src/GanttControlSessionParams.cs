using System;
using Controls;
using Zenbera.Shared;

namespace Zenbera.Views;

/// <summary>
/// Parameters used to initialize the GanttControlSession.
/// </summary>
/// <param name="baseDate">The base date for the gantt task.</param>
/// <param name="laneShadingProfiles">The lane shading profiles.</param>
/// <param name="repository">The gantt data repository.</param>
/// <param name="currentInstantBounds">The current instant bounds.</param>
/// <param name="maxProjectFinish">The maximum project finish.</param>
public readonly record struct GanttControlSessionParams(
    DateTime baseDate,
    LaneShadingProfile[] laneShadingProfiles,
    IGanttDataRepository repository,
    CoordinateInterval currentInstantBounds,
    int maxProjectFinish
);
