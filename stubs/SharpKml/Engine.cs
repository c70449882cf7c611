// Stand-in for SharpKml.Engine (KmlFile, KmzFile, Flatten): loading and saving KML documents and KMZ archives.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SharpKml.Base;
using SharpKml.Dom;

namespace SharpKml.Engine
{
    public class KmlFile
    {
        private KmlFile(Element root) { Root = root; }

        public Element Root { get; }

        /// <summary>Wraps a DOM tree; duplicate ids are not checked, so the flag has no effect.</summary>
        public static KmlFile Create(Element root, bool duplicates) => new KmlFile(root);

        /// <summary>Only elements in a KML namespace are read; Root is null for any other root.</summary>
        public static KmlFile Load(Stream stream) =>
            new KmlFile(new KmlReadContext(true).Parse(XDocument.Load(stream).Root));

        /// <summary>Writes UTF-8 XML with the KML 2.2 namespace; nothing is written for a null root.</summary>
        public void Save(Stream stream)
        {
            if (Root == null) return;
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false }))
                new XDocument(Root.ToXml()).Save(writer);
        }
    }

    /// <summary>A KMZ archive: a zip holding doc.kml and the files it refers to.</summary>
    public class KmzFile
    {
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private KmlFile _kml;

        private KmzFile() { }

        public static KmzFile Create(KmlFile kml) => new KmzFile { _kml = kml };

        /// <summary>Reads every entry of the zip into memory.</summary>
        public static KmzFile Open(Stream stream)
        {
            var kmz = new KmzFile();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    using (var data = new MemoryStream())
                    using (Stream entryStream = entry.Open())
                    {
                        entryStream.CopyTo(data);
                        kmz._files[entry.FullName] = data.ToArray();
                    }
                }
            }
            return kmz;
        }

        public void AddFile(string path, byte[] data) => _files[path] = data;

        /// <summary>The document of a created archive, else the first .kml entry; null when there is none.</summary>
        public KmlFile GetDefaultKmlFile()
        {
            if (_kml != null) return _kml;
            string name = _files.Keys.FirstOrDefault(k => k.EndsWith(".kml", StringComparison.OrdinalIgnoreCase));
            return name == null ? null : KmlFile.Load(new MemoryStream(_files[name]));
        }

        public void Save(Stream stream)
        {
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                if (_kml != null)
                    using (Stream entry = zip.CreateEntry("doc.kml").Open())
                        _kml.Save(entry);
                foreach (KeyValuePair<string, byte[]> file in _files)
                    using (Stream entry = zip.CreateEntry(file.Key).Open())
                        entry.Write(file.Value, 0, file.Value.Length);
            }
        }
    }

    public static class ElementExtensions
    {
        /// <summary>The element itself followed by all its descendants, depth first in document order.</summary>
        public static IEnumerable<Element> Flatten(this Element element)
        {
            yield return element;
            foreach (Element child in element.Children)
                foreach (Element descendant in child.Flatten())
                    yield return descendant;
        }
    }
}
