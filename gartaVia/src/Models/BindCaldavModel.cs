/*
 * Plain field holder for a domain, username, password and description.
 */
namespace gartaVia.Models
{
    public class BindCaldavModel
    {
        public string domain;
        public string username;
        public string password;
        public string desc;
    }
}
