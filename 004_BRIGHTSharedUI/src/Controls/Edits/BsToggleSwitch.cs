/*
 * Adds Tab-like Enter handling to the DevExpress toggle switch: while AllowTabEnter is true, its
 * default, Enter moves focus to the next control and wraps from the last back to the first.
 */
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Input;

namespace BRIGHT.Shared.UI.Controls.Edits
{
    public class BsToggleSwitch : ToggleSwitch
    {
        public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register("AllowTabEnter", typeof(bool), typeof(BsToggleSwitch), new PropertyMetadata(true));

        public bool AllowTabEnter
        {
            get => (bool)GetValue(AllowTabEnterProperty);
            set => SetValue(AllowTabEnterProperty, value);
        }

        /// <summary>
        /// The base handler still runs after Enter has moved focus, and the event reaches it
        /// already marked handled.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter && AllowTabEnter)
            {
                TravelToNextFocus(e);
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
