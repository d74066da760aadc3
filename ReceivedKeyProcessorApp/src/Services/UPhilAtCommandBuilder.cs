namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Builds the AT commands that set a uPhil adapter up for the round trip test matrix (DS-101 64k
/// with wakeup off and a double 7E flag, RS-232 9600 null-modem) and light its test LED in the
/// panel's identify color. DS-102 3K needs no command: DS102Test configures it itself.
/// </summary>
public static class UPhilAtCommandBuilder
{
    /// <summary>One step of a sequence; each raw command is sent as it stands.</summary>
    public sealed record Step(string Description, IReadOnlyList<string> RawCommands);

    /// <summary>Panel 1 shows green, panel 2 yellow; blue is left to the Easy DS-101's fixed LED.</summary>
    public static string IdentifyColorName(int panel) => panel == 1 ? "Green" : "Yellow";

    public static IReadOnlyList<Step> BuildIdentifySequence(int panel) => new[]
    {
        new Step("DS-101 64k, wakeup off, double 7E", Commands(UPhilFillMode.DS101, "RATE=64000", "FLAGS=2")),
        new Step("RS-232 9600 null-modem", Commands(UPhilFillMode.RS232, "BAUD=9600", "NULLMODEM=1")),
        new Step($"LED {IdentifyColorName(panel)}", new[] { $"AT+LED={IdentifyColorName(panel).ToUpperInvariant()}\r" }),
    };

    /// <summary>
    /// Each setting is named after the fill mode it belongs to, so configuring one mode leaves
    /// the others as they are.
    /// </summary>
    private static string[] Commands(UPhilFillMode mode, params string[] settings)
        => settings.Select(setting => $"AT+{mode}{setting}\r").ToArray();
}
