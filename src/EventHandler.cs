/*
 * Within CaveIn, this delegate hides System.EventHandler for code that names EventHandler.
 */
namespace CaveIn
{
    public delegate void EventHandler(Event e);
}
