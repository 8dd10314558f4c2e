/*
 * Gives the DevExpress drop-down button a Tab-like Enter: focus goes to the next control and wraps
 * around at the end. Setting AllowTabEnter to false turns this off, and the property defaults to
 * true.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Input;


namespace BRIGHT.Shared.UI.Controls.Edits
{
    public class BsDropDownButton : DropDownButton
    {
        public static readonly DependencyProperty AllowTabEnterProperty = DependencyProperty.Register("AllowTabEnter", typeof(bool), typeof(BsDropDownButton), new PropertyMetadata(true));

        public bool AllowTabEnter
        {
            get => (bool)GetValue(AllowTabEnterProperty);
            set => SetValue(AllowTabEnterProperty, value);
        }

        /// <summary>
        /// base.OnPreviewKeyDown runs even after Enter has moved focus, and the event reaches it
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
