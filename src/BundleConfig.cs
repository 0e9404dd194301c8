using System.Web.Optimization;

namespace GALRANIA.Flight.EmailService.API
{
    /// <summary>
    /// The views carry their styles inline and use no scripts, so no bundle is registered.
    /// </summary>
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
        }
    }
}
