/*
 * Declares the callback an editor cursor click invokes with the clicked button.
 */
namespace CaveIn
{
    public delegate void gxCursorClick(EditorButton button);
}
