// Stands in for the factory interfaces of the Visual Studio Tools for Office runtime
// (Microsoft.Office.Tools.Factory, Microsoft.Office.Tools.Outlook.Factory), which the runtime
// hands to an add-in's constructor.

namespace Microsoft.Office.Tools
{
    public interface Factory
    {
        Microsoft.Office.Tools.Ribbon.RibbonFactory GetRibbonFactory();
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public interface Factory : Microsoft.Office.Tools.Factory
    {
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Creates the ribbon objects of an add-in; the add-in gets it from its Factory.
    /// </summary>
    public sealed class RibbonFactory
    {
    }

    /// <summary>
    /// Base of the generated ThisRibbonCollection, which lists an add-in's designer ribbons.
    /// </summary>
    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
            if (factory == null)
            {
                throw new System.ArgumentNullException(nameof(factory));
            }
        }
    }
}
