/*
 * Extends the DevExpress DateEdit so Enter closes the popup and moves focus on. Escape restores
 * the EditValue captured at the last mouse press or focus gain. The capture handlers exist only
 * between Loaded and Unloaded. The constructor also allows null input and uses the advancing-caret
 * date mask, without validating on each keystroke.
 */
using System.Windows;
using System.Windows.Input;

using DevExpress.Xpf.Editors;

namespace BRIGHT.Shared.UI.Controls.Edits;
public class BsDateEdit : DateEdit
{
    public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register(
        nameof(AllowTabEnter),
        typeof(bool),
        typeof(BsDateEdit),
        new PropertyMetadata(true));

    public static readonly DependencyProperty EnableUndoProperty = DependencyProperty.Register(
        nameof(EnableUndo),
        typeof(bool),
        typeof(BsDateEdit),
        new PropertyMetadata(true));

    public bool AllowTabEnter
    {
        get => (bool)GetValue(AllowTabEnterProperty);
        set => SetValue(AllowTabEnterProperty, value);
    }

    public bool EnableUndo
    {
        get => (bool)GetValue(EnableUndoProperty);
        set => SetValue(EnableUndoProperty, value);
    }

    public BsDateEdit()
    {
        HorizontalContentAlignment = HorizontalAlignment.Left;

        // Removing before adding leaves exactly one subscription of each handler.
        Loaded -= BsDateEdit_Loaded;
        Unloaded -= BsDateEdit_Unloaded;

        Loaded += BsDateEdit_Loaded;
        Unloaded += BsDateEdit_Unloaded;

        //init default mask and format settings
        this.AllowNullInput = true;
        this.MaskType = DevExpress.Xpf.Editors.MaskType.DateTimeAdvancingCaret;
        this.ValidateOnTextInput = false;
    }

    private void BsDateEdit_Unloaded(object sender, RoutedEventArgs e)
    {
        this.PreviewMouseDown -= SavePreviousValue;
        this.GotFocus -= SavePreviousValue;
    }

    private void BsDateEdit_Loaded(object sender, RoutedEventArgs e)
    {
        this.PreviewMouseDown += SavePreviousValue;
        this.GotFocus += SavePreviousValue;
    }
    /// <summary>
    /// Stays null until the first capture, so an Escape before any mouse press or focus gain clears
    /// the date.
    /// </summary>
    private object? _previousEditValue;
    private void SavePreviousValue(object sender, object e)
    {
        _previousEditValue = this.EditValue;
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        switch (e.Key)
        {
            // After focus moves, the switch breaks, so base still receives the key already marked
            // handled.
            case Key.Enter when AllowTabEnter:
                TravelToNextFocus(e);
                break;

            case Key.Escape when EnableUndo:
                RestorePreviousValue();
                e.Handled = true;
                // Returning here skips base, so the editor's own Escape handling does not run.
                return;

            default:
                break;
        }

        base.OnPreviewKeyDown(e);
    }

    private void TravelToNextFocus(KeyEventArgs e)
    {
        TraversalRequest request = new(FocusNavigationDirection.Next)
        {
            Wrapped = true
        };

        this.ClosePopup();
        MoveFocus(request);
        e.Handled = true;
    }

    private void RestorePreviousValue()
    {
        EditValue = _previousEditValue;
    }
}
