using System;

namespace ControlIO.Plugins
{
    /// <summary>
    /// Node name of a plugin class. Only a class that declares a non-empty Name becomes a node.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class Name : Attribute
    {
        private readonly string name;

        public Name(string name) { this.name = name; }

        public string GetName() { return name; }
    }

    /// <summary>
    /// Category of a plugin class: the top level of the plugins tree.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class Category : Attribute
    {
        private readonly string name;

        public Category(string name) { this.name = name; }

        public string GetName() { return name; }
    }

    /// <summary>
    /// Subcategory of a plugin class: the second level of the plugins tree.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SubCategory : Attribute
    {
        private readonly string name;

        public SubCategory(string name) { this.name = name; }

        public string GetName() { return name; }
    }

    /// <summary>
    /// Documentation text of a plugin class, shown in the documentation panel.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class Documentation : Attribute
    {
        private readonly string name;

        public Documentation(string name) { this.name = name; }

        public string GetName() { return name; }
    }
}
