/*
 * Integer codes 1 to 4 naming holiday, birthday, anniversary and countdown kinds.
 */
namespace gartaVia.Views.CountDown.Views
{
    public static class CountDownType
    {
        public const int Holiday = 1;
        public const int Birthday = 2;
        public const int Anniversary = 3;
        public const int Countdown = 4;
    }
}
