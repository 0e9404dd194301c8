// Stand-in for Microsoft.AspNet.Web.Optimization (not served): only the bundle table that
// BundleConfig registers into. The views use no bundles, so it holds nothing.
namespace System.Web.Optimization
{
    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }

    public class BundleCollection
    {
    }
}
