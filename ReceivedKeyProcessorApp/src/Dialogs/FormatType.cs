/*
 * Three formats valued 0 to 2 in declaration order, so the default value is Binary.
 */
namespace ReceivedKeyProcessorApp.Dialogs;

public enum FormatType
{
    Binary,
    Hex,
    Base64
}
