/*
 * Base class that gives each stored model an auto-incrementing SQLite primary key.
 */
namespace gartaVia.Models
{
    using System;
    using SQLite;

    [Serializable]
    public class BaseModel
    {
        public BaseModel() { }

        [PrimaryKey, AutoIncrement]
        public Int32 _Id { get; set; }
    }
}
