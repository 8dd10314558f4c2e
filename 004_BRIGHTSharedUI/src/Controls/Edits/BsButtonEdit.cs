/*
 * Wraps a DevExpress ButtonEdit so it has one image button, configured through five bindable
 * dependency properties, and makes Enter move focus onward. Each button property uses the same
 * change callback. That callback copies all five current values onto the single ImageButtonInfo
 * created in the constructor, so the button shows the latest values in whatever order they are
 * set.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using DevExpress.Xpf.Editors;

namespace BRIGHT.Shared.UI.Controls.Edits;

public class BsButtonEdit : ButtonEdit
{
    /// <summary>
    /// Defaults to true, so the button starts enabled until a binding or setter changes it.
    /// </summary>
    public static readonly DependencyProperty ButtonIsEnabledProperty = DependencyProperty.Register(nameof(ButtonIsEnabled), typeof(bool), typeof(BsButtonEdit), new PropertyMetadata(true, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonGlyphProperty = DependencyProperty.Register(nameof(ButtonGlyph), typeof(ImageSource), typeof(BsButtonEdit), new PropertyMetadata(null, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonCommandProperty = DependencyProperty.Register(
        nameof(ButtonCommand), typeof(ICommand), typeof(BsButtonEdit), new PropertyMetadata(null, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonCommandParameterProperty = DependencyProperty.Register(
        nameof(ButtonCommandParameter), typeof(object), typeof(BsButtonEdit), new PropertyMetadata(null, OnButtonPropertyChanged));

    public static readonly DependencyProperty ButtonToolTipProperty = DependencyProperty.Register(
        nameof(ButtonToolTip), typeof(string), typeof(BsButtonEdit), new PropertyMetadata(string.Empty, OnButtonPropertyChanged));

    /// <summary>
    /// Has no change callback, because it is only read on each Enter press in OnPreviewKeyDown.
    /// </summary>
    public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register(
        nameof(AllowTabEnter), typeof(bool), typeof(BsButtonEdit), new PropertyMetadata(true));

    /// <summary>
    /// Created once in the constructor and added to Buttons. UpdateButtonInfo overwrites its fields
    /// rather than replacing it.
    /// </summary>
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

    public bool AllowTabEnter
    {
        get => (bool)GetValue(AllowTabEnterProperty);
        set => SetValue(AllowTabEnterProperty, value);
    }

    public BsButtonEdit()
    {
        // With the default button turned off, the image button is the only button in the edit.
        AllowDefaultButton = false;
        HorizontalContentAlignment = HorizontalAlignment.Left;

        _buttonInfo = new ImageButtonInfo();
        Buttons.Add(_buttonInfo);
        // Change callbacks do not fire for default values, so this first call pushes the defaults
        // onto the button: enabled, no glyph, no command, empty tooltip.
        UpdateButtonInfo();
    }

    /// <summary>
    /// Shared callback for the button properties.
    /// </summary>
    private static void OnButtonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is BsButtonEdit edit)
        {
            edit.UpdateButtonInfo();
        }
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // Base handling runs first, and Enter is then intercepted whether or not base marked it
        // handled.
        base.OnPreviewKeyDown(e);

        if (AllowTabEnter && e.Key == Key.Enter)
        {
            // Wrapped lets focus go from the last element of the focus scope back to the first
            // instead of stopping.
            TraversalRequest request = new(FocusNavigationDirection.Next)
            {
                Wrapped = true
            };
            // The key is marked handled before focus moves, so later handlers of this key press
            // treat it as processed.
            e.Handled = true;

            MoveFocus(request);
        }
    }

    /// <summary>
    /// Copies every property at once, so a change to any one of them also reapplies the other four.
    /// </summary>
    private void UpdateButtonInfo()
    {
        _buttonInfo.IsEnabled = ButtonIsEnabled;
        _buttonInfo.Glyph = ButtonGlyph;
        _buttonInfo.Command = ButtonCommand;
        _buttonInfo.CommandParameter = ButtonCommandParameter;
        _buttonInfo.ToolTip = ButtonToolTip;
    }
}
