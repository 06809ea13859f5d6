namespace Oblatix.ManicTime.Shared.TimeSheet
{
    /// <summary>
    /// How a rounded duration is rounded.
    /// </summary>
    public enum RoundingOption
    {
        Nearest,
        Up,
        Down
    }
}
