/*
 * Eight accent colors valued 0 to 7; only MediumBlue carries a Display name, which adds the space.
 */
using System.ComponentModel.DataAnnotations;

namespace ReceivedKeyProcessorApp.Models;

public enum AccentColor
{
    Blue,
    [Display(Name = "Medium Blue")]
    MediumBlue,
    Green,
    Red,
    Purple,
    Orange,
    Teal,
    Pink
}
