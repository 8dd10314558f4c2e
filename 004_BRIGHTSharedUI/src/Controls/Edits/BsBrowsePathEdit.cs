/*
 * Extends the DevExpress path-browsing editor so that Enter moves keyboard focus to the next
 * control and Escape puts back the value the editor held when it was last clicked or focused.
 * Loaded attaches the handlers that take that snapshot, and Unloaded detaches them, so the
 * snapshot only updates while the control is in a loaded tree. Each behaviour can be switched off
 * per instance through its dependency property, and both default to true. Content is left-aligned
 * from construction.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Input;


namespace BRIGHT.Shared.UI.Controls.Edits
{
    public class BsBrowsePathEdit : BrowsePathEdit
    {
        public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register("AllowTabEnter", typeof(bool), typeof(BsBrowsePathEdit), new PropertyMetadata(true));
        public static readonly DependencyProperty EnableUndoProperty = DependencyProperty.Register("EnableUndo", typeof(bool), typeof(BsBrowsePathEdit), new PropertyMetadata(true));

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
        /// Value that Escape restores. It is null until the first mouse-down or focus, so an Escape
        /// before either of those sets EditValue to null.
        /// </summary>
        private object _previousEditValue;

        public BsBrowsePathEdit()
        {
            HorizontalContentAlignment = HorizontalAlignment.Left;

            // Removing each handler before adding it keeps it subscribed at most once.
            Loaded -= BsBrowsePathEdit_Loaded;
            Unloaded -= BsBrowsePathEdit_Unloaded;

            Loaded += BsBrowsePathEdit_Loaded;
            Unloaded += BsBrowsePathEdit_Unloaded;
        }

        private void BsBrowsePathEdit_Unloaded(object sender, RoutedEventArgs e)
        {
            PreviewMouseDown -= SavePreviousValue;
            GotFocus -= SavePreviousValue;
        }

        private void BsBrowsePathEdit_Loaded(object sender, RoutedEventArgs e)
        {
            PreviewMouseDown += SavePreviousValue;
            GotFocus += SavePreviousValue;
        }

        /// <summary>
        /// Both PreviewMouseDown and GotFocus use this handler, which is why the second parameter
        /// is a plain object.
        /// </summary>
        private void SavePreviousValue(object sender, object e)
        {
            _previousEditValue = EditValue;
        }

        /// <summary>
        /// When its feature is on, Enter or Escape returns without calling the base handler.
        /// Otherwise, and for every other key, the base editor processes the key as usual.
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
