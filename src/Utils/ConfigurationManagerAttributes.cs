/*
 * Carries per-entry display hints for a configuration manager; Plugin passes instances as config
 * tags to control range display and attach the text-area drawer.
 */
using BepInEx.Configuration;
using JetBrains.Annotations;
using System;

namespace Hunting.Utils;

public class ConfigurationManagerAttributes
{
    [UsedImplicitly] public bool? ShowRangeAsPercent;
    [UsedImplicitly] public int? Order;
    [UsedImplicitly] public bool? Browsable;
    [UsedImplicitly] public string? Category;
    [UsedImplicitly] public Action<ConfigEntryBase>? CustomDrawer;
}
