using System.Globalization;
using System.Resources;

namespace ReceivedKeyProcessorApp.Properties;

/// <summary>
/// The strings of Resources.resx (the menu labels of the shell).
/// </summary>
internal static class Resources
{
    private static ResourceManager? _resourceManager;

    internal static ResourceManager ResourceManager =>
        _resourceManager ??= new ResourceManager("ReceivedKeyProcessorApp.Properties.Resources", typeof(Resources).Assembly);

    internal static CultureInfo? Culture { get; set; }

    internal static string ShellMainPage => ResourceManager.GetString(nameof(ShellMainPage), Culture)!;

    internal static string ShellMissionPlanPage => ResourceManager.GetString(nameof(ShellMissionPlanPage), Culture)!;

    internal static string ShellDatabasePage => ResourceManager.GetString(nameof(ShellDatabasePage), Culture)!;
}
