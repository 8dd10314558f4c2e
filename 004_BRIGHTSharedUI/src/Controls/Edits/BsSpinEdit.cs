/*
 * Turns the DevExpress spin editor into a plain left-aligned numeric field: the spin button,
 * arrow-key spinning and mouse-wheel spinning are all off. Enter moves focus to the next control,
 * wrapping at the end. Escape restores the EditValue and Text captured at mouse-down or focus. The
 * snapshot handlers are attached on Loaded and removed on Unloaded, and AllowTabEnter and
 * EnableUndo, both true by default, gate the two keys.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Input;

namespace BRIGHT.Shared.UI.Controls.Edits
{
    public class BsSpinEdit : SpinEdit

    {
        public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register("AllowTabEnter", typeof(bool), typeof(BsSpinEdit), new PropertyMetadata(true));
        public static readonly DependencyProperty EnableUndoProperty = DependencyProperty.Register("EnableUndo", typeof(bool), typeof(BsSpinEdit), new PropertyMetadata(true));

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

        /// <summary>
        /// Value and text that Escape restores. The value starts as null and the text as empty, so
        /// Escape before any snapshot clears both.
        /// </summary>
        private object _previousEditValue;
        private string _previousText = string.Empty;


        public BsSpinEdit()
        {
            AllowDefaultButton = false;
            AllowSpin = false;
            AllowSpinOnMouseWheel = false;
            HorizontalContentAlignment = HorizontalAlignment.Left;

            // Removing each handler first keeps it attached at most once.
            Loaded -= BsSpinEdit_Loaded;
            Unloaded -= BsSpinEdit_Unloaded;

            Loaded += BsSpinEdit_Loaded;
            Unloaded += BsSpinEdit_Unloaded;
        }

        private void BsSpinEdit_Unloaded(object sender, RoutedEventArgs e)
        {
            PreviewMouseDown -= SavePreviousValue;
            GotFocus -= SavePreviousValue;
        }

        private void BsSpinEdit_Loaded(object sender, RoutedEventArgs e)
        {
            PreviewMouseDown += SavePreviousValue;
            GotFocus += SavePreviousValue;
        }

        /// <summary>
        /// Replaces the snapshot only when none is held yet or when the value has changed. For
        /// example, with 5 saved and EditValue still 5, both fields are kept; once EditValue
        /// becomes 7, both are overwritten. A null EditValue always passes the first test, so a
        /// null snapshot is rewritten on every mouse-down or focus.
        /// </summary>
        private void SavePreviousValue(object sender, object e)
        {
            if (_previousEditValue == null || !_previousEditValue.Equals(EditValue))
            {
                _previousEditValue = EditValue;
                _previousText = Text;
            }
        }

        /// <summary>
        /// A handled Enter or Escape returns before the base call. Other keys, and either key with
        /// its feature off, reach the base editor.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    if (AllowTabEnter)
                    {
                        TravelToNextFocus(e);
                        return;
                    }
                    break;
                case Key.Escape:
                    if (EnableUndo)
                    {
                        RestorePreviousValue();
                        e.Handled = true;
                        return;
                    }
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// EditValue is restored first and Text second, so the saved text is what is finally shown.
        /// </summary>
        private void RestorePreviousValue()
        {
            EditValue = _previousEditValue;
            Text = _previousText;
        }

        private void TravelToNextFocus(KeyEventArgs e)
        {
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next) { Wrapped = true };
            MoveFocus(request);
            e.Handled = true;
        }
    }
}
