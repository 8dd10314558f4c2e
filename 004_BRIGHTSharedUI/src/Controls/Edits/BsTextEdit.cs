/*
 * Extends the DevExpress TextEdit so Enter moves focus to the next element. Escape puts back the
 * EditValue and Text captured when the editor was last pressed or focused. The capture handlers
 * are attached on Loaded and removed on Unloaded. When a key's feature is on, neither Enter nor
 * Escape reaches the base handler.
 */
using System.Windows;
using System.Windows.Input;

using DevExpress.Xpf.Editors;

namespace BRIGHT.Shared.UI.Controls.Edits;

public class BsTextEdit : TextEdit
{
    public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register(
        nameof(AllowTabEnter),
        typeof(bool),
        typeof(BsTextEdit),
        new PropertyMetadata(true));

    public static readonly DependencyProperty EnableUndoProperty = DependencyProperty.Register(
        nameof(EnableUndo),
        typeof(bool),
        typeof(BsTextEdit),
        new PropertyMetadata(true));

    private string _previousText = string.Empty;

    private object? _previousEditValue;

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

    public BsTextEdit()
    {
        HorizontalContentAlignment = HorizontalAlignment.Left;

        // Removing before adding leaves exactly one subscription of each handler.
        Loaded -= BsTextEdit_Loaded;
        Unloaded -= BsTextEdit_Unloaded;

        Loaded += BsTextEdit_Loaded;
        Unloaded += BsTextEdit_Unloaded;
    }

    private void BsTextEdit_Unloaded(object sender, RoutedEventArgs e)
    {
        this.PreviewMouseDown -= SavePreviousValue;
        this.GotFocus -= SavePreviousValue;
    }

    private void BsTextEdit_Loaded(object sender, RoutedEventArgs e)
    {
        this.PreviewMouseDown += SavePreviousValue;
        this.GotFocus += SavePreviousValue;
    }

    /// <summary>
    /// Overwrites the snapshot only when none exists or the value has changed. Repeated presses on
    /// an unchanged value therefore keep the Text from the first capture. A null EditValue is
    /// re-captured every time.
    /// </summary>
    private void SavePreviousValue(object sender, object e)
    {
        if (_previousEditValue == null || !_previousEditValue.Equals(this.EditValue))
        {
            _previousEditValue = this.EditValue;
            _previousText = this.Text;
        }
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Enter when AllowTabEnter:
                TravelToNextFocus(e);
                // Unlike BsDateEdit, Enter returns here without calling base.
                return;

            case Key.Escape when EnableUndo:
                RestorePreviousValue();
                e.Handled = true;
                return;

            default:
                break;
        }

        base.OnPreviewKeyDown(e);
    }

    private void RestorePreviousValue()
    {
        // Text is set after EditValue, so the saved text is what ends up displayed.
        EditValue = _previousEditValue;
        Text = _previousText;
    }

    private void TravelToNextFocus(KeyEventArgs e)
    {
        TraversalRequest request = new(FocusNavigationDirection.Next)
        {
            Wrapped = true
        };
        MoveFocus(request);
        e.Handled = true;
    }
}
