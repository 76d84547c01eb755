namespace AT_D39SIII_UPDATE.Properties {
    /// <summary>
    ///   リソースを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("AT_D39SIII_UPDATE.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap Image {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Image")));
            }
        }
    }
}
