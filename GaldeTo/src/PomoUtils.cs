/*
 * Declares an empty PomoUtils class, which has no members.
 */
namespace GaldeTo
{
    public class PomoUtils
    {
    }
}
