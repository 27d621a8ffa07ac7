/*
 * Marks a model class with its API path. DDF, Icon and Image read it through GetAttribute to build
 * their request URLs.
 */
using System;

namespace DDFAPIClient.jsonModels
{
    [AttributeUsage(AttributeTargets.Class,
    AllowMultiple = false, Inherited = false)]
    public class ResourceAttribute : Attribute
    {
        public ResourceAttribute(string resource)
        {
            Resource = resource;
        }

        public string Resource { get; }
    }
}
