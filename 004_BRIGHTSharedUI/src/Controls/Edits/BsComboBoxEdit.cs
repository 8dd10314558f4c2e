/*
 * Extends the DevExpress ComboBoxEdit with Tab and Enter navigation, Escape-to-undo, a contains or
 * prefix filter over the popup grid's string columns, and a route for typed text that matches no
 * item. The handlers for filtering, new values and snapshots are attached on Loaded and removed on
 * Unloaded, so they exist only while the control is loaded. EditValue, SelectedItem and Text are
 * captured on each mouse press and focus gain, and Escape writes them back. Unknown text goes to
 * ProcessNewValue. That method either reports the text and clears the editor, or hands a
 * LookupMissingValueRequest to MissingValueCommand. SelectCreatedValueAndFocus and
 * ClearTypedValueAndReopenPopup are public hooks for the outcome.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Grid;

namespace BRIGHT.Shared.UI.Controls.Edits;

public class BsComboBoxEdit : ComboBoxEdit, IBsLookupControl
{
    public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register(
        nameof(AllowTabEnter),
        typeof(bool),
        typeof(BsComboBoxEdit),
        new PropertyMetadata(true));

    public static readonly DependencyProperty EnableUndoProperty = DependencyProperty.Register(
        nameof(EnableUndo),
        typeof(bool),
        typeof(BsComboBoxEdit),
        new PropertyMetadata(true));

    public static readonly DependencyProperty AllowWildcardProperty = DependencyProperty.Register(
        nameof(AllowWildcard),
        typeof(bool),
        typeof(BsComboBoxEdit),
        new PropertyMetadata(true));

    public static readonly DependencyProperty MissingValueCommandProperty = DependencyProperty.Register(
        nameof(MissingValueCommand),
        typeof(ICommand),
        typeof(BsComboBoxEdit),
        new PropertyMetadata(null));

    public static readonly DependencyProperty CreateNewDefinitionProperty = DependencyProperty.Register(
        nameof(CreateNewDefinition),
        typeof(LookupCreateDefinition),
        typeof(BsComboBoxEdit),
        new PropertyMetadata(null));

    /// <summary>
    /// The snapshot fields are written by SavePreviousValue and read only by RestorePreviousValue.
    /// Text starts empty, so restoring before any snapshot gives null values and empty text.
    /// </summary>
    private string _previousText = string.Empty;

    private object? _previousEditValue;

    private object? _previousSelectedItem;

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

    public bool AllowWildcard
    {
        get => (bool)GetValue(AllowWildcardProperty);
        set => SetValue(AllowWildcardProperty, value);
    }

    public ICommand? MissingValueCommand
    {
        get => (ICommand?)GetValue(MissingValueCommandProperty);
        set => SetValue(MissingValueCommandProperty, value);
    }

    public LookupCreateDefinition? CreateNewDefinition
    {
        get => (LookupCreateDefinition?)GetValue(CreateNewDefinitionProperty);
        set => SetValue(CreateNewDefinitionProperty, value);
    }

    public BsComboBoxEdit()
    {
        HorizontalContentAlignment = HorizontalAlignment.Left;

        // These settings open the popup while typing and autocomplete against the items. They also
        // select all text on entry and make cleared text become a null value rather than selecting
        // an item whose value is null.
        this.ImmediatePopup = true;
        this.AutoComplete = true;
        this.SelectAllOnGotFocus = true;
        this.ClearSelectionOnBackspace = true;
        this.AssignNullValueOnClearingEditText = true;
        this.SelectItemWithNullValue = false;

        this.Loaded += BsComboBoxEdit_Loaded;
        this.Unloaded += BsComboBoxEdit_Unloaded;
    }

    private void BsComboBoxEdit_Unloaded(object sender, RoutedEventArgs e)
    {
        this.SubstituteDisplayFilter -= WildCardPicker_SubstituteDisplayFilter;
        this.ProcessNewValue -= BsComboBoxEdit_ProcessNewValue;

        // Removal on Unloaded pairs with addition on Loaded, so a control that is unloaded and
        // loaded again holds each handler once.
        this.PreviewMouseDown -= SavePreviousValue;
        this.GotFocus -= SavePreviousValue;
    }

    private void BsComboBoxEdit_Loaded(object sender, RoutedEventArgs e)
    {
        this.SubstituteDisplayFilter += WildCardPicker_SubstituteDisplayFilter;
        this.ProcessNewValue += BsComboBoxEdit_ProcessNewValue;

        this.PreviewMouseDown += SavePreviousValue;
        this.GotFocus += SavePreviousValue;
    }

    protected override bool ProcessPopupPreviewKeyDown(KeyEventArgs e)
    {
        switch (e.Key)
        {
            // Shift+Tab is left to the base. After focus moves, the switch breaks and base still
            // receives the key, now marked handled.
            case Key.Tab
            when !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift):
                TravelToNextFocus(e);
                break;

            // While the popup is open, Enter falls through to the base handling. Enter moves focus
            // only when the popup is closed.
            case Key.Enter
            when AllowTabEnter && !this.IsPopupOpen:
                TravelToNextFocus(e);
                break;

            // Returning true without calling base reports the key as processed, so the base popup
            // handling of Escape does not run.
            case Key.Escape when EnableUndo:
                RestorePreviousValue();
                e.Handled = true;
                return true;

            default:
                break;
        }

        return base.ProcessPopupPreviewKeyDown(e);
    }

    /// <summary>
    /// The object-typed parameters let one method serve both as the mouse-button handler and as the
    /// routed-event handler.
    /// </summary>
    private void SavePreviousValue(object sender, object e)
    {
        _previousEditValue = this.EditValue;
        _previousSelectedItem = this.SelectedItem;
        _previousText = this.Text;
    }

    /// <summary>
    /// Runs for text that matches no item. If CreateNewDefinition or MissingValueCommand is
    /// missing, it shows an error naming the typed text and clears the editor. If the definition
    /// lacks an upsert page or view model, it shows a message and clears the editor. Otherwise it
    /// builds a request with a fresh id, the typed text and this control, then executes the
    /// command.
    /// </summary>
    private void BsComboBoxEdit_ProcessNewValue(DependencyObject sender, ProcessNewValueEventArgs e)
    {
        string typed = e.DisplayText;
        LookupCreateDefinition? definition = this.CreateNewDefinition;
        ICommand? missingValueCommand = this.MissingValueCommand;

        if (definition == null || missingValueCommand == null)
        {
            _ = DXMessageBox.Show(
                typed + " is niet aanwezig in het bestand",
                "Controle",
                MessageBoxButton.OK,
                MessageBoxImage.Error);

            ClearTypedValueAndReopenPopup();
            e.Handled = true;
            return;
        }

        if (definition.TargetUpsertPage == null || definition.TargetUpsertViewModel == null)
        {
            _ = DXMessageBox.Show("Nog niet geimplementeerd");

            ClearTypedValueAndReopenPopup();
            e.Handled = true;
            return;
        }

        LookupMissingValueRequest request = new()
        {
            RequestId = Guid.NewGuid(),
            Input = typed,
            LookupControl = this,
            TargetKind = definition.Kind,
            TargetEntityName = definition.EntityName,
            TargetUpsertPage = definition.TargetUpsertPage,
            TargetUpsertViewModel = definition.TargetUpsertViewModel
        };

        missingValueCommand.Execute(request);

        e.PostponedValidation = true;
        e.Handled = true;
    }

    /// <summary>
    /// A leading * asks for a contains match on every string column of the popup grid. Otherwise
    /// each string column gets a prefix match. The column conditions are joined with or. For
    /// example, with string columns Code and Name, "*ab" gives Contains(Code,'ab') or
    /// Contains(Name,'ab'), and "ab" gives StartsWith(Code,'ab') or StartsWith(Name,'ab').
    /// </summary>
    private void WildCardPicker_SubstituteDisplayFilter(
        object sender,
        SubstituteDisplayFilterEventArgs e)
    {
        if (string.IsNullOrEmpty(e.DisplayText))
        {
            return;
        }

        bool contains = e.DisplayText.StartsWith("*");
        string searchText = contains ? e.DisplayText.Remove(0, 1) : e.DisplayText;
        // Doubling single quotes keeps the text inside the quoted criteria literal, so o'neil
        // becomes o''neil.
        string escapedText = searchText.Replace("'", "''");

        // With AllowWildcard off, the leading * is still stripped and the rest goes to the prefix
        // filter below.
        if (contains && AllowWildcard)
        {
            if (sender is ComboBoxEdit combo
                && combo.PopupElement is GridControl grid)
            {
                var stringColumns = grid.Columns
                    .Where(c => c.FieldType == typeof(string))
                    .Select(c => $"Contains({c.FieldName},'{escapedText}')")
                    .ToList();

                e.DisplayFilter = DevExpress.Data.Filtering.CriteriaOperator.Parse(
                    string.Join(" or ", stringColumns));
            }

            // In the contains case the event is marked handled even when the popup is not a grid.
            // The prefix branch below leaves Handled unset.
            e.Handled = true;
            return;
        }

        if (sender is ComboBoxEdit comboEdit
            && comboEdit.PopupElement is GridControl gridControl)
        {
            var stringColumns = gridControl.Columns
                    .Where(c => c.FieldType == typeof(string))
                    .Select(c => $"StartsWith({c.FieldName},'{escapedText}')")
                    .ToList();

            e.DisplayFilter = DevExpress.Data.Filtering.CriteriaOperator.Parse(
                string.Join(" or ", stringColumns));
        }
    }

    private void TravelToNextFocus(KeyEventArgs e)
    {
        TraversalRequest request = new(FocusNavigationDirection.Next)
        {
            Wrapped = true
        };

        // The popup is closed before focus moves, so it does not stay open behind the next
        // element.
        ClosePopup();
        MoveFocus(request);
        e.Handled = true;
    }

    private void RestorePreviousValue()
    {
        // EditValue is set before SelectedItem and Text, so the saved text is what ends up
        // displayed.
        EditValue = _previousEditValue;
        SelectedItem = _previousSelectedItem;
        Text = _previousText;
    }

    public void ClearTypedValueAndReopenPopup()
    {
        this.EditValue = null;
        this.SelectedItem = null;
        this.Text = string.Empty;

        // Deferred through the dispatcher, so focus and the reopened popup take effect after the
        // current event, such as ProcessNewValue, has finished.
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
            this.Focus();
            this.IsPopupOpen = true;
        }));
    }

    /// <summary>
    /// Also deferred through the dispatcher. It then selects the whole text, so the next typing
    /// replaces the created value.
    /// </summary>
    public void SelectCreatedValueAndFocus(object value)
    {
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
            this.Focus();

            this.EditValue = value;

            this.SelectAll();
        }));
    }
}
