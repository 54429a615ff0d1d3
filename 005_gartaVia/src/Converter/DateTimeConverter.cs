namespace gartaVia.Converter
{
    /// <summary>
    /// The program's own DateTimeConverter name. CenterListPage.2 imports it by alias, so that the
    /// name does not mean System.ComponentModel.DateTimeConverter there; no code calls it.
    /// </summary>
    public class DateTimeConverter
    {
    }
}
