/*
 * Groups a session's base date, data repository and lane shading profiles.
 */
using System;
using Zenbera.Shared;

namespace Zenbera.Views;

public readonly record struct GanttControl2SessionParams(
    DateTime baseDate,
    IGanttDataRepository2 repository,
    LaneShadingProfile[] laneShadingProfiles
);
