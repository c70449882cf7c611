/*
 * Plain serializable data classes kept in user settings: transducer offsets, the main window's
 * position, size and state, and a list of recently used files with their type, last access time
 * and waypoint, trail and route counts. Every piece of data is a public read-write property, so
 * XML serialization can write and read them back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using GalteZo.Models;

namespace GalteZo.UserSettings
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    public class ApplicationSettings
    {
        public float TransducerOffsetForwardAft { get; set; }
        public float TransducerOffsetPortStarboard { get; set; }
 
    }


    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    public class ApplicationWindowState
    {

        public double X { get; set; }
        public double Y { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public WindowState WindowState { get; set; }

    }


    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    public class RecentFileDetails
    {
        public eFileType FileType { get; set; }
        public string FileName { get; set; }
        public DateTime LastAccessedByThisApp { get; set; }
        public int NumWaypoints { get; set; }
        public int NumTrails { get; set; }
        public int NumRoutes { get; set; }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    [Serializable]
    public class RecentFileList : ICloneable
    {
        private List<RecentFileDetails> _recentFiles = null;

        [System.Xml.Serialization.XmlArrayItem(typeof(RecentFileDetails))]
        public List<RecentFileDetails> RecentFiles
        {
            // Creates the list on first read, so callers and the XML serializer never get null,
            // even after null was assigned.
            get { return _recentFiles ?? (_recentFiles = new List<RecentFileDetails>()); }
            set { _recentFiles = value; }
        }

        public object Clone()
        {
            // The clone has its own list, so adding or removing entries on it leaves this one
            // alone. The RecentFileDetails objects inside are shared, not copied.
            return new RecentFileList { RecentFiles = new List<RecentFileDetails>(RecentFiles) };
        }
    }
}
