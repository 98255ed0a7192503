// Stand-in for the diagram library's XAML namespace mapping: the go: prefix reaches the diagram
// types and the spot type.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.nwoods.com/GoXam", "Northwoods.GoXam")]
[assembly: XmlnsDefinition("http://schemas.nwoods.com/GoXam", "Northwoods.GoXam.Layout")]
