using System.Xml.Serialization;
using Prinotix.Configuration;

namespace Prinotix.Manager.Forms
{
    public partial struct InterfaceElement
    {
        /// <summary>The asset categories for which this entry is the default "open with" program.</summary>
        [XmlElement]
        public AssetCategory[] DefaultForCategory;
    }
}
