/*
 * Lets other code reset a lookup's typed input or select a newly created value.
 */
namespace BRIGHT.Shared.UI.Controls.Edits;

public interface IBsLookupControl
{
    void ClearTypedValueAndReopenPopup();
    void SelectCreatedValueAndFocus(object value);
}
