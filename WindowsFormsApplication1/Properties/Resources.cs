/*
 * Wraps the resource set named after this class; the manager is created on the first read of
 * ResourceManager and reused after that, and Culture stays null unless a caller sets it.
 */
namespace WindowsFormsApplication1.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The project's resources (Resources.resx beside this file), read by LoadPictureUtil.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    // The base name must match the embedded resource's namespace-qualified name,
                    // or lookups fail.
                    resourceMan = new ResourceManager("WindowsFormsApplication1.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }
    }
}
