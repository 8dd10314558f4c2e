/*
 * Lookup editor with one extra image button whose enabled state, visibility, glyph, command,
 * parameter and tooltip are bindable dependency properties. Each property change copies all six
 * values onto a single ImageButtonInfo that the constructor adds to Buttons, so the button mirrors
 * the current property values. The default glyph is loaded and frozen once per type and shared by
 * every instance.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BRIGHT.Shared.UI.Controls.Edits;

public class BsLookupEditButton : BsLookupEdit
{
    /// <summary>
    /// Declared before ButtonGlyphProperty because static fields initialize in textual order and
    /// that property uses this as its default; moved below it, the default would be null. A throw
    /// here surfaces as a TypeInitializationException on first use of the type.
    /// </summary>
    private static readonly ImageSource DefaultButtonGlyph = CreateDefaultGlyph();

    public static readonly DependencyProperty ButtonIsEnabledProperty =
        DependencyProperty.Register(
            nameof(ButtonIsEnabled),
            typeof(bool),
            typeof(BsLookupEditButton),
            new PropertyMetadata(true, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonIsVisibleProperty =
        DependencyProperty.Register(
            nameof(ButtonIsVisible),
            typeof(bool),
            typeof(BsLookupEditButton),
            new PropertyMetadata(true, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonGlyphProperty =
        DependencyProperty.Register(
            nameof(ButtonGlyph),
            typeof(ImageSource),
            typeof(BsLookupEditButton),
            new PropertyMetadata(DefaultButtonGlyph, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonCommandProperty =
        DependencyProperty.Register(
            nameof(ButtonCommand),
            typeof(ICommand),
            typeof(BsLookupEditButton),
            new PropertyMetadata(null, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonCommandParameterProperty =
        DependencyProperty.Register(
            nameof(ButtonCommandParameter),
            typeof(object),
            typeof(BsLookupEditButton),
            new PropertyMetadata(null, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonToolTipProperty =
        DependencyProperty.Register(
            nameof(ButtonToolTip),
            typeof(string),
            typeof(BsLookupEditButton),
            new PropertyMetadata(string.Empty, OnButtonPropertyChanged));

    /// <summary>
    /// The only button this control adds; every change callback rewrites it in place rather than
    /// replacing it.
    /// </summary>
    private readonly ImageButtonInfo _buttonInfo;

    public BsLookupEditButton()
    {
        // Read-only editors do not open the dropdown.
        ShowPopupIfReadOnly = false;
        _buttonInfo = new ImageButtonInfo();
        Buttons.Add(_buttonInfo);
        // Change callbacks do not fire for default values, so the initial defaults (enabled,
        // visible, default glyph, empty tooltip) must be pushed here once.
        UpdateButtonInfo();
    }

    public bool ButtonIsEnabled
    {
        get => (bool)GetValue(ButtonIsEnabledProperty);
        set => SetValue(ButtonIsEnabledProperty, value);
    }

    public bool ButtonIsVisible
    {
        get => (bool)GetValue(ButtonIsVisibleProperty);
        set => SetValue(ButtonIsVisibleProperty, value);
    }

    public ImageSource ButtonGlyph
    {
        get => (ImageSource)GetValue(ButtonGlyphProperty);
        set => SetValue(ButtonGlyphProperty, value);
    }

    public ICommand ButtonCommand
    {
        get => (ICommand)GetValue(ButtonCommandProperty);
        set => SetValue(ButtonCommandProperty, value);
    }

    public object ButtonCommandParameter
    {
        get => GetValue(ButtonCommandParameterProperty);
        set => SetValue(ButtonCommandParameterProperty, value);
    }

    public string ButtonToolTip
    {
        get => (string)GetValue(ButtonToolTipProperty);
        set => SetValue(ButtonToolTipProperty, value);
    }

    /// <summary>
    /// Shared by all six properties; it ignores which one changed and resynchronizes everything,
    /// since only plain assignments follow.
    /// </summary>
    private static void OnButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is BsLookupEditButton editor)
        {
            editor.UpdateButtonInfo();
        }
    }

    private void UpdateButtonInfo()
    {
        _buttonInfo.IsEnabled = ButtonIsEnabled;
        // False collapses the button, so it also gives up its layout space.
        _buttonInfo.Visibility = ButtonIsVisible ? Visibility.Visible : Visibility.Collapsed;
        _buttonInfo.Glyph = ButtonGlyph;
        _buttonInfo.Command = ButtonCommand;
        _buttonInfo.CommandParameter = ButtonCommandParameter;
        _buttonInfo.ToolTip = ButtonToolTip;
    }

    private static ImageSource CreateDefaultGlyph()
    {
        try
        {
            var extension = new DXImageExtension
            {
                ImagePath = new DXImagePathInfo("SvgImages/Icon Builder/Actions_List.svg")
            };

            // A null service provider is passed; if the result is not an ImageSource, null is
            // returned and the button starts without a glyph.
            var imageSource = extension.ProvideValue(null) as ImageSource;

            // Freezing makes the shared image read-only, which lets one instance serve every
            // editor and be used across threads.
            if (imageSource != null &&
                imageSource.CanFreeze &&
                !imageSource.IsFrozen)
            {
                imageSource.Freeze();
            }

            return imageSource;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(
                "Failed to load default button glyph.",
                ex);
        }
    }
}
