using System;
using System.Windows;
using System.Windows.Markup;

namespace SYRELIX.infrastructure.wpf
{
    /// <summary>
    /// Stores a ResourceDictionary object, and supplies its contents when
    /// this is used in an xaml file.  Derived classes should initialize the
    /// static ResourceDictionary member or implement their own
    /// ProvideValue function.
    /// </summary>
    public abstract class ResourceDictionaryBase : MarkupExtension
    {
        /// <summary>
        /// This static field belongs to the base class, so every derived type shares it. Whichever
        /// subclass assigns it last supplies every lookup.
        /// </summary>
        protected static ResourceDictionary ResourceDictionary;

        /// <summary>
        /// Key for the object held within the ResourceDictionary that should be
        /// returned by this extension.
        /// </summary>
        public string ResourceKey { get; set; }

        /// <summary>
        /// Provides an object from the ResourceDictionary object, using ResourceKey
        /// as the key. To be consumed when this class is being used as an xaml
        /// markup extension.
        /// </summary>
        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            if (ResourceDictionary == null)
            {
                throw new ArgumentNullException("ResourceDictionary");
            }

            // A key that is not in the dictionary yields null rather than an exception.
            return ResourceDictionary[ResourceKey];
        }
    }
}
