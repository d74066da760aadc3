/*
 * Three theme choices valued 0 to 2, so the default value is Light.
 */
namespace ReceivedKeyProcessorApp.Models;

public enum AppTheme
{
    Light,
    Dark,
    System
}
