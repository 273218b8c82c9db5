// Stand-in for the phone's System.Xml.XmlXapResolver: relative URIs name files of the app's package
// (beside the program).
using System;
using System.IO;

namespace System.Xml
{
    public class XmlXapResolver : XmlResolver
    {
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            return new Uri(Path.Combine(AppContext.BaseDirectory, relativeUri));
        }

        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            return File.OpenRead(absoluteUri.LocalPath);
        }
    }
}
