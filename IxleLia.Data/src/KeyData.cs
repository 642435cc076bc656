/*
 * Declares an empty class with no members.
 */
namespace IxleLia.Data
{
    class KeyData
    {}
}
