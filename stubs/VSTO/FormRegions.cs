// Stands in for the Outlook form-region types of the Visual Studio Tools for Office runtime
// (Microsoft.Office.Tools.Outlook.IFormRegion and FormRegionCollectionBase).

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>
    /// A form region shown in an Outlook window.
    /// </summary>
    public interface IFormRegion
    {
    }

    /// <summary>
    /// Base of the generated form-region collections: a read-only list of form regions.
    /// </summary>
    public class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list)
            : base(list)
        {
        }
    }
}
