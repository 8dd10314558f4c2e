/*
 * Extends the DevExpress list box editor so that Enter moves focus to the next control and Escape
 * restores the selection the editor held at its last mouse-down or focus. The snapshot handlers
 * are attached on Loaded and removed on Unloaded, so clicks and focus only update the snapshot
 * while the control is loaded. AllowTabEnter and EnableUndo switch the two keys off separately,
 * and both default to true.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Input;

namespace BRIGHT.Shared.UI.Controls.Edits
{
    public class BsListBoxEdit : ListBoxEdit
    {
        public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register("AllowTabEnter", typeof(bool), typeof(BsListBoxEdit), new PropertyMetadata(true));
        public static readonly DependencyProperty EnableUndoProperty = DependencyProperty.Register("EnableUndo", typeof(bool), typeof(BsListBoxEdit), new PropertyMetadata(true));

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
        /// Snapshot that Escape writes back. It stays null until the first mouse-down or focus, so
        /// an earlier Escape clears the selection value.
        /// </summary>
        private object _previousEditValue;

        public BsListBoxEdit()
        {
            // Removing each handler first ensures that each one is attached only once.
            Loaded -= BsListBoxEdit_Loaded;
            Unloaded -= BsListBoxEdit_Unloaded;

            Loaded += BsListBoxEdit_Loaded;
            Unloaded += BsListBoxEdit_Unloaded;
        }

        private void BsListBoxEdit_Unloaded(object sender, RoutedEventArgs e)
        {
            PreviewMouseDown -= SavePreviousValue;
            GotFocus -= SavePreviousValue;
        }

        private void BsListBoxEdit_Loaded(object sender, RoutedEventArgs e)
        {
            PreviewMouseDown += SavePreviousValue;
            GotFocus += SavePreviousValue;
        }

        /// <summary>
        /// Shared by PreviewMouseDown and GotFocus, so a click inside the list records the value
        /// before the click changes it.
        /// </summary>
        private void SavePreviousValue(object sender, object e)
        {
            _previousEditValue = EditValue;
        }

        /// <summary>
        /// Handled Enter and Escape return early, skipping the base handler. Every other key, or
        /// either of these with its feature off, goes to the base list box.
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
                        EditValue = _previousEditValue;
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
    }
}
