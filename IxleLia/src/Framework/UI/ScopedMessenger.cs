/*
 * Declares ScopedMessenger, which inherits Messenger unchanged and adds no members.
 */
namespace IxleLia.Framework.UI
{
    public class ScopedMessenger : Messenger
    {
    }
}
