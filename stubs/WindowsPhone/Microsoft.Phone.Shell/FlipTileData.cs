// Stand-in for the phone's Microsoft.Phone.Shell.FlipTileData, also made from a tile notification's XML.
using System;
using System.Xml.Linq;

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// Derives from StandardTileData here; the phone's FlipTileData derives from ShellTileData and
    /// has Count, BackContent and WideBackContent properties.
    /// </summary>
    public class FlipTileData : StandardTileData
    {
        public FlipTileData()
        {
        }

        /// <summary>Each element of the notification's Tile sets the property of its name, or clears it (Action="Clear").</summary>
        public FlipTileData(string xmlContent)
        {
            foreach (XElement element in XDocument.Parse(xmlContent).Root.Elements())
            {
                foreach (XElement property in element.Elements())
                {
                    string name = property.Name.LocalName;
                    if ((string)property.Attribute("Action") == "Clear")
                    {
                        this.Values[name] = null;
                    }
                    else
                    {
                        this.Values[name] = name.EndsWith("Image") ? (object)new Uri(property.Value, UriKind.RelativeOrAbsolute) : property.Value;
                    }
                }
            }
        }

        public Uri SmallBackgroundImage
        {
            get { return this.Get<Uri>("SmallBackgroundImage"); }
            set { this.Set("SmallBackgroundImage", value); }
        }

        public Uri WideBackgroundImage
        {
            get { return this.Get<Uri>("WideBackgroundImage"); }
            set { this.Set("WideBackgroundImage", value); }
        }

        public Uri WideBackBackgroundImage
        {
            get { return this.Get<Uri>("WideBackBackgroundImage"); }
            set { this.Set("WideBackBackgroundImage", value); }
        }
    }
}
