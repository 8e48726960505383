// Stands in for RedemptionLoader, the source file that the Redemption library ships to create its
// objects without COM registration.

namespace Redemption
{
    public static class RedemptionLoader
    {
        // Where the Redemption DLLs lie. The stand-in talks to the Outlook objects directly and
        // loads no DLL; the locations are only kept for callers that set them.
        public static string DllLocation64Bit { get; set; }

        public static string DllLocation32Bit { get; set; }

        public static RDOSession new_RDOSession()
        {
            return new RDOSession();
        }

        public static SafeExplorer new_SafeExplorer()
        {
            return new SafeExplorer();
        }
    }
}
