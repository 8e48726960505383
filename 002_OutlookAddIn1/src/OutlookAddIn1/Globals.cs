using System.Runtime.CompilerServices;
using Microsoft.Office.Tools.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn1 {
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "14.0.0.0")]
    internal sealed partial class Globals {
        
        #region Friend Fields
        
        static private global::Microsoft.Office.Tools.Outlook.Factory _factory;
        
        static private ThisFormRegionCollection _ThisFormRegionCollection;
        
        #endregion

        #region Private Constructors
        private Globals() {
        }

        #endregion

        #region Friend Properties
        internal static global::OutlookAddIn1.CaldeDor CaldeDor {
            get {
                return _CaldeDor;
            }
            set {
                if ((_CaldeDor == null)) {
                    _CaldeDor = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }

        internal static global::Microsoft.Office.Tools.Outlook.Factory Factory {
            get {
                return _factory;
            }
            set {
                if ((_factory == null)) {
                    _factory = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }

        internal static ThisRibbonCollection Ribbons {
            get {
                if ((_ThisRibbonCollection == null)) {
                    _ThisRibbonCollection = new ThisRibbonCollection(((global::Microsoft.Office.Tools.Factory)(_factory)).GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }

        internal static ThisFormRegionCollection FormRegions {
            get {
                if ((_ThisFormRegionCollection == null)) {
                    _ThisFormRegionCollection = new ThisFormRegionCollection(CaldeDor.GetFormRegions());
                }
                return _ThisFormRegionCollection;
            }
        }
        #endregion
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase {
        
        public ThisFormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list) : 
                base(list) {
        }
        
        internal WindowFormRegionCollection this[Outlook.Explorer explorer] {
            get {
                return ((WindowFormRegionCollection)(Globals.CaldeDor.GetFormRegions(explorer, typeof(WindowFormRegionCollection))));
            }
        }
        
        internal WindowFormRegionCollection this[Outlook.Inspector inspector] {
            get {
                return ((WindowFormRegionCollection)(Globals.CaldeDor.GetFormRegions(inspector, typeof(WindowFormRegionCollection))));
            }
        }
    }
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class WindowFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase {
        
        public WindowFormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list) : 
                base(list) {
        }
    }
}
