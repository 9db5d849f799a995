/*
 * Gives the assembly's embedded resources through a ResourceManager that is created on first use,
 * and reads the MILLE bitmap from them.
 */
using System.Drawing;
using System.Resources;

namespace MilleSSO.Properties
{
    /// <summary>
    /// The project's resources (Resources.resx).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get { return resourceManager ?? (resourceManager = new ResourceManager("MilleSSO.Properties.Resources", typeof(Resources).Assembly)); }
        }

        internal static Bitmap MILLE
        {
            get { return (Bitmap)ResourceManager.GetObject("MILLE"); }
        }
    }
}
