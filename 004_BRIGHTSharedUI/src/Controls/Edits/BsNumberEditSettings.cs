/*
 * Two DevExpress text-editor presets with numeric masks, centered content and null input allowed:
 * one for amounts with two decimals, one for whole numbers.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace BRIGHT.Shared.UI.Controls.Edits;

public class BsValutaEditSettings : TextEditSettings
{
    public BsValutaEditSettings()
    {
        AllowNullInput = true;

        // "n2" shows group separators and two decimals; for example, 1234.5 displays as 1,234.50
        // in an en-US culture.
        Mask = "n2";
        MaskType = MaskType.Numeric;
        MaskUseAsDisplayFormat = true;

        HorizontalContentAlignment = EditSettingsHorizontalAlignment.Center;
    }
}

public class BsNumberEditSettings : TextEditSettings
{
    public BsNumberEditSettings()
    {
        AllowNullInput = true;

        Mask = "d";
        MaskType = MaskType.Numeric;
        MaskUseAsDisplayFormat = true;

        HorizontalContentAlignment = EditSettingsHorizontalAlignment.Center;
    }
}
