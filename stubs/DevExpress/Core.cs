// Stands in for DevExpress.Xpf.Core (DevExpress WPF): SimpleButton, DropDownButton, DXMessageBox and
// DXImageExtension, on plain WPF.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DevExpress.Xpf.Core;

public class SimpleButton : Button
{
}

public class DropDownButton : Button
{
}

public static class DXMessageBox
{
    public static MessageBoxResult Show(string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        => MessageBox.Show(text, caption, button, icon);
}

public record DXImagePathInfo(string Path);

/// <summary>
/// The DevExpress image library is not here, so every path gives the same small list glyph.
/// </summary>
public class DXImageExtension : MarkupExtension
{
    public DXImagePathInfo? ImagePath { get; set; }

    public override object ProvideValue(IServiceProvider? serviceProvider)
        => new DrawingImage(new GeometryDrawing(null, new Pen(Brushes.DimGray, 1.5), Geometry.Parse("M2,3 H14 M2,8 H14 M2,13 H14")));
}
