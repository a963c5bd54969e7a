namespace Hunting.Utils;

/// <summary>
/// On/Off setting values. Off is 0, so a toggle reads as false when converted to a number.
/// </summary>
public enum Toggle
{
    Off,
    On
}
