using System;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// Moving a calendar view through time; each returns the date the view then shows.
    /// </summary>
    public interface INavigate
    {
        DateTime Today();

        DateTime Next();

        DateTime Last();

        void GoTo(DateTime dateTime);

        void Reload();
    }
}
