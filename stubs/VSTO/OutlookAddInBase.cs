// Stands in for Microsoft.Office.Tools.Outlook.OutlookAddInBase of the Visual Studio Tools for
// Office runtime: the base class of an Outlook add-in's generated part (its Designer file).

using System;
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Outlook
{
    public class OutlookAddInBase
    {
        private readonly IServiceProvider serviceProvider;

        public OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>
        /// Gets a host object (the Outlook Application) from the services the host gave the add-in.
        /// </summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            object item = serviceProvider.GetService(type);
            if (item == null)
            {
                throw new InvalidOperationException("The host provides no " + type.FullName + " for '" + primaryCookie + "'.");
            }
            return (T)item;
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        /// <summary>
        /// Raises Startup; the generated FinishInitialization calls it.
        /// </summary>
        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the object that gives the host the ribbon XML and callbacks (an IRibbonExtensibility).
        /// </summary>
        protected virtual object CreateRibbonExtensibilityObject()
        {
            return null;
        }

        /// <summary>
        /// The Outlook stand-in shows no form regions, so the add-in has none to list.
        /// </summary>
        public IList<IFormRegion> GetFormRegions()
        {
            return new List<IFormRegion>().AsReadOnly();
        }

        /// <summary>
        /// Creates the collection of type <paramref name="type"/> (constructor taking an
        /// IList of IFormRegion) holding the form regions shown in the given Explorer or Inspector.
        /// </summary>
        public object GetFormRegions(object window, Type type)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }
            return Activator.CreateInstance(type, GetFormRegions());
        }

        // Called by AddInLoader, which does the runtime's part.
        internal void Start()
        {
            Initialize();
            FinishInitialization();
        }

        internal void Stop()
        {
            OnShutdown();
        }

        internal object GetRibbonExtensibility()
        {
            return CreateRibbonExtensibilityObject();
        }
    }
}
