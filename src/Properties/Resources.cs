using System.Drawing;

namespace SCADA.NetCamera.Properties
{
    /// <summary>
    /// Images embedded in the library.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Shown by the camera views before a preview starts; a blank placeholder image.
        /// </summary>
        internal static Bitmap camera => new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("SCADA.NetCamera.Properties.camera.png"));
    }
}
