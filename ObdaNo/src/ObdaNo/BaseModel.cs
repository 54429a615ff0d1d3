/*
 * Models here serialize with Newtonsoft.Json and map to SQLite tables. Subclasses of BaseModel
 * inherit an auto-increment local key that is kept out of JSON.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace ObdaNo
{
    [Serializable]
    public class BaseModel
    {
        public BaseModel()
        {
        }

        [JsonIgnore]
        [PrimaryKey, AutoIncrement]
        public int _Id { get; set; }
    }

    public class OrderModel
    {
        public long SortOrder { get; set; }
    }

    public class StringModel
    {
        public string Text { get; set; }
    }


    public class IntModel
    {
        public int num { get; set; }
    }

}
