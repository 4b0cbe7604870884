using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Encore.DI
{
    /// <summary>
    /// Creates the objects named in the library's DI settings (DI/DIContext.xml), once each.
    /// </summary>
    public static class DIContext
    {
        private static readonly Lazy<XElement> Settings = new Lazy<XElement>(() =>
            XElement.Load(Path.Combine(AppContext.BaseDirectory, "DI", "DIContext.xml")));

        private static readonly Dictionary<string, object> Objects = new Dictionary<string, object>();

        /// <summary>
        /// Returns the object registered under the name, creating it with its settings' arguments
        /// the first time.
        /// </summary>
        public static object GetObject(string name)
        {
            lock (Objects)
            {
                object instance;
                if (!Objects.TryGetValue(name, out instance))
                {
                    XElement registration = Settings.Value.Elements("object").FirstOrDefault(o => (string)o.Attribute("name") == name);
                    if (registration == null)
                    {
                        throw new KeyNotFoundException("No object is registered under the name '" + name + "'.");
                    }

                    object[] arguments = registration.Elements("argument").Select(a => (object)(string)a.Attribute("value")).ToArray();
                    instance = Activator.CreateInstance(Type.GetType((string)registration.Attribute("type"), true), arguments);
                    Objects.Add(name, instance);
                }

                return instance;
            }
        }
    }
}
