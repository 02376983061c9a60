using System;
using System.Collections.Generic;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// What the server tells about a device's product: its name, text, picture and selling points.
    /// </summary>
    [Serializable]
    public class ProductInfo
    {
        public BulletPointList BulletPoints { get; set; }

        public string Description { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// A web address until the image cacher replaces it by the cached file's path.
        /// </summary>
        public string ImageSource { get; set; }
    }

    [Serializable]
    public class BulletPointList : List<BulletPoint>
    {
    }

    [Serializable]
    public class BulletPoint
    {
        public string Value { get; set; }
    }
}
