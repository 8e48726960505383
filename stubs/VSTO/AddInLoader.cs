// Stands in for the part of the Visual Studio Tools for Office runtime that loads an Outlook
// add-in: it creates the add-in class with a Factory and the host's services, runs its startup,
// asks it for its ribbon and shuts it down.

using System;
using System.Reflection;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    public static class AddInLoader
    {
        /// <summary>
        /// Loads the add-in type <paramref name="typeName"/> from the assembly at
        /// <paramref name="assemblyPath"/>, constructs it and runs its startup.
        /// </summary>
        public static object Load(object outlookApplication, string assemblyPath, string typeName)
        {
            if (outlookApplication == null)
            {
                throw new ArgumentNullException(nameof(outlookApplication));
            }
            Type type = Assembly.LoadFrom(assemblyPath).GetType(typeName, true);
            var addIn = (OutlookAddInBase)Activator.CreateInstance(type, new AddInFactory(), new HostServices(outlookApplication));
            addIn.Start();
            return addIn;
        }

        /// <summary>
        /// Returns the add-in's IRibbonExtensibility object (or null when it has none).
        /// </summary>
        public static object GetRibbonExtensibility(object addIn)
        {
            return ((OutlookAddInBase)addIn).GetRibbonExtensibility();
        }

        public static void Unload(object addIn)
        {
            ((OutlookAddInBase)addIn).Stop();
        }

        private sealed class AddInFactory : Microsoft.Office.Tools.Outlook.Factory
        {
            private readonly RibbonFactory ribbonFactory = new RibbonFactory();

            public RibbonFactory GetRibbonFactory()
            {
                return ribbonFactory;
            }
        }

        // Gives the add-in the host's Application for any type it implements.
        private sealed class HostServices : IServiceProvider
        {
            private readonly object application;

            public HostServices(object application)
            {
                this.application = application;
            }

            public object GetService(Type serviceType)
            {
                return serviceType.IsInstanceOfType(application) ? application : null;
            }
        }
    }
}
