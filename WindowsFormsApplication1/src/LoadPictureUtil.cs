/*
 * Looks up named images in the project resources for the resource culture.
 */
using System.Drawing;

namespace WindowsFormsApplication1
{
    public class LoadPictureUtil
    {
        public static Bitmap GetResourceBitmap(string imageName)
        {
            object img = Properties.Resources.ResourceManager.GetObject(imageName, Properties.Resources.Culture);
            // Null when no resource has that name; a resource that is not an image makes the cast
            // throw.
            return (Bitmap)img;
        }

        public static Image GetResourceImage(string imageName)
        {
            object img = Properties.Resources.ResourceManager.GetObject(imageName, Properties.Resources.Culture);
            return (Image)img;
        }
    }
}
