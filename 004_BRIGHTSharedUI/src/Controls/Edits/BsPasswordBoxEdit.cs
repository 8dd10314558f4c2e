/*
 * Left-aligns the DevExpress password editor and adds two keys: Enter moves focus to the next
 * control, wrapping at the end, and Escape restores the password value held at the last mouse-down
 * or focus. The snapshot handlers are attached on Loaded and detached on Unloaded, so snapshots
 * are only taken while the control is loaded. AllowTabEnter and EnableUndo, both true by default,
 * turn each key off separately.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Input;

namespace BRIGHT.Shared.UI.Controls.Edits
{
    public class BsPasswordBoxEdit : PasswordBoxEdit
    {
        public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register("AllowTabEnter", typeof(bool), typeof(BsPasswordBoxEdit), new PropertyMetadata(true));
        public static readonly DependencyProperty EnableUndoProperty = DependencyProperty.Register("EnableUndo", typeof(bool), typeof(BsPasswordBoxEdit), new PropertyMetadata(true));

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
        /// Password value for Escape. It is null until the first mouse-down or focus, so Escape
        /// before then clears the password.
        /// </summary>
        private object _previousEditValue;

        public BsPasswordBoxEdit()
        {
            HorizontalContentAlignment = HorizontalAlignment.Left;

            // Removing each handler before adding it keeps it from being attached twice.
            Loaded -= BsPasswordBoxEdit_Loaded;
            Unloaded -= BsPasswordBoxEdit_Unloaded;

            Loaded += BsPasswordBoxEdit_Loaded;
            Unloaded += BsPasswordBoxEdit_Unloaded;
        }

        private void BsPasswordBoxEdit_Unloaded(object sender, RoutedEventArgs e)
        {
            PreviewMouseDown -= SavePreviousValue;
            GotFocus -= SavePreviousValue;
        }

        private void BsPasswordBoxEdit_Loaded(object sender, RoutedEventArgs e)
        {
            PreviewMouseDown += SavePreviousValue;
            GotFocus += SavePreviousValue;
        }

        /// <summary>
        /// Called for both PreviewMouseDown and GotFocus, so it records the value before a click or
        /// keystroke changes it.
        /// </summary>
        private void SavePreviousValue(object sender, object e)
        {
            _previousEditValue = EditValue;
        }

        /// <summary>
        /// A handled Enter or Escape returns without the base call. Every other key goes to the
        /// base editor, as do these two when their feature is disabled.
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

        private void TravelToNextFocus(KeyEventArgs e)
        {
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next) { Wrapped = true };
            MoveFocus(request);
            e.Handled = true;
        }

        /// <summary>
        /// Restores only EditValue; no separate text is kept for this editor.
        /// </summary>
        private void RestorePreviousValue()
        {
            EditValue = _previousEditValue;
        }
    }
}
