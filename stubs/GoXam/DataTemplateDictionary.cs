// Stand-in for the diagram library's template dictionary: node templates keyed by category.
using System.Windows;

namespace Northwoods.GoXam
{
    /// <summary>
    /// DataTemplates keyed by node category, for Diagram.NodeTemplateDictionary.
    /// </summary>
    public class DataTemplateDictionary : ResourceDictionary
    {
    }
}
