using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace gartaVia.Models
{
    public class UserLoginModel{

        /// <summary>
        /// 用户名
        /// </summary>
        public String username { get; set; }
        
        /// <summary>
        /// 密码
        /// </summary>
        public String password { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public String phone { get; set; }
        
        
    }
}
