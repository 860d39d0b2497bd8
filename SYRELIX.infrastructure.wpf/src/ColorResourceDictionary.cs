using System.Windows;

namespace SYRELIX.infrastructure.wpf
{
    /// <summary>
    /// Subclass of ResourceDictionaryBase that holds possible semaphore colors.
    /// Resources can be accessed using their Key, as found in 
    /// Resources/ColorResourceKeys.xaml.
    /// </summary>
    public class ColorResourceDictionary : ResourceDictionaryBase
    {
        /// <summary>
        /// Static constructor: initializes the ResourceDictionary static member.
        /// </summary>
        static ColorResourceDictionary()
        {
            // This replaces the dictionary shared with all ResourceDictionaryBase subclasses, not
            // just this one.
            ResourceDictionary = new ResourceDictionary();
        }

        /// <summary>
        /// Set the dictionary with with the given URI.  The URI should refer to
        /// a ResourceDictionary xaml of type ColorResourceKeys.
        /// xaml.
        /// </summary>
        /// <param name="uri">A URI referring to a ColorResourceKeys xaml.</param>
        public void SetDictionary(System.Uri uri)
        {
            // This affects every instance and every other subclass, because the field is static in
            // the base class.
            ResourceDictionary = new ResourceDictionary() { Source = uri };
        }
    }
}
