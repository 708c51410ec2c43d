using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace BRIDAVAN_Entity
{
    /// <summary>
    /// List of all url to download GPS File and Base station
    /// </summary>
    [XmlRoot("Server")]
    [Serializable()]
    public class Server
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; Urls is left null here, so a
        /// server element without urls gives a null list.
        /// </summary>
        public Server()
        {
        }

        #region Public Attribute
        /// <summary>
        /// Name of station
        /// </summary>
        [XmlElement("name")]
        public String Name { get; set; }

        /// <summary>
        /// Type of server
        /// </summary>
        [XmlElement("type")]
        public String Type { get; set; }

        /// <summary>
        /// Collection of all Url
        /// </summary>
        [XmlArray("urls")]
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Urls { get; set; }
        #endregion
    }

    /// <summary>
    /// List of all url to download GPS Ephemeris
    /// </summary>
    [XmlRoot("ephemeris")]
    [Serializable()]
    public class EphemerisServer
    {
        /// <summary>
        /// Unlike the clock and bias servers, Urls is not created here, so a missing element leaves
        /// it null. With no XmlArray name, the wrapper element is called Urls.
        /// </summary>
        public EphemerisServer()
        {
        }

        #region Public Attribute
        /// <summary>
        /// Collection of all Url with priority
        /// </summary>
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Urls { get; set; }
        #endregion
    }

    /// <summary>
    /// List of all url to download GPS Clock
    /// </summary>
    [XmlRoot("clock")]
    [Serializable()]
    public class ClockServer
    {
        /// <summary>
        /// Creating Urls here means a document without the wrapper still gives an empty list
        /// instead of null.
        /// </summary>
        public ClockServer()
        {
            this.Urls = new List<Url>();
        }

        #region Public Attribute
        /// <summary>
        /// Collection of url with priority
        /// </summary>
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Urls { get; set; }
        #endregion
    }

    /// <summary>
    /// List of all url to download GPS Bias
    /// </summary>
    [XmlRoot("bias")]
    [Serializable()]
    public class BiasServer
    {
        public BiasServer()
        {
            this.Urls = new List<Url>();
        }

        #region Public Attribute
        /// <summary>
        /// Collection of url with priority
        /// </summary>
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Urls { get; set; }
        #endregion
    }

    /// <summary>
    /// List of all url to download GPS broadcast
    /// </summary>
    [XmlRoot("broadcast")]
    [Serializable()]
    public class BroadcastServer
    {
        public BroadcastServer()
        {
            // Glonass and gps addresses sit in separate wrapper elements, glonass and gps, each
            // holding url items.
            this.Glonass_Urls = new List<Url>();
            this.Gps_Urls = new List<Url>();
        }

        #region Public Attribute
        /// <summary>
        /// Collection of url with priority
        /// </summary>
        [XmlArray("glonass")]
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Glonass_Urls { get; set; }
        /// <summary>
        /// Collection of url with priority
        /// </summary>
        [XmlArray("gps")]
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Gps_Urls { get; set; }
        #endregion
    }

    /// <summary>
    /// Collection of all servers
    /// </summary>
    [XmlRoot("serverDatabase")]
    [Serializable()]
    public class ServerCollection
    {
        /// <summary>
        /// Both sub-collections start non-null, so a serverDatabase file missing either section
        /// still gives objects that can be walked.
        /// </summary>
        public ServerCollection()
        {
            this.Station_Server = new StationServer();
            this.Other_Server = new OtherServer();
        }
        #region Public Attribute
        /// <summary>
        /// List of all station server
        /// </summary>
        [XmlElement("stationServer")]
        public StationServer Station_Server { get; set; }

        /// <summary>
        /// List of all url to download Gps File : Ephemeris, clock, bias
        /// </summary>
        [XmlElement("otherServer")]
        public OtherServer Other_Server { get; set; }

        /// <summary>
        /// Convert File xml to object 
        /// </summary>
        /// <typeparam name="T">Collection bridavan_server</typeparam>
        /// <param name="path">File Path</param>
        /// <returns>List Of Server</returns>
        public static T DeserializeServer<T>(string path)
        {
            // This repeats the same read-and-close pattern as Parameters.Deserialize, including
            // the rethrow that loses the stack trace.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    T bridavanServer = (T)serializer.Deserialize(reader);
                    reader.Close();
                    return bridavanServer;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }

    /// <summary>
    /// List of all server station
    /// </summary>
    public class StationServer
    {
        /// <summary>
        /// Servers appear as repeated server elements directly under stationServer, with no
        /// urls-style wrapper.
        /// </summary>
        public StationServer()
        {
            this.List_Server = new List<Server>();
        }
        /// <summary>
        /// Server station List
        /// </summary>
        [XmlElement("server")]
        public List<Server> List_Server { get; set; }
    }

    /// <summary>
    /// List of all server to download GPS information
    /// </summary>
    public class OtherServer
    {
        /// <summary>
        /// Each list is read from a named wrapper: ephemeris, clock or bias, each containing url
        /// items. Broadcast is a nested object rather than a list.
        /// </summary>
        public OtherServer()
        {
            this.Ephemeris_Urls = new List<Url>();
            this.Clock_Urls = new List<Url>();
            this.Bias_Urls = new List<Url>();
            this.BroadcastServers = new BroadcastServer();
        }

        /// <summary>
        /// Ephéméride Server List
        /// </summary>
        [XmlArray("ephemeris")]
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Ephemeris_Urls { get; set; }
        /// <summary>
        /// Clock Server List
        /// </summary>
        [XmlArray("clock")]
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Clock_Urls { get; set; }
        /// <summary>
        /// Bias Server List
        /// </summary>
        [XmlArray("bias")]
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Bias_Urls { get; set; }
        /// <summary>
        /// Broadcast Server List
        /// </summary>
        [XmlElement("broadcast")]
        public BroadcastServer BroadcastServers { get; set; }
    }

    /// <summary>
    /// List of ur group by constellation
    /// </summary>
    public class Urls
    {
        /// <summary>
        /// This has the same shape as BroadcastServer but no XmlRoot, so it can only be used as a
        /// nested element.
        /// </summary>
        public Urls()
        {
            this.Glonass_Urls = new List<Url>();
            this.Gps_Urls = new List<Url>();
        }
        /// <summary>
        /// List of broadcast for Glonass
        /// </summary>
        [XmlArray("glonass")]
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Glonass_Urls { get; set; }
        /// <summary>
        /// List of broadcast for Gps
        /// </summary>
        [XmlArray("gps")]
        [XmlArrayItem("url", typeof(Url))]
        public List<Url> Gps_Urls { get; set; }
    }

    //ATTRIBUTE

    /// <summary>
    /// Url structur
    /// </summary>
    public class Url
    {
        /// <summary>
        /// Priority
        /// </summary>
        [XmlAttribute(AttributeName = "priority")]
        public string Priority;
        /// <summary>
        /// Format
        /// </summary>
        [XmlAttribute(AttributeName = "format")]
        public string Format;
        /// <summary>
        /// Value
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public string Value;
        /// <summary>
        /// Extension
        /// </summary>
        [XmlAttribute(AttributeName = "extension")]
        public string Extension;
    }

    /// <summary>
    /// Kind of file an url of otherServer serves
    /// </summary>
    public enum UrlType
    {
        GPS,
        Glonass,
        Ephe,
        Clk,
        Bias
    }

    /// <summary>
    /// Structure d'une station de 
    /// </summary>
    public class Station
    {
        /// <summary>
        /// SpotName has no Xml attribute but is a public read/write property, so XmlSerializer
        /// still writes and reads it as an element named SpotName.
        /// </summary>
        private string m_SpotName;
        /// <summary>
        /// Id de la base
        /// Ex : REUN
        /// </summary>
        [XmlElement("id")]
        public String id { get; set; }
        /// <summary>
        /// Label de la base
        /// Ex : SPOT06531 32
        /// </summary>
        [XmlElement("label")]
        public String Label { get; set; }
        /// <summary>
        /// Position latlong de la base (si mfixe) ou de l'antenne (si mxmobile)
        /// </summary>
        [XmlElement("position")]
        public Coordinate Position { get; set; }
        /// <summary>                  
        /// Constellation concernées par la station (au moins une valeur min) 
        /// Ex : TRC, GPS, GLN, GAL, BDS, QZS
        /// </summary>
        [XmlElement("constellation")]
        public String Constellation { get; set; }
        /// <summary>
        /// Intervalle
        /// </summary>
        [XmlElement("interval")]
        public String Interval { get; set; }
        /// <summary>
        /// Nom du serveur
        /// </summary>
        [XmlElement("server")]
        public String ServerName { get; set; }
        /// <summary>
        /// Cheminement vers le nom du fichier GDTCC
        /// </summary>
        public string SpotName {
            get { return m_SpotName; }
            set { m_SpotName = value; }
        }
        /// <summary>
        /// IsActive has no Xml attribute either, so it is written as an IsActive element, and a
        /// missing element leaves it false.
        /// </summary>
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// Structure d'une station de 
    /// </summary>
    [XmlRoot("stationDatabase")]
    [Serializable()]
    public class StationCollection
    {
        /// <summary>
        /// Stations are repeated baseStation elements under stationDatabase; the list starts empty
        /// so a file with no stations gives zero entries, not null.
        /// </summary>
        public StationCollection()
        {
            this.List_Station = new List<Station>();
        }

        /// <summary>
        /// Liste des stations référentes
        /// </summary>
        [XmlElement("baseStation")]
        public List<Station> List_Station { get; set; }

        /// <summary>
        /// Last version XML
        /// </summary>
        [XmlElement("last-version")]
        public string XmlVersion { get; set; }


        /// <summary>
        /// Deserialize une station XML
        /// </summary>
        /// <typeparam name="T">Type a déserializé</typeparam>
        /// <param name="path">Chemmin du fichier xml</param>
        /// <returns></returns>
        public static T Deserialize<T>(string path)
        {
            // As with the other loaders, throw ex resets the stack trace.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    T station = (T)serializer.Deserialize(reader);
                    reader.Close();
                    return station;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or malformed XML, reaches the caller as the
                // same exception object rethrown.
                throw ex;
            }
        }
    }
}
