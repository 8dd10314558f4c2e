// Stands in for DevExpress.Xpf.Editors.Settings: the edit settings a grid column takes, applied by the
// stand-in GridColumn (mask as display format, empty text as null, cell alignment).
using System.Windows;

namespace DevExpress.Xpf.Editors.Settings;

public enum EditSettingsHorizontalAlignment
{
    Left = TextAlignment.Left,
    Right = TextAlignment.Right,
    Center = TextAlignment.Center
}

public class TextEditSettings
{
    public bool AllowNullInput { get; set; }
    public string? Mask { get; set; }
    public MaskType MaskType { get; set; }
    public bool MaskUseAsDisplayFormat { get; set; }
    public EditSettingsHorizontalAlignment HorizontalContentAlignment { get; set; }
}

public class DateEditSettings : TextEditSettings
{
    public bool AllowDefaultButton { get; set; } = true;
}
