using System;

namespace gartaVia.Views.Calendar
{
    /// <summary>
    /// Which of the calendar's popups is open, and whether the mouse is selecting days or times, so
    /// that one click opens one popup: while the add or the load-more popup is open, and for a
    /// moment after it closes (the click that closed it), no other opens.
    /// </summary>
    public static class PopupStateManager
    {
        private static readonly TimeSpan ClosingClick = TimeSpan.FromMilliseconds(300);

        private static bool _selecting;
        private static bool _addPopupOpened;
        private static bool _loadMorePopupOpened;
        private static DateTime _lastClosed = DateTime.MinValue;

        public static void StartSelection()
        {
            _selecting = true;
        }

        public static void StopSelection()
        {
            _selecting = false;
        }

        public static bool IsSelecting()
        {
            return _selecting;
        }

        public static void OnAddPopupOpened()
        {
            _addPopupOpened = true;
        }

        public static void OnAddPopupClosed()
        {
            _addPopupOpened = false;
            _lastClosed = DateTime.Now;
        }

        public static void OnLoadMorePopupOpened()
        {
            _loadMorePopupOpened = true;
        }

        public static void OnLoadMorePopupClosed()
        {
            _loadMorePopupOpened = false;
            _lastClosed = DateTime.Now;
        }

        public static bool IsViewPopOpened()
        {
            return _addPopupOpened || _loadMorePopupOpened;
        }

        public static bool CanShowAddPopup()
        {
            return !IsViewPopOpened() && DateTime.Now - _lastClosed > ClosingClick;
        }

        public static bool CanShowLoadMorePopup()
        {
            return CanShowAddPopup();
        }

        /// <summary>
        /// A view that loads other dates starts with nothing open.
        /// </summary>
        public static void Reset()
        {
            _selecting = false;
            _addPopupOpened = false;
            _loadMorePopupOpened = false;
        }
    }
}
