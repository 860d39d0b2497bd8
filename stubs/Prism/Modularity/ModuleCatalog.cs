// Stand-in for Prism 4's module catalogs (Microsoft.Practices.Prism.Modularity), written from the calls of this tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>
    /// The module types the bootstrapper initializes.
    /// </summary>
    public interface IModuleCatalog
    {
        /// <summary>
        /// Gets the module types, in the order they are initialized.
        /// </summary>
        IEnumerable<Type> Modules { get; }

        /// <summary>
        /// Finds the modules; the bootstrapper calls this before it reads Modules.
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// A catalog of module types added in code.
    /// </summary>
    public class ModuleCatalog : IModuleCatalog
    {
        #region ** fields
        private readonly List<Type> _modules = new List<Type>();
        private bool _isLoaded;
        #endregion

        #region ** properties
        public IEnumerable<Type> Modules
        {
            get { return _modules; }
        }
        #endregion

        #region ** methods
        /// <summary>
        /// Adds a module type: a class implementing <see cref="IModule"/>.
        /// </summary>
        public void AddModule(Type moduleType)
        {
            if (moduleType == null) throw new ArgumentNullException(nameof(moduleType));
            if (!typeof(IModule).IsAssignableFrom(moduleType)) throw new ArgumentException(moduleType.FullName + " does not implement IModule.", nameof(moduleType));
            if (!_modules.Contains(moduleType)) _modules.Add(moduleType);
        }

        public void Initialize()
        {
            if (_isLoaded) return;
            InnerLoad();
            _isLoaded = true;
        }

        /// <summary>
        /// Finds further modules; the code-only catalog has none to find.
        /// </summary>
        protected virtual void InnerLoad()
        {
        }
        #endregion
    }

    /// <summary>
    /// A catalog of the modules in the *.dll assemblies of a folder. Assemblies that fail to load
    /// are skipped; without a folder the catalog holds no modules.
    /// </summary>
    public class DirectoryModuleCatalog : ModuleCatalog
    {
        /// <summary>
        /// Gets or sets the folder scanned for module assemblies.
        /// </summary>
        public string ModulePath { get; set; }

        protected override void InnerLoad()
        {
            if (string.IsNullOrEmpty(ModulePath)) return;
            if (!Directory.Exists(ModulePath)) throw new InvalidOperationException("The module folder " + ModulePath + " was not found.");

            foreach (var file in Directory.GetFiles(ModulePath, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                Type[] types;
                try
                {
                    // An assembly already loaded under the same identity is returned as it is, so the
                    // module types share IModule and the other types with the program.
                    types = Assembly.LoadFrom(file).GetExportedTypes();
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is FileNotFoundException
                                          || e is ReflectionTypeLoadException || e is TypeLoadException)
                {
                    continue;
                }
                foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(IModule).IsAssignableFrom(t)))
                {
                    AddModule(type);
                }
            }
        }
    }
}
