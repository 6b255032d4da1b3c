using System;

namespace AlmeNia.OnAir.Library.Optimizers
{
    /// <summary>
    /// Marks a class as an optimizer of a category; OptViewModel creates the enabled ones.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class OptimizerItemAttribute : Attribute
    {
        /// <summary>
        /// The optimizer of a category group, under the group's name.
        /// </summary>
        public OptimizerItemAttribute(OptCategory category, string groupName, bool enabled)
            : this(category, enabled, false)
        {
        }

        public OptimizerItemAttribute(OptCategory category, bool enabled, bool isOnByDefault, object meta = null)
        {
            Category = category;
            Enabled = enabled;
            IsOnByDefault = isOnByDefault;
        }

        public OptCategory Category { get; }
        public bool Enabled { get; }
        public bool IsOnByDefault { get; }
    }
}
