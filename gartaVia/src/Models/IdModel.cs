namespace gartaVia.Models
{
    /// <summary>
    /// One "Id" column of a query result.
    /// </summary>
    public class IdModel
    {
        public string Id { get; set; }
    }
}
