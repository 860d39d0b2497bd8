// Stand-in for the XAML namespace of System.Windows.Interactivity (xmlns:i="http://schemas.microsoft.com/expression/2010/interactivity").
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
