// Stand-in for the TMP_IntegerText package: writes a number between a prefix and a suffix into a
// TextMeshPro text, with a point as decimal separator.
using System.Globalization;
using TMPro;

public static class TMP_IntegerText
{
    public static void SetText(TMP_Text text, float value, string prefix, string suffix, int decimals)
        => text.SetText(prefix + value.ToString("F" + decimals, CultureInfo.InvariantCulture) + suffix);

    public static void SetText(TMP_Text text, int value, string prefix, string suffix)
        => text.SetText(prefix + value.ToString(CultureInfo.InvariantCulture) + suffix);
}
