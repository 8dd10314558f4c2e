// Stands in for DevExpress.Xpf.Editors (DevExpress WPF editors): plain WPF controls with the members
// the Bs* editors call. Text editors are TextBoxes whose EditValue follows the text; popup editors
// open a Popup below the box (a list, a grid or a calendar).
using System.Collections;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Helpers;

namespace DevExpress.Xpf.Editors;

public enum MaskType
{
    None,
    Numeric,
    DateTimeAdvancingCaret
}

public class TextEdit : TextBox
{
    public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(TextEdit),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TextEdit)d).OnEditValueChanged(e.NewValue)));

    private bool _showingText;
    private bool _takingText;

    /// <summary>
    /// Setting it, even to the value it already holds, shows that value's text again.
    /// </summary>
    public object? EditValue
    {
        get => GetValue(EditValueProperty);
        set
        {
            bool unchanged = Equals(EditValue, value);
            SetValue(EditValueProperty, value);
            if (unchanged)
            {
                OnEditValueChanged(value);
            }
        }
    }

    protected virtual void OnEditValueChanged(object? value)
    {
        if (!_takingText)
        {
            ShowText(FormatValue(value));
        }
    }

    protected virtual string FormatValue(object? value) => value?.ToString() ?? string.Empty;

    /// <summary>
    /// Shows text without treating it as typed.
    /// </summary>
    protected void ShowText(string text)
    {
        _showingText = true;
        try { Text = text; }
        finally { _showingText = false; }
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        if (!_showingText)
        {
            OnTextEdited();
        }
    }

    /// <summary>
    /// A plain text edit takes the text as its value at once; typed editors wait for CommitText.
    /// </summary>
    protected virtual void OnTextEdited()
    {
        _takingText = true;
        try { EditValue = Text; }
        finally { _takingText = false; }
    }

    protected virtual void CommitText()
    {
    }

    protected virtual bool IsInPopup(DependencyObject? element) => false;

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        if (!IsKeyboardFocusWithin && !IsInPopup(e.NewFocus as DependencyObject))
        {
            CommitText();
        }
    }
}

/// <summary>
/// A button shown at the right of a ButtonEdit.
/// </summary>
public class ImageButtonInfo : Button
{
    public ImageButtonInfo()
    {
        Focusable = false;
        Padding = new Thickness(2, 0, 2, 0);
    }

    public ImageSource? Glyph
    {
        get => (Content as Image)?.Source;
        set => Content = value is null ? null : new Image { Source = value, Width = 16, Height = 16 };
    }

    public new object? ToolTip
    {
        get => base.ToolTip;
        set => base.ToolTip = value is "" ? null : value;
    }
}

public class ButtonEdit : TextEdit
{
    private static readonly ControlTemplate EditTemplate = (ControlTemplate)XamlReader.Parse(
        "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='TextBox'>"
        + "<Border Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}'><DockPanel>"
        + "<Button x:Name='PART_DefaultButton' DockPanel.Dock='Right' Focusable='False' Padding='4,0' />"
        + "<ItemsControl DockPanel.Dock='Right' Focusable='False' ItemsSource='{Binding Buttons, RelativeSource={RelativeSource TemplatedParent}}'>"
        + "<ItemsControl.ItemsPanel><ItemsPanelTemplate><StackPanel Orientation='Horizontal' /></ItemsPanelTemplate></ItemsControl.ItemsPanel></ItemsControl>"
        + "<ScrollViewer x:Name='PART_ContentHost' Focusable='False' HorizontalScrollBarVisibility='Hidden' VerticalScrollBarVisibility='Hidden' />"
        + "</DockPanel></Border></ControlTemplate>");

    private ButtonBase? _defaultButton;
    private bool _allowDefaultButton = true;

    public ButtonEdit()
    {
        Template = EditTemplate;
    }

    public System.Collections.ObjectModel.ObservableCollection<ImageButtonInfo> Buttons { get; } = [];

    public bool AllowDefaultButton
    {
        get => _allowDefaultButton;
        set { _allowDefaultButton = value; UpdateDefaultButton(); }
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _defaultButton = GetTemplateChild("PART_DefaultButton") as ButtonBase;
        if (_defaultButton != null)
        {
            _defaultButton.Content = this is PopupBaseEdit ? "▾" : "…";
            _defaultButton.Click += (_, _) => OnDefaultButtonClick();
        }
        UpdateDefaultButton();
    }

    protected virtual void OnDefaultButtonClick()
    {
    }

    private void UpdateDefaultButton()
    {
        if (_defaultButton != null)
        {
            _defaultButton.Visibility = AllowDefaultButton ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

/// <summary>
/// The default button picks a file.
/// </summary>
public class BrowsePathEdit : ButtonEdit
{
    protected override void OnDefaultButtonClick()
    {
        Microsoft.Win32.OpenFileDialog dialog = new() { FileName = Text };
        if (dialog.ShowDialog() == true)
        {
            EditValue = dialog.FileName;
        }
    }
}

/// <summary>
/// A number taken when the field is left. BsSpinEdit turns spinning off, so none is stood in for.
/// </summary>
public class SpinEdit : ButtonEdit
{
    public bool AllowSpin { get; set; }

    public bool AllowSpinOnMouseWheel { get; set; }

    protected override void OnTextEdited()
    {
    }

    protected override void CommitText()
    {
        if (decimal.TryParse(Text, out decimal value))
        {
            EditValue = value;
        }
        else if (Text.Length == 0)
        {
            EditValue = null;
        }
        else
        {
            ShowText(FormatValue(EditValue));
        }
    }
}

/// <summary>
/// WPF's PasswordBox is sealed, so this holds one. The box is no tab stop of its own: Tab and MoveFocus
/// treat this control as the field, and focus given to it goes on to the box.
/// </summary>
public class PasswordBoxEdit : ContentControl
{
    public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(PasswordBoxEdit),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PasswordBoxEdit)d).ShowPassword()));

    private readonly PasswordBox _box = new() { IsTabStop = false };

    static PasswordBoxEdit()
    {
        HorizontalContentAlignmentProperty.OverrideMetadata(typeof(PasswordBoxEdit),
            new FrameworkPropertyMetadata(HorizontalAlignment.Stretch, (d, e) => ((PasswordBoxEdit)d)._box.HorizontalContentAlignment = (HorizontalAlignment)e.NewValue));
    }

    public PasswordBoxEdit()
    {
        Template = new ControlTemplate(typeof(PasswordBoxEdit)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
        Content = _box;
        _box.PasswordChanged += (_, _) =>
        {
            if (!Equals(EditValue?.ToString() ?? string.Empty, _box.Password))
            {
                EditValue = _box.Password;
            }
        };
    }

    public object? EditValue
    {
        get => GetValue(EditValueProperty);
        set => SetValue(EditValueProperty, value);
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        if (e.NewFocus == this)
        {
            // Shift+Tab out of the box lands here first; it goes on backwards instead of back in.
            if (e.OldFocus == _box)
            {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
            }
            else
            {
                _box.Focus();
            }
        }
    }

    private void ShowPassword()
    {
        string password = EditValue?.ToString() ?? string.Empty;
        if (_box.Password != password)
        {
            _box.Password = password;
        }
    }
}

/// <summary>
/// Empty in this stub, so the value binds through CheckBox.IsChecked only, while DevExpress
/// CheckEdit, a BaseEdit, also carries EditValue.
/// </summary>
public class CheckEdit : CheckBox
{
}

public class ToggleSwitch : CheckBox
{
}

/// <summary>
/// Read-only text shown as a link; a click opens it.
/// </summary>
public class HyperlinkEdit : TextEdit
{
    public HyperlinkEdit()
    {
        IsReadOnly = true;
        Foreground = Brushes.Blue;
        TextDecorations = System.Windows.TextDecorations.Underline;
        Cursor = Cursors.Hand;
    }

    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);
        if (Text.Length > 0)
        {
            Process.Start(new ProcessStartInfo(Text) { UseShellExecute = true });
        }
    }
}

/// <summary>
/// EditValue is the selected item.
/// </summary>
public class ListBoxEdit : ListBox
{
    /// <summary>
    /// There is no ValueMember here, so EditValue is always the whole selected item; DevExpress
    /// ListBoxEdit can map it to a member of the item through ValueMember.
    /// </summary>
    public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(ListBoxEdit),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public ListBoxEdit()
    {
        SetBinding(SelectedItemProperty, new Binding(nameof(EditValue)) { Source = this, Mode = BindingMode.TwoWay });
    }

    public object? EditValue
    {
        get => GetValue(EditValueProperty);
        set => SetValue(EditValueProperty, value);
    }
}

/// <summary>
/// A ButtonEdit whose default button opens PopupElement below the box. The popup closes when focus
/// leaves both the editor and the popup.
/// </summary>
public class PopupBaseEdit : ButtonEdit
{
    public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof(PopupBaseEdit),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PopupBaseEdit)d).OnIsPopupOpenChanged((bool)e.NewValue),
            (d, v) => (bool)v && d is PopupBaseEdit { IsReadOnly: true, ShowPopupIfReadOnly: false } ? false : v));

    private readonly Popup _popup;

    public PopupBaseEdit()
    {
        _popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = true };
        _popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsPopupOpen)) { Source = this, Mode = BindingMode.TwoWay });
    }

    public bool IsPopupOpen
    {
        get => (bool)GetValue(IsPopupOpenProperty);
        set => SetValue(IsPopupOpenProperty, value);
    }

    public bool ShowPopupIfReadOnly { get; set; } = true;

    public FrameworkElement? PopupElement
    {
        get => _popup.Child as FrameworkElement;
        set
        {
            _popup.Child = value;
            value?.AddHandler(LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler((_, e) =>
            {
                if (value == PopupElement && !IsKeyboardFocusWithin && !IsInPopup(e.NewFocus as DependencyObject))
                {
                    CommitText();
                }
            }));
        }
    }

    public void ClosePopup() => IsPopupOpen = false;

    protected virtual void OnIsPopupOpenChanged(bool isOpen)
    {
        if (isOpen && PopupElement != null)
        {
            PopupElement.MinWidth = ActualWidth;
        }
    }

    protected override void OnDefaultButtonClick()
    {
        IsPopupOpen = !IsPopupOpen;
        Focus();
    }

    protected override bool IsInPopup(DependencyObject? element)
        => element is Visual visual && PopupElement?.IsAncestorOf(visual) == true;

    protected override void CommitText() => ClosePopup();

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (ProcessPopupPreviewKeyDown(e))
        {
            e.Handled = true;
        }
        if (!e.Handled)
        {
            base.OnPreviewKeyDown(e);
        }
    }

    /// <summary>
    /// Sees every key first; true when the key was used. F4 toggles the popup and Escape closes it.
    /// </summary>
    protected virtual bool ProcessPopupPreviewKeyDown(KeyEventArgs e)
    {
        if (e.Handled)
        {
            return true;
        }
        switch (e.Key)
        {
            case Key.F4:
                IsPopupOpen = !IsPopupOpen;
                return true;
            case Key.Escape when IsPopupOpen:
                ClosePopup();
                return true;
        }
        return false;
    }
}

/// <summary>
/// A date typed as text or picked on the calendar popup.
/// </summary>
public class DateEdit : PopupBaseEdit
{
    private readonly Calendar _calendar = new();
    private bool _opening;

    public DateEdit()
    {
        PopupElement = _calendar;
        _calendar.SelectedDatesChanged += (_, _) =>
        {
            if (!_opening && _calendar.SelectedDate is DateTime date)
            {
                EditValue = date;
                ClosePopup();
                Focus();
            }
        };
    }

    public bool AllowNullInput { get; set; }

    /// <summary>
    /// Ignored in this stub, which parses typed text only when it is committed; DevExpress applies
    /// the mask while the text is being typed.
    /// </summary>
    public MaskType MaskType { get; set; }

    /// <summary>
    /// BsDateEdit turns it off, so typed text is taken only when the field is left.
    /// </summary>
    public bool ValidateOnTextInput { get; set; }

    protected override string FormatValue(object? value) => value is DateTime date ? date.ToString("d") : base.FormatValue(value);

    protected override void OnTextEdited()
    {
    }

    protected override void CommitText()
    {
        base.CommitText();
        if (Text.Length == 0 && AllowNullInput)
        {
            EditValue = null;
        }
        else if (DateTime.TryParse(Text, out DateTime date))
        {
            EditValue = date;
        }
        else
        {
            ShowText(FormatValue(EditValue));
        }
    }

    protected override void OnIsPopupOpenChanged(bool isOpen)
    {
        base.OnIsPopupOpenChanged(isOpen);
        if (isOpen)
        {
            _opening = true;
            _calendar.SelectedDate = EditValue as DateTime?;
            _calendar.DisplayDate = EditValue as DateTime? ?? DateTime.Today;
            _opening = false;
        }
    }
}

/// <summary>
/// Picks one of ItemsSource from a popup list (or the grid set as PopupElement). Typing filters the list:
/// SubstituteDisplayFilter may set the filter, otherwise items starting with the text stay. Leaving the
/// field takes the item whose text matches; text that matches none goes to ProcessNewValue, and is
/// replaced by the chosen item's text unless a handler took it.
/// </summary>
public class LookUpEditBase : PopupBaseEdit
{
    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(LookUpEditBase),
        new PropertyMetadata(null, (d, e) => ((LookUpEditBase)d).OnItemsSourceChanged()));

    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(LookUpEditBase),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((LookUpEditBase)d).OnSelectedItemChanged()));

    private ListCollectionView? _view;
    private Selector? _attached;
    private bool _typed;
    private bool _keyInput;
    private bool _deleting;
    private bool _syncing;

    public LookUpEditBase()
    {
        PopupElement = new ListBox { Focusable = false, MaxHeight = 300 };
    }

    public event SubstituteDisplayFilterEventHandler? SubstituteDisplayFilter;

    public event ProcessNewValueEventHandler? ProcessNewValue;

    public event CustomDisplayTextEventHandler? CustomDisplayText;

    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public string? DisplayMember { get; set; }

    public string? ValueMember { get; set; }

    public bool ImmediatePopup { get; set; }

    public bool AutoComplete { get; set; }

    public bool SelectAllOnGotFocus { get; set; }

    /// <summary>
    /// Never read in this stub, so Backspace only deletes text and refilters the list; in
    /// DevExpress this setting lets Backspace clear the selected item.
    /// </summary>
    public bool ClearSelectionOnBackspace { get; set; }

    public bool AssignNullValueOnClearingEditText { get; set; }

    /// <summary>
    /// Never read in this stub: a null EditValue always leaves SelectedItem null, whereas
    /// DevExpress with this set can select an item whose value is null.
    /// </summary>
    public bool SelectItemWithNullValue { get; set; }

    private Selector? List => PopupElement as Selector;

    private IEnumerable<object> Items => _view?.SourceCollection.Cast<object>() ?? [];

    private string ItemText(object item)
        => (string.IsNullOrEmpty(DisplayMember) ? item : item.GetType().GetProperty(DisplayMember)?.GetValue(item))?.ToString() ?? string.Empty;

    private object? ValueOf(object item)
        => string.IsNullOrEmpty(ValueMember) ? item : item.GetType().GetProperty(ValueMember)?.GetValue(item);

    private void OnItemsSourceChanged()
    {
        _view = ItemsSource is null ? null : new ListCollectionView(ItemsSource as IList ?? ItemsSource.Cast<object>().ToList());
        AttachList();
        if (!_typed)
        {
            SelectFromValue();
        }
    }

    /// <summary>
    /// Hands the items to whatever list or grid is the popup, once per element.
    /// </summary>
    private void AttachList()
    {
        if (List is not { } list)
        {
            return;
        }
        if (list is ItemsControl items && items.ItemsSource != _view)
        {
            items.ItemsSource = _view;
            if (list is ListBox listBox)
            {
                listBox.DisplayMemberPath = DisplayMember;
            }
        }
        if (_attached != list)
        {
            _attached = list;
            list.PreviewMouseLeftButtonUp += (_, e) =>
            {
                if (ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) != null && list.SelectedItem is { } item)
                {
                    Choose(item);
                    ClosePopup();
                    Focus();
                }
            };
        }
    }

    protected override void OnEditValueChanged(object? value)
    {
        if (!_syncing)
        {
            SelectFromValue();
        }
    }

    private void SelectFromValue()
    {
        _syncing = true;
        SelectedItem = EditValue is null ? null : Items.FirstOrDefault(i => Equals(ValueOf(i), EditValue));
        _syncing = false;
        ShowSelection();
    }

    private void OnSelectedItemChanged()
    {
        if (_syncing)
        {
            return;
        }
        _syncing = true;
        EditValue = SelectedItem is null ? null : ValueOf(SelectedItem);
        _syncing = false;
        ShowSelection();
    }

    private void Choose(object? item)
    {
        _syncing = true;
        SelectedItem = item;
        EditValue = item is null ? null : ValueOf(item);
        _syncing = false;
        ShowSelection();
    }

    /// <summary>
    /// The chosen item's text, or the value itself when it is not in the list (yet).
    /// </summary>
    private void ShowSelection()
    {
        CustomDisplayTextEventArgs args = new(SelectedItem is { } item ? ItemText(item) : EditValue?.ToString() ?? string.Empty);
        CustomDisplayText?.Invoke(this, args);
        ShowText(args.DisplayText ?? string.Empty);
        _typed = false;
    }

    protected override void OnTextEdited()
    {
        _typed = true;
        if (!_keyInput)
        {
            return;
        }
        _keyInput = false;
        string typed = Text;
        ApplyFilter(typed);
        if (ImmediatePopup && typed.Length > 0 && !IsPopupOpen)
        {
            IsPopupOpen = true;
            ApplyFilter(typed);
        }
        if (List is { } list && _view != null)
        {
            list.SelectedItem = _view.Cast<object>().FirstOrDefault();
        }
        if (AutoComplete && !_deleting && typed.Length > 0
            && Items.FirstOrDefault(i => ItemText(i).StartsWith(typed, StringComparison.OrdinalIgnoreCase)) is { } hit)
        {
            string full = ItemText(hit);
            ShowText(typed + full[typed.Length..]);
            Select(typed.Length, full.Length - typed.Length);
        }
    }

    private void ApplyFilter(string text)
    {
        if (_view is null)
        {
            return;
        }
        SubstituteDisplayFilterEventArgs args = new(text);
        SubstituteDisplayFilter?.Invoke(this, args);
        _view.Filter = args.DisplayFilter is { } criteria ? criteria.Fit
            : args.Handled || text.Length == 0 ? null
            : item => ItemText(item).StartsWith(text, StringComparison.OrdinalIgnoreCase);
    }

    protected override void OnIsPopupOpenChanged(bool isOpen)
    {
        base.OnIsPopupOpenChanged(isOpen);
        if (isOpen)
        {
            AttachList();
            if (!_keyInput && _view != null)
            {
                _view.Filter = null;
            }
        }
    }

    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        _keyInput = true;
        _deleting = false;
        base.OnPreviewTextInput(e);
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        if (SelectAllOnGotFocus)
        {
            Dispatcher.BeginInvoke(SelectAll);
        }
    }

    protected override bool ProcessPopupPreviewKeyDown(KeyEventArgs e)
    {
        if (e.Handled)
        {
            return true;
        }
        _deleting = e.Key is Key.Back or Key.Delete;
        _keyInput = _deleting;
        switch (e.Key)
        {
            case Key.Down or Key.Up when IsPopupOpen && List is { } list && _view is { Count: > 0 }:
                list.SelectedIndex = Math.Clamp(list.SelectedIndex + (e.Key == Key.Down ? 1 : -1), 0, _view.Count - 1);
                (list as ListBox)?.ScrollIntoView(list.SelectedItem);
                (list as DataGrid)?.ScrollIntoView(list.SelectedItem);
                return true;
            case Key.Down:
                IsPopupOpen = true;
                return true;
            case Key.Enter when IsPopupOpen && List?.SelectedItem is { } item:
                Choose(item);
                ClosePopup();
                SelectAll();
                return true;
            case Key.Enter:
                CommitText();
                return false;
        }
        return base.ProcessPopupPreviewKeyDown(e);
    }

    private bool _committing;

    protected override void CommitText()
    {
        base.CommitText();
        if (!_typed || _committing)
        {
            return;
        }
        _committing = true;
        try
        {
            string text = Text;
            object? match = Items.FirstOrDefault(i => string.Equals(ItemText(i), text, StringComparison.OrdinalIgnoreCase));
            if (text.Length == 0)
            {
                if (AssignNullValueOnClearingEditText) Choose(null);
                else ShowSelection();
            }
            else if (match != null)
            {
                Choose(match);
            }
            else
            {
                _typed = false;
                ProcessNewValueEventArgs args = new(text);
                ProcessNewValue?.Invoke(this, args);
                if (!args.Handled)
                {
                    ShowSelection();
                }
            }
        }
        finally
        {
            _committing = false;
        }
    }
}

public class ComboBoxEdit : LookUpEditBase
{
}
