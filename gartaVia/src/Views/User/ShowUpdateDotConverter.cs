/*
 * Multi-binding converter that shows an update dot only when the first value is the string
 * "check_update" and the second is boolean true. Any other count, type or value collapses it.
 */
namespace gartaVia.Views.User
{
  using System;
  using System.Windows;
  using System.Windows.Data;

  public class ShowUpdateDotConverter : IMultiValueConverter
  {
    #region IMultiValueConverter Members

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (values.Length == 2)
      {
        var scrollType = values[0] as string;
        if (scrollType != null && values[1] is bool)
        {
          var hasUpdate = (bool)values[1];

          if (scrollType == "check_update" && hasUpdate)
          {
            return Visibility.Visible;
          }
        }
      }

      return Visibility.Collapsed;
    }

    /// <summary>
    /// One-way only: returns null.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }

    #endregion
  }
}
