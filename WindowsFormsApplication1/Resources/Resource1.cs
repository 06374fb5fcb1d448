namespace WindowsFormsApplication1.Resources
{
    using System.Resources;

    /// <summary>
    /// The program's images (Resource1.resx beside this file): channel icons "_1".."_71" and
    /// "自定义", the fader knob "小推子绿色", and the tab headers "按下凹"/"弹起" + tab text.
    /// </summary>
    internal static class Resource1
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("WindowsFormsApplication1.Resources.Resource1", typeof(Resource1).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
