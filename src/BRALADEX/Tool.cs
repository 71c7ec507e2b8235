/*
 * Converts lengths in mm and speeds in mm/min to and from the units chosen in settings, and
 * formats them with the unit label. The Prefer methods divide by 25.4 when UnitMM is off and by 60
 * when UnitMinute is off, and the Std methods multiply back.
 */
using System.Resources;

namespace BRALADEX
{
public static class Tool {
    public static double GetPreferLength(double value_mm) {
        if (!BRALADEX.Properties.Settings.Default.SoftSetting.UnitMM) value_mm /= 25.4;
        return value_mm;
    }
    public static double GetPreferSpeed(double value_mm_min) {
        if (!BRALADEX.Properties.Settings.Default.SoftSetting.UnitMM) value_mm_min /= 25.4;
        // For example, 1524 mm/min becomes 60 per minute after the inch step, then 1 per second
        // when both flags are off.
        if (!BRALADEX.Properties.Settings.Default.SoftSetting.UnitMinute) value_mm_min /= 60f;
        return value_mm_min;
    }
    public static double GetStdLength(double value_prefer) {
        if (!BRALADEX.Properties.Settings.Default.SoftSetting.UnitMM) value_prefer *= 25.4;
        return value_prefer;
    }
    public static double GetStdSpeed(double value_prefer) {
        if (!BRALADEX.Properties.Settings.Default.SoftSetting.UnitMM) value_prefer *= 25.4;
        if (!BRALADEX.Properties.Settings.Default.SoftSetting.UnitMinute) value_prefer *= 60f;
        return value_prefer;
    }
    public static string GetPreferLengthString(double value_mm) {
        double d = GetPreferLength(value_mm);
        // Prints up to three decimals with trailing zeros dropped and appends the unit label with
        // no space, so 12.5 prints as 12.5 followed by the label.
        return string.Format("{0:0.###}{1}", d, BRALADEX.Properties.Settings.Default.SoftSetting.UnitLength);
    }
    /// <summary>
    /// The value is in mm/min.
    /// </summary>
    public static string GetPreferSpeedString(double value_mm_min) {
        double d = GetPreferSpeed(value_mm_min);
        return string.Format("{0:0.###}{1}", d, BRALADEX.Properties.Settings.Default.SoftSetting.UnitSpeed);
    }
}
}
