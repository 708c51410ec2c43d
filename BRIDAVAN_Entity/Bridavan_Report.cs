using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BRIDAVAN_Entity
{
    /// <summary>
    /// Structure pour un coordonnée
    /// </summary>
    public class Coordinate
    {
        /// <summary>
        /// Latitude
        /// Ex : 45.056262850198466
        /// </summary>
        [XmlElement("latitude")]
        public double Latitude { get; set; }
        /// <summary>
        /// Longitude
        /// Ex : 5.8299804997158194
        /// </summary>
        [XmlElement("longitude")]
        public double Longitude { get; set; }
        /// <summary>
        /// Hauteur
        /// Ex : 207.32800000249594
        /// </summary>
        [XmlElement("height")]
        public double Height { get; set; }
        /// <summary>
        /// Système de coordonnée
        /// Ex : WGS84
        /// </summary>
        [XmlAttribute("crf")]
        public string CRF { get; set; }
    }

    /// <summary>
    /// Structure pour un coordonnée
    /// </summary>
    public class CoordinateParam
    {
        /// <summary>
        /// Latitude
        /// Ex : 45.056262850198466
        /// </summary>
        [XmlElement("latitude")]
        public String Latitude { get; set; }
        /// <summary>
        /// Longitude
        /// Ex : 5.8299804997158194
        /// </summary>
        [XmlElement("longitude")]
        public String Longitude { get; set; }
        /// <summary>
        /// Hauteur
        /// Ex : 207.32800000249594
        /// </summary>
        [XmlElement("height")]
        public String Height { get; set; }
        /// <summary>
        /// Système de coordonnée
        /// Ex : WGS84
        /// </summary>
        [XmlAttribute("crf")]
        public string CRF { get; set; }
    }

    /// <summary>
    /// Rapport d'exécution pour BRIDAVAN++
    /// </summary>
    [XmlRoot("bridavanReport")]
    [Serializable()]
    public class Bridavan_Report
    {
        #region Propriétés
        /// <summary>
        /// Base fixe utilisé 
        /// </summary>
        [XmlElement("baseStation")]
        public List<BaseStation> Stations { get; set; }
        /// <summary>
        /// Ephéméride utilisée
        /// </summary>
        [XmlElement("ephemeris")]
        public List<Ephemeris> Ephemeris { get; set; }
        /// <summary>
        /// Clocks utilisée
        /// </summary>
        [XmlElement("clock")]
        public List<Clock> Clock { get; set; }
        /// <summary>
        /// Biais utilisée
        /// </summary>
        [XmlElement("bias")]
        public List<Bias> Bias { get; set; }
        /// <summary>
        /// Log de réalisation
        /// </summary>
        [XmlElement("logs")]
        public String Logs { get; set; }
        #endregion

        /// <summary>
        /// The lists are created here so that a report built in code serializes with empty sections
        /// rather than failing on null; when deserializing, XmlSerializer adds the matching
        /// elements to these lists.
        /// </summary>
        public Bridavan_Report()
        {
            // Each list maps to repeated elements directly under bridavanReport with no wrapper,
            // because XmlElement is used on the list rather than XmlArray.
            this.Stations = new List<BaseStation>();
            this.Ephemeris = new List<Ephemeris>();
            this.Clock = new List<Clock>();
            this.Bias = new List<Bias>();
        }
    }

    /// <summary>
    /// One station entry in the run report; id and Path are public fields and Label is a property,
    /// and all three are written as attributes of the baseStation element.
    /// </summary>
    public class BaseStation
    {
        #region Attribute
        [XmlAttribute(AttributeName = "id")]
        public string id;
        [XmlAttribute(AttributeName = "path")]
        public string Path;
        #endregion

        #region Propriétés
        /// <summary>
        /// Label Fixe
        /// Ex : REUN
        /// </summary>
        [XmlAttribute(AttributeName = "label")]
        public string Label { get; set; }
        /// <summary>
        /// Position de la station
        /// </summary>
        [XmlElement("position")]
        public Coordinate Position { get; set; }
        /// <summary>
        /// Constellation, interval, server and status are kept as raw text, so a missing element
        /// leaves the property null and no value is checked here.
        /// </summary>
        [XmlElement("constellation")]
        public string Constellation { get; set; }
        [XmlElement("interval")]
        public string Interval { get; set; }
        [XmlElement("server")]
        public string Server { get; set; }
        [XmlElement("status")]
        public string Status { get; set; }
        #endregion
    }

    /// <summary>
    /// Ephemeris, Clock and Bias each carry only a path attribute naming a file used by the run.
    /// </summary>
    public class Ephemeris
    {
        #region Attribute
        [XmlAttribute(AttributeName = "path")]
        public string Path;
        #endregion
    }

    public class Clock
    {
        #region Attribute
        [XmlAttribute(AttributeName = "path")]
        public string Path;
        #endregion
    }

    public class Bias
    {
        #region Attribute
        [XmlAttribute(AttributeName = "path")]
        public string Path;
        #endregion
    }
}
