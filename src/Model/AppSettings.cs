using System;
using System.Collections.Generic;
using DraviNor.Model.Beans;

namespace DraviNor.Model
{
    /// <summary>
    /// A settings export: all sites with their names and menus, and all parameters, text fields
    /// encoded. Key is the BCrypt hash of the export password, or null for the built-in key.
    /// </summary>
    public class AppSettings
    {
        public string Key { get; set; }
        public DateTime CreateTime { get; set; }
        public List<Site> Sites { get; set; }
        public List<Parameter> Parameters { get; set; }
    }
}
