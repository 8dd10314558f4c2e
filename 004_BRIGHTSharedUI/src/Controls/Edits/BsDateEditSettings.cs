/*
 * Preset for DevExpress date editors: no default dropdown button, the culture's short-date mask
 * for both entry and display, and centered content.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace BRIGHT.Shared.UI.Controls.Edits;

public class BsDateEditSettings : DateEditSettings
{
    public BsDateEditSettings()
    {
        AllowDefaultButton = false;

        Mask = "d";
        MaskType = MaskType.DateTimeAdvancingCaret;
        MaskUseAsDisplayFormat = true;

        HorizontalContentAlignment = EditSettingsHorizontalAlignment.Center;
    }
}
