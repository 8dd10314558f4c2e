/*
 * Extends the DevExpress grid lookup editor with Tab and Enter navigation, Escape undo, a wildcard
 * filter over all string columns, display text taken from a chosen item property, and a hand-off
 * for typed text that matches no item. Loaded wires the filter, display-text, new-value and
 * snapshot handlers, and Unloaded removes them. A snapshot of EditValue, SelectedItem and Text is
 * taken on mouse-down and focus, and Escape, ClearTypedValueAndReopenPopup and
 * SelectCreatedValueAndFocus restore or reset it. Unmatched text is sent to MissingValueCommand as
 * a request that holds this control, so the command's handler has a reference back to this editor.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace BRIGHT.Shared.UI.Controls.Edits
{
    public class BsLookupEdit : DevExpress.Xpf.Grid.LookUp.LookUpEdit, IBsLookupControl
    {
        public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register("AllowTabEnter", typeof(bool), typeof(BsLookupEdit), new PropertyMetadata(true));
        public static readonly DependencyProperty EnableUndoProperty = DependencyProperty.Register("EnableUndo", typeof(bool), typeof(BsLookupEdit), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowWildcardProperty = DependencyProperty.Register("AllowWildcard", typeof(bool), typeof(BsLookupEdit), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowcaseMemberProperty = DependencyProperty.Register("ShowcaseMember", typeof(string), typeof(BsLookupEdit), new PropertyMetadata(null));
        public static readonly DependencyProperty MissingValueCommandProperty = DependencyProperty.Register("MissingValueCommand", typeof(ICommand), typeof(BsLookupEdit), new PropertyMetadata(null));
        public static readonly DependencyProperty CreateNewDefinitionProperty = DependencyProperty.Register("CreateNewDefinition", typeof(LookupCreateDefinition), typeof(BsLookupEdit), new PropertyMetadata(null));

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

        public string ShowcaseMember
        {
            get => (string)GetValue(ShowcaseMemberProperty);
            set => SetValue(ShowcaseMemberProperty, value);
        }

        public ICommand MissingValueCommand
        {
            get => (ICommand)GetValue(MissingValueCommandProperty);
            set => SetValue(MissingValueCommandProperty, value);
        }

        public LookupCreateDefinition CreateNewDefinition
        {
            get => (LookupCreateDefinition)GetValue(CreateNewDefinitionProperty);
            set => SetValue(CreateNewDefinitionProperty, value);
        }

        /// <summary>
        /// These three fields form one snapshot and are always written together. The GotFocus
        /// handler, OnGotFocus and a mouse-down all refresh it, and SelectCreatedValueAndFocus
        /// replaces it with the created value.
        /// </summary>
        private object _previousEditValue;
        private object _previousSelectedItem;
        private string _previousText = string.Empty;

        /// <summary>
        /// Popup opening as text is typed, autocomplete, select-all on focus and null on cleared
        /// text give the editor its typing behaviour. Only Loaded and Unloaded are subscribed here;
        /// every other handler follows the control's load state.
        /// </summary>
        public BsLookupEdit()
        {
            HorizontalContentAlignment = HorizontalAlignment.Left;
            ImmediatePopup = true;
            AutoComplete = true;
            SelectAllOnGotFocus = true;
            ClearSelectionOnBackspace = true;
            AssignNullValueOnClearingEditText = true;
            SelectItemWithNullValue = false;

            Loaded += BsLookupEdit_Loaded;
            Unloaded += BsLookupEdit_Unloaded;
        }

        private void BsLookupEdit_Unloaded(object sender, RoutedEventArgs e)
        {
            SubstituteDisplayFilter -= WildCardPicker_SubstituteDisplayFilter;
            CustomDisplayText -= BsLookupEdit_CustomDisplayText;
            ProcessNewValue -= BsLookupEdit_ProcessNewValue;
            PreviewMouseDown -= SavePreviousValue;
            GotFocus -= SavePreviousValue;
        }

        private void BsLookupEdit_Loaded(object sender, RoutedEventArgs e)
        {
            SubstituteDisplayFilter += WildCardPicker_SubstituteDisplayFilter;
            CustomDisplayText += BsLookupEdit_CustomDisplayText;
            ProcessNewValue += BsLookupEdit_ProcessNewValue;
            PreviewMouseDown += SavePreviousValue;
            GotFocus += SavePreviousValue;
        }

        private void SavePreviousValue(object sender, object e)
        {
            _previousEditValue = EditValue;
            _previousSelectedItem = SelectedItem;
            _previousText = Text;
        }

        /// <summary>
        /// Shift+Tab goes straight to the base editor. Plain Tab closes the popup and moves focus
        /// on. Enter moves focus on only while the popup is closed, so with the popup open Enter
        /// still reaches the base editor. Escape with EnableUndo restores the snapshot, closing any
        /// open popup, and returns true without calling the base editor. For Tab and Enter the base
        /// editor is still called after focus has moved, with the event already handled.
        /// </summary>
        protected override bool ProcessPopupPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                    {
                        TravelToNextFocus(e);
                    }
                    break;
                case Key.Enter:
                    if (AllowTabEnter && !IsPopupOpen)
                    {
                        TravelToNextFocus(e);
                    }
                    break;
                case Key.Escape:
                    if (EnableUndo)
                    {
                        RestorePreviousValue(closePopup: true);
                        e.Handled = true;
                        return true;
                    }
                    break;
            }

            return base.ProcessPopupPreviewKeyDown(e);
        }

        /// <summary>
        /// Handles typed text that the editor reports as a new value. Without both
        /// CreateNewDefinition and MissingValueCommand, or when the definition has no target page
        /// or view model, a message box is shown and the snapshot is restored with the popup
        /// reopened. Otherwise the command receives a request with a fresh id, the typed text, this
        /// control and the definition's target fields, and the editor marks validation as
        /// postponed.
        /// </summary>
        private void BsLookupEdit_ProcessNewValue(DependencyObject sender, ProcessNewValueEventArgs e)
        {
            var input = e.DisplayText;
            var config = CreateNewDefinition;
            var command = MissingValueCommand;

            if (config is null || command is null)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show($"{input} is niet aanwezig in het bestand", "Controle", MessageBoxButton.OK, MessageBoxImage.Error);
                ClearTypedValueAndReopenPopup();
                e.Handled = true;
                return;
            }

            if (config.TargetUpsertPage is null || config.TargetUpsertViewModel is null)
            {
                DevExpress.Xpf.Core.DXMessageBox.Show($"Nog niet geimplementeerd");
                ClearTypedValueAndReopenPopup();
                e.Handled = true;
                return;
            }

            var request = new LookupMissingValueRequest
            {
                RequestId = Guid.NewGuid(),
                Input = input,
                LookupControl = this,
                TargetKind = config.Kind,
                TargetEntityName = config.EntityName,
                TargetUpsertPage = config.TargetUpsertPage,
                TargetUpsertViewModel = config.TargetUpsertViewModel
            };

            command.Execute(request);

            e.PostponedValidation = true;
            e.Handled = true;

            return;
        }

        /// <summary>
        /// Only takes over when ShowcaseMember is set; the shown text is then that property of
        /// SelectedItem, read by reflection. For example, ShowcaseMember "Code" and an item whose
        /// Code is 42 shows "42". A missing property or a null value shows empty text, and so does
        /// having no selected item.
        /// </summary>
        private void BsLookupEdit_CustomDisplayText(object sender, CustomDisplayTextEventArgs e)
        {
            if (ShowcaseMember == null)
            {
                return;
            }

            var selectedItem = SelectedItem;

            if (selectedItem != null)
            {
                var property = selectedItem.GetType().GetProperty(ShowcaseMember);

                e.DisplayText = property?.GetValue(selectedItem)?.ToString() ?? string.Empty;
            }
            else
            {
                e.DisplayText = "";
            }

            e.Handled = true;
        }

        /// <summary>
        /// Empty text returns at once, leaving the filter unchanged. Single quotes are doubled so
        /// they stay literal inside the quoted criteria strings. A leading asterisk is always
        /// stripped, even when AllowWildcard is false, in which case the rest falls through to the
        /// prefix filter.
        /// </summary>
        private void WildCardPicker_SubstituteDisplayFilter(object sender, SubstituteDisplayFilterEventArgs e)
        {
            if (string.IsNullOrEmpty(e.DisplayText))
            {
                return;
            }

            bool startsWithWildcard = e.DisplayText.StartsWith("*");
            string searchText = startsWithWildcard ? e.DisplayText.Remove(0, 1) : e.DisplayText;
            string filterText = searchText.Replace("'", "''");

            // With the wildcard on, any string column may contain the text: typing *ab over string
            // columns Name and Code gives Contains(Name,'ab') or Contains(Code,'ab'), and the
            // event is marked handled.
            if (startsWithWildcard && AllowWildcard)
            {
                if (sender is DevExpress.Xpf.Grid.LookUp.LookUpEdit lookupEdit)
                {
                    if (lookupEdit.PopupElement is DevExpress.Xpf.Grid.GridControl gridControl)
                    {
                        var stringColumnFilters = gridControl.Columns
                            .Where(c => c.FieldType == typeof(string))
                            .Select(c => $"Contains({c.FieldName},'{filterText}')")
                            .ToList();

                        e.DisplayFilter = DevExpress.Data.Filtering.CriteriaOperator.Parse(
                            string.Join(" or ", stringColumnFilters));
                    }
                }

                e.Handled = true;
            }
            else
            {
                // The prefix filter applies only to the display member: with DisplayMember Name,
                // typing o'b gives StartsWith([Name], 'o''b'). This branch leaves Handled as it
                // was.
                if (sender is DevExpress.Xpf.Grid.LookUp.LookUpEdit lookupEditDefault &&
                    lookupEditDefault.PopupElement is DevExpress.Xpf.Grid.GridControl)
                {
                    string filter = $"StartsWith([{DisplayMember}], '{filterText}')";
                    e.DisplayFilter = DevExpress.Data.Filtering.CriteriaOperator.Parse(filter);
                }
            }
        }

        /// <summary>
        /// When asked and the popup is open, closes the popup first, then writes back all three
        /// snapshot values.
        /// </summary>
        private void RestorePreviousValue(bool closePopup)
        {
            if (closePopup && IsPopupOpen)
            {
                ClosePopup();
            }

            EditValue = _previousEditValue;
            SelectedItem = _previousSelectedItem;
            Text = _previousText;
        }

        /// <summary>
        /// Refreshes the snapshot after base focus handling. This runs even before Loaded has
        /// attached SavePreviousValue.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            _previousEditValue = EditValue;
            _previousSelectedItem = SelectedItem;
            _previousText = Text;
        }

        /// <summary>
        /// Restores the snapshot at once. Focus and popup opening are queued on the dispatcher, so
        /// they run after the current handler, such as the one that showed the message box, has
        /// returned.
        /// </summary>
        public void ClearTypedValueAndReopenPopup()
        {
            EditValue = _previousEditValue;
            SelectedItem = _previousSelectedItem;
            Text = _previousText ?? string.Empty;

            Dispatcher.BeginInvoke(() =>
            {
                Focus();
                IsPopupOpen = true;
            });
        }

        /// <summary>
        /// Queued on the dispatcher. It sets the value and then makes it the new snapshot, so a
        /// later Escape returns to the created value instead of the earlier one. If SelectedItem is
        /// still null after the assignment, the value itself is stored as the snapshot item.
        /// </summary>
        public void SelectCreatedValueAndFocus(object value)
        {
            Dispatcher.BeginInvoke(() =>
            {
                Focus();
                EditValue = value;

                _previousEditValue = value;
                _previousSelectedItem = SelectedItem ?? value;
                _previousText = Text;

                SelectAll();
            });
        }

        /// <summary>
        /// ClosePopup is called before focus moves, whether or not the popup is open.
        /// </summary>
        private void TravelToNextFocus(KeyEventArgs e)
        {
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next) { Wrapped = true };

            ClosePopup();
            MoveFocus(request);

            e.Handled = true;
        }
    }
}
