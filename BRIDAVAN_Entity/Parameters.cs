using System;
using System.Xml.Serialization;
using System.IO;

namespace BRIDAVAN_Entity
{
    /// <summary>
    /// Structure content in a parameter file for BRIDAVAN
    /// </summary>
    [XmlRoot("parameters")]
    [Serializable()]
    public class Parameters
    {
        /// <summary>
        /// Path of RINEX file to process
        /// </summary>
        [XmlElement("sbfPath")]
        public String SBFPath { get; set; }
        /// <summary>
        /// Path of output folder
        /// </summary>
        [XmlElement("outPath")]
        public String OutPath { get; set; }
        /// <summary>
        /// File delivered by BRIDAVAN to retain
        /// </summary>
        [XmlElement("filesToRetain")]
        public String FilesToRetain { get; set; }
        /// <summary>
        /// Distance to search base station
        /// </summary>
        [XmlElement("distanceSearch")]
        public Double DistanceSearch { get; set; }
        /// <summary>
        /// Coordinate
        /// </summary>
        [XmlElement("coordinate")]
        public CoordinateParam Coordinate { get; set; }
        /// <summary>
        /// Stations Fixe
        /// </summary>
        [XmlElement("stations")]
        public String Stations { get; set; }
        /// <summary>
        /// Date Début - Temporaire
        /// </summary>
        [XmlElement("startDate")]
        public string TempStartDate { get; set; }
        /// <summary>
        /// Date Fin - Temporaire
        /// </summary>
        [XmlElement("endDate")]
        public string TempEndDate { get; set; }
        /// <summary>
        /// iXGNSS Format
        /// </summary>
        [XmlElement("iXGNSS")]
        public Boolean iXGNSS { get; set; }

        /// <summary>
        /// Deserialized a xml file to obect parameters
        /// </summary>
        /// <typeparam name="T">Obect to deseriazed</typeparam>
        /// <param name="path">Path xml file</param>
        /// <returns>Obect deserialized</returns>
        public static T Deserialize<T>(string path)
        {
            // Parameters itself is never created here; T is chosen by the caller, so this works
            // for any type that XmlSerializer can map.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            try
            {
                // The reader is closed on every path, also when Deserialize throws.
                using (StreamReader reader = new StreamReader(path))
                {
                    T parameters = (T)serializer.Deserialize(reader);
                    reader.Close();
                    return parameters;
                }
            }
            catch (Exception ex)
            {
                // Rethrowing with throw ex replaces the original stack trace with this method, so
                // callers see the failure as coming from here.
                throw ex;
            }
        }
    }
}
