/*
 * Attribute for properties that carries an optional Name, set through its property because the
 * constructor takes no arguments.
 */
using System;

namespace BelvaLix.Membership
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CustomPropertyAttribute : Attribute
    {
        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public CustomPropertyAttribute()
        {
        }
    }
}
