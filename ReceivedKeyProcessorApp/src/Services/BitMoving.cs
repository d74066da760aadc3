namespace ReceivedKeyProcessorApp.Services;

/// <summary>
/// Small bit and text helpers for building fixed-width tag fields.
/// </summary>
public static class BitMoving
{
    /// <summary>
    /// The value shifted left by the given number of bits, kept to one byte. For example,
    /// ShiftLeft(4, 2) gives 0x10: update method 1 in the high nibble.
    /// </summary>
    public static byte ShiftLeft(int value, int bits) => (byte)(value << bits);

    /// <summary>
    /// The text cut or padded with the fill character to exactly the given length: "left" keeps
    /// the text at the start, anything else at the end.
    /// </summary>
    public static string NullJustification(char fill, string text, string justification, int length)
    {
        text ??= string.Empty;
        if (text.Length >= length)
            return text[..length];
        return justification == "left" ? text.PadRight(length, fill) : text.PadLeft(length, fill);
    }
}
