/*
 * Adds one image button to BsComboBoxEdit, configured through five dependency properties. Their
 * shared change callback copies all five onto a single ImageButtonInfo. Unlike BsButtonEdit, the
 * glyph defaults to a frozen list icon that is loaded once for the whole type. The popup also does
 * not open while the editor is read-only. All lookup, filtering and undo behaviour comes from the
 * base class.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace BRIGHT.Shared.UI.Controls.Edits;

public class BsComboboxEditButton : BsComboBoxEdit
{
    public static readonly DependencyProperty ButtonIsEnabledProperty = DependencyProperty.Register(nameof(ButtonIsEnabled), typeof(bool), typeof(BsComboboxEditButton), new PropertyMetadata(true, OnButtonPropertyChanged));

    /// <summary>
    /// Must stay above ButtonGlyphProperty. Static fields initialise in textual order, and that
    /// property's metadata reads this value as its default.
    /// </summary>
    private static readonly ImageSource DefaultButtonGlyph = CreateDefaultGlyph();

    public static readonly DependencyProperty ButtonGlyphProperty = DependencyProperty.Register(nameof(ButtonGlyph), typeof(ImageSource), typeof(BsComboboxEditButton), new PropertyMetadata(DefaultButtonGlyph, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonCommandProperty = DependencyProperty.Register(nameof(ButtonCommand), typeof(ICommand), typeof(BsComboboxEditButton), new PropertyMetadata(null, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonCommandParameterProperty = DependencyProperty.Register(nameof(ButtonCommandParameter), typeof(object), typeof(BsComboboxEditButton), new PropertyMetadata(null, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonToolTipProperty = DependencyProperty.Register(nameof(ButtonToolTip), typeof(string), typeof(BsComboboxEditButton), new PropertyMetadata(string.Empty, OnButtonPropertyChanged));

    private readonly ImageButtonInfo _buttonInfo;

    public bool ButtonIsEnabled
    {
        get => (bool)GetValue(ButtonIsEnabledProperty);
        set => SetValue(ButtonIsEnabledProperty, value);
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

    public BsComboboxEditButton()
    {
        ShowPopupIfReadOnly = false;

        _buttonInfo = new ImageButtonInfo();
        Buttons.Add(_buttonInfo);
        // Pushes the defaults, including the shared glyph, onto the button, since change callbacks
        // do not fire for default values.
        UpdateButtonInfo();
    }

    private static void OnButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is BsComboboxEditButton edit)
        {
            edit.UpdateButtonInfo();
        }
    }

    /// <summary>
    /// Reapplies all five values on any change, so the button state does not depend on the order in
    /// which properties are set.
    /// </summary>
    private void UpdateButtonInfo()
    {
        _buttonInfo.IsEnabled = ButtonIsEnabled;
        _buttonInfo.Glyph = ButtonGlyph;
        _buttonInfo.Command = ButtonCommand;
        _buttonInfo.CommandParameter = ButtonCommandParameter;
        _buttonInfo.ToolTip = ButtonToolTip;
    }

    /// <summary>
    /// Resolves the DevExpress image path in code by calling the markup extension with no service
    /// provider.
    /// </summary>
    private static ImageSource CreateDefaultGlyph()
    {
        try
        {
            DXImageExtension imageExtension = new()
            {
                ImagePath = new DXImagePathInfo("SvgImages/Icon Builder/Actions_List.svg")
            };

            ImageSource? imageSource = imageExtension.ProvideValue(null) as ImageSource;
            // Freezing makes the single shared image read-only and usable from any thread. Every
            // instance uses it as the default glyph.
            if (imageSource != null && imageSource.CanFreeze && !imageSource.IsFrozen)
            {
                imageSource.Freeze();
            }

            // If the extension returns something other than an ImageSource, null is returned here
            // and becomes the default glyph.
            return imageSource!;
        }
        catch (Exception ex)
        {
            // Because this runs from a static initialiser, the exception surfaces as a
            // TypeInitializationException when the type is first used.
            throw new InvalidOperationException("Failed to load default button glyph.", ex);
        }
    }
}
