// Stand-in for the XAML namespace of Prism 4 (xmlns:prism="http://www.codeplex.com/prism"), written from the calls of this tree.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.codeplex.com/prism", "Microsoft.Practices.Prism.Regions")]
