/*
 * Three font sizes valued 0 to 2, with Small as the default value.
 */
namespace ReceivedKeyProcessorApp.Models;

public enum FontSize
{
    Small,
    Medium,
    Large
}
