// Stand-in for MdXaml's MarkdownScrollViewer (MdXaml is not served here): shows the Markdown
// property as a FlowDocument rendered by Markdig.Wpf.
using System.Windows;
using System.Windows.Controls;

namespace MdXaml;

public class MarkdownScrollViewer : FlowDocumentScrollViewer
{
    public static readonly DependencyProperty MarkdownProperty = DependencyProperty.Register(
        nameof(Markdown), typeof(string), typeof(MarkdownScrollViewer),
        new PropertyMetadata(null, (d, e) => ((MarkdownScrollViewer)d).Document = Markdig.Wpf.Markdown.ToFlowDocument((string?)e.NewValue ?? string.Empty)));

    public string? Markdown
    {
        get => (string?)GetValue(MarkdownProperty);
        set => SetValue(MarkdownProperty, value);
    }
}
