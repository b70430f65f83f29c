namespace Startup.Properties
{
    /// <summary>
    /// Strongly typed access to Properties\Resources.resx: the edition picker's images (blank
    /// placeholders of the pictures, which are not in the repository).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Startup.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap ecommerce => (global::System.Drawing.Bitmap)ResourceManager.GetObject("ecommerce");

        internal static global::System.Drawing.Bitmap professional => (global::System.Drawing.Bitmap)ResourceManager.GetObject("professional");
    }
}
