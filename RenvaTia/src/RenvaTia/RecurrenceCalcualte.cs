/*
 * Public class in the RenvaTia namespace with no members at all.
 */
namespace RenvaTia
{
    public class RecurrenceCalcualte
    {
    }
}
