/*
 * Turns an XML parameter file into downloaded, decompressed and converted GNSS station data, plus
 * one or two XML reports. Main deserializes the parameters and checks them, then loads the station
 * and server databases. It then picks stations in one of three modes: from a track in an SBF or
 * position file, from a radius around a coordinate, or from an explicit list of ids. The chosen
 * stations drive a fixed chain: download, decompress, clean up, check with teqc, convert to SBF
 * and, in iXGNSS mode, convert further. Each step reads lists and report entries filled by the
 * step before it, so the order in Main must be kept.
 */
using BRIDAVAN_Entity;
using Zalvalio;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Tools;

namespace BRIDAVAN_CMD
{
    internal class Program
    {
        private const string RinexFolder = @"Rinex\";
        private const string ASCFolder = @"ASC\";
        private const string SBFFolder = @"SBF\";
        /// <summary>
        /// Latitude margin per unit of DistanceSearch, in degrees; with the default DistanceSearch
        /// of 20 the window reaches 20 × 0.009009009 ≈ 0.18 degrees beyond the track.
        /// </summary>
        private const double DeltaLat = 0.009009009;
        private const string ixgnssFolder = @"iXGNSS\";
        /// <summary>
        /// UncompressFile fills these five lists by file name; CreateSBF and CreateiXGNSS read them
        /// later, and CreateiXGNSS rewrites the Name of product entries to point at their copies.
        /// </summary>
        private List<Item_Info> RinexFiles = new List<Item_Info>();
        private List<Item_Info> ClkFiles = new List<Item_Info>();
        private List<Item_Info> BiasFiles = new List<Item_Info>();
        private List<Item_Info> EpheFiles = new List<Item_Info>();
        private List<Item_Info> BrdcFiles = new List<Item_Info>();

        /// <summary>
        /// Shared by both reports: station entries are added during mode selection, their Status
        /// and Path are set by CreateSBF and then overwritten by CreateiXGNSS, so the second report
        /// holds the later values.
        /// </summary>
        private Bridavan_Report Report = new Bridavan_Report();

        /// <summary>
        /// Created only in DownloadData; UncompressFile and DeleteFiles read its StationsDownloaded
        /// list, so both must run after the download.
        /// </summary>
        private Download CDownload;
        /// <summary>
        /// Set from the parameters in Position and Station modes, and through ref arguments from
        /// the track file in Survey mode.
        /// </summary>
        private DateTime StartDate;
        private DateTime EndDate;
        /// <summary>
        /// Turned on by CheckParameters from FilesToRetain; DownloadData ORs each with the iXGNSS
        /// flag.
        /// </summary>
        private bool AddClk = false;
        private bool AddBias = false;
        private bool AddEphe = false;
        /// <summary>
        /// Starts true and only ever goes to false: CheckXML, XmlValidationError and the catch in
        /// InitApplication each clear it, and InitApplication returns it.
        /// </summary>
        private bool Result_Init = true;

        /// <summary>
        /// Holds the reason CheckParameters failed; Main logs it when CheckParameters returns
        /// false.
        /// </summary>
        private static string message = "";
        /// <summary>
        /// Folder handed to bin2asc in Survey mode; Main derives it from OutPath after validation.
        /// </summary>
        private static string PathFolder = "";
        private static Parameters MyParameters;
        private static StationCollection ListStation = new StationCollection();
        private static ServerCollection ListServer = new ServerCollection();
        private static List<Coordinate> ListCoordinate = new List<Coordinate>();
        /// <summary>
        /// Filled by whichever mode runs; Main starts the processing chain only if it is non-empty.
        /// </summary>
        private static List<Station> Station_Detected = new List<Station>();

        static void Main(string[] args)
        {
            Program prog = new Program();
            try
            {
                // Log files go to a Log folder beside the executable.
                Logger.SetLogFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Log", "BRIDAVAN_CMD_");
                Log_CMD.FormatLogger(MessageCode.USR, "BRIDAVAN CMD started");
                if (args.Length > 0)
                {
                    // Every argument is joined with no separator, so a path split across arguments
                    // at a space loses that space: "C:\my" and "params.xml" become
                    // "C:\myparams.xml".
                    MyParameters = Parameters.Deserialize<Parameters>(prog.InitArgs(args).Trim());
                    if (prog.CheckParameters())
                    {
                        // CheckParameters has already ensured a trailing backslash, so Split ends
                        // with an empty element that the loop drops: "C:\out\" gives "C:", "out",
                        // "" and rebuilds "C:\out\". PathFolder therefore equals OutPath.
                        string[] path = MyParameters.OutPath.Split('\\');
                        var folder = "";
                        for (int i = 0; i < path.Length - 1; i++)
                        {
                            folder += path[i] + "\\";
                        }
                        PathFolder = folder;

                        if (MyParameters.iXGNSS)
                        {
                            Log_CMD.FormatLogger(MessageCode.USR, "iXGNSS mode activated");
                        }

                        Log_CMD.FormatLogger(MessageCode.USR, "Loading Database");
                        if (prog.InitApplication())
                        {
                            Log_CMD.FormatLogger(MessageCode.OK, "Database loaded");

                            //Definir le mode
                            if (MyParameters.SBFPath != null)
                            {
                                Log_CMD.FormatLogger(MessageCode.USR, "Survey mode");
                                prog.SurveyMode();
                            }
                            else if (MyParameters.Coordinate != null)
                            {
                                Log_CMD.FormatLogger(MessageCode.USR, "Position mode");
                                prog.CoordinateMode();
                            }
                            else if (MyParameters.Stations != null)
                            {
                                Log_CMD.FormatLogger(MessageCode.USR, "Station mode");
                                prog.StationsMode();
                            }

                            // If a station is found
                            if (Station_Detected.Count > 0)
                            {
                                // Steps depend on each other: DownloadData creates CDownload,
                                // UncompressFile fills the file lists, DeleteFiles then removes
                                // the downloaded archives and the Hatanaka inputs, and CreateSBF
                                // writes the SBF files that CreateiXGNSS converts.
                                prog.DownloadData();
                                prog.UncompressFile();
                                prog.DeleteFiles(MyParameters.OutPath);
                                prog.Check_RinexFile();
                                prog.CreateSBF();
                                prog.CreateReport("bridavanReport.xml");
                                // The second report is written after CreateiXGNSS has replaced
                                // station statuses and paths and added product paths, so it
                                // differs from the first.
                                if (MyParameters.iXGNSS)
                                {
                                    prog.CreateiXGNSS();
                                    prog.CreateReport("bridavanReport_iXGNSS.xml");
                                }

                                Log_CMD.FormatLogger(MessageCode.USR, "Process completed successfully");
                            }
                            else
                            {
                                Log_CMD.FormatLogger(MessageCode.ERR, "No Station detected");
                            }
                        }
                        else
                        {
                            Log_CMD.FormatLogger(MessageCode.ERR, "Error loading databases");
                        }
                    }
                    else
                        Log_CMD.FormatLogger(MessageCode.ERR, message);
                }
                else
                {
                    Log_CMD.FormatLogger(MessageCode.ERR, "BRIDAVAN_CMD + path of the xml configuration file ex: BRIDAVAN_CMD.exe c:\\parameters.xml");
                }
            }
            catch (Exception ex)
            {
                // Any exception that reaches here ends the run after it is printed and logged; no
                // later step is attempted.
                Console.WriteLine(ex.Message);
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Concatenates the arguments in order; with no arguments the result is empty, but Main
        /// only calls this when at least one is present.
        /// </summary>
        private string InitArgs(string[] args)
        {
            var result = "";
            foreach (var item in args)
            {
                result += item;
            }
            return result;
        }

        private bool CheckDongle()
        {
            return true;
        }

        /// <summary>
        /// Both databases are validated against their schemas first, but loading still goes ahead
        /// after a validation error; the returned flag then reports that failure.
        /// </summary>
        private bool InitApplication()
        {
            try
            {
                Log_CMD.FormatLogger(MessageCode.USR, "Quality Checking database");
                // The four app settings name paths that BuildPath resolves relative to the
                // executable folder.
                CheckXML(BuildPath(ConfigurationManager.AppSettings["Stations"]), BuildPath(ConfigurationManager.AppSettings["xsdStations"]));
                CheckXML(BuildPath(ConfigurationManager.AppSettings["Servers"]), BuildPath(ConfigurationManager.AppSettings["xsdServers"]));

                Log_CMD.FormatLogger(MessageCode.USR, "Loading Database");
                // A deserialization exception is caught below and turns the result false without
                // rethrowing.
                ListStation = StationCollection.Deserialize<StationCollection>(BuildPath(ConfigurationManager.AppSettings["Stations"]));
                ListServer = ServerCollection.DeserializeServer<ServerCollection>(BuildPath(ConfigurationManager.AppSettings["Servers"]));
            }
            catch (Exception ex)
            {
                Log_CMD.FormatLogger(MessageCode.ERR, "Error loading databases");
                Logger.Log(ex);
                Result_Init = false;
            }

            return Result_Init;
        }

        /// <summary>
        /// Reading the whole document drives schema validation; each schema error is sent to
        /// XmlValidationError instead of throwing, while a missing file or malformed XML throws and
        /// is caught here.
        /// </summary>
        private void CheckXML(string xmlPath, string schemaPath)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.Add(null, schemaPath);
                settings.ValidationType = ValidationType.Schema;
                settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(XmlValidationError);
                // The empty loop body is intended: validation happens as a side effect of each
                // Read.
                using (XmlReader vr = XmlReader.Create(xmlPath, settings))
                    while (vr.Read()) ;
            }
            catch (Exception ex)
            {
                Result_Init = false;
                Log_CMD.FormatLogger(MessageCode.ERR, "Error in the xml, could you check :" + ex.Message);
            }
        }

        /// <summary>
        /// Runs once per schema error, so a file with several errors logs several messages and
        /// clears Result_Init each time.
        /// </summary>
        public void XmlValidationError(object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            Log_CMD.FormatLogger(MessageCode.ERR, args.Message);
            Logger.Error(args.Message);
            Result_Init = false;
        }

        /// <summary>
        /// Check if the parameters are good
        /// </summary>
        /// <returns>true is OK</returns>
        private bool CheckParameters()
        {
            // A null OutPath also fails here, because Directory.Exists returns false for null.
            if (MyParameters.OutPath == string.Empty || !Directory.Exists(MyParameters.OutPath))
            {
                message = "OutPath parameters are mandatory and the path must exist";
                return false;
            }
            // Later code builds paths by plain concatenation, such as OutPath + "Rinex\", so the
            // trailing backslash is required.
            if (MyParameters.OutPath[MyParameters.OutPath.Length - 1] != '\\')
            {
                MyParameters.OutPath += "\\";
            }
            // Rejects any pair of the three modes being set together; with none set, the check
            // further down rejects the parameters.
            if ((MyParameters.Coordinate != null && MyParameters.SBFPath != null) || (MyParameters.Coordinate != null && MyParameters.Stations != null) || (MyParameters.SBFPath != null && MyParameters.Stations != null))
            {
                message = "Please choose one mode";
                return false;
            }
            // Dates are needed only in Position and Station modes; Survey mode reads them from the
            // track file instead.
            if (MyParameters.Coordinate != null || MyParameters.Stations != null)
            {
                try
                {
                    // Convert.ToDateTime uses the current culture, and any parse failure is caught
                    // below and reported as a date format error.
                    if (MyParameters.TempStartDate != null && MyParameters.TempEndDate != null)
                    {
                        StartDate = Convert.ToDateTime(MyParameters.TempStartDate);
                        EndDate = Convert.ToDateTime(MyParameters.TempEndDate);
                    }
                    else
                    {
                        message = "Error, please define the StartDate and EndDate";
                        return false;
                    }
                }
                catch
                {
                    message = "Error in  date format of StartDate or EndDate";
                    return false;
                }
            }
            if (MyParameters.Coordinate == null && MyParameters.Stations == null && MyParameters.SBFPath == null)
            {
                message = "Please define a mode (Survey, Position or Stations). Please refer to the user manual to complete the xml file";
                return false;
            }
            // Tokens are separated by ';', trimmed and compared case-insensitively; "SP3; clk"
            // sets AddEphe and AddClk, and unknown tokens are ignored.
            if (MyParameters.FilesToRetain != null)
            {
                if (MyParameters.FilesToRetain.Contains(";"))
                {
                    var fileType = MyParameters.FilesToRetain.Split(';');

                    for (int i = 0; i < fileType.Length; i++)
                    {
                        if (fileType[i].ToLower().Trim() == "sp3")
                        {
                            AddEphe = true;
                        }
                        if (fileType[i].ToLower().Trim() == "clk")
                        {
                            AddClk = true;
                        }
                        if (fileType[i].ToLower().Trim() == "bias")
                        {
                            AddBias = true;
                        }
                    }
                }
                else
                {
                    if (MyParameters.FilesToRetain.ToLower().Trim() == "sp3")
                    {
                        AddEphe = true;
                    }
                    if (MyParameters.FilesToRetain.ToLower().Trim() == "clk")
                    {
                        AddClk = true;
                    }
                    if (MyParameters.FilesToRetain.ToLower().Trim() == "bias")
                    {
                        AddBias = true;
                    }
                }
            }
            // Zero means the value was not given; 20 is used in kilometres, since CoordinateMode
            // compares it × 1000 with a distance in metres.
            if (MyParameters.DistanceSearch == 0)
                MyParameters.DistanceSearch = 20;

            return true;
        }

        /// <summary>
        /// Mode to process an existing SBF File
        /// </summary>
        private void SurveyMode()
        {
            // Without iXGNSS the input is an SBF file converted to text by bin2asc; with iXGNSS it
            // is read directly as a position file.
            if (!MyParameters.iXGNSS)
            {
                Log_CMD.FormatLogger(MessageCode.USR, "Executing bin2asc.exe");
                // A nonzero exit code skips station search and logs nothing here, so
                // Station_Detected stays empty and Main reports that no station was detected.
                if (Tools_BRIDAVAN.LaunchBin2Asc(MyParameters.SBFPath, PathFolder) == 0)
                {
                    try
                    {
                        Log_CMD.FormatLogger(MessageCode.USR, "Getting the coordinates and Start and End dates in the ASC file");
                        var SBFName = MyParameters.SBFPath.Split('\\');
                        // The track file name comes from the SBF file name: "D:\data\site1.sbf"
                        // gives "<OutPath>ASC\site1.sbf_SBF_PVTGeodetic2.txt". StartDate and
                        // EndDate are set through the ref arguments.
                        ListCoordinate = Tools_BRIDAVAN.GetCoordinatesInfo(MyParameters.OutPath + ASCFolder + SBFName[SBFName.Length - 1] + "_SBF_PVTGeodetic2.txt", ref StartDate, ref EndDate);

                        Log_CMD.FormatLogger(MessageCode.USR, "Searching stations");
                        // GetStations indexes the first coordinate, so an empty track throws; the
                        // catch below logs it and Station_Detected is left as it was.
                        Station_Detected = GetStations();
                        Log_CMD.FormatLogger(MessageCode.OK, " " + Station_Detected.Count.ToString() + " station(s) found");
                        AddStationBridavanReport(Station_Detected);
                        if (Station_Detected.Count == 0)
                            Log_CMD.FormatLogger(MessageCode.ERR, " Error in the SBF File");
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
            }
            else
            {
                try
                {
                    ListCoordinate.Clear();
                    // The reader sets the date range from the file itself, as in the SBF branch.
                    ListCoordinate = Tools_BRIDAVAN.GetCoordinatesInfo_ixgnss(MyParameters.SBFPath, ref StartDate, ref EndDate);
                    Log_CMD.FormatLogger(MessageCode.USR, "Searching stations");
                    Station_Detected = GetStations();
                    Log_CMD.FormatLogger(MessageCode.OK, " " + Station_Detected.Count.ToString() + " station(s) found");
                    AddStationBridavanReport(Station_Detected);
                    if (Station_Detected.Count == 0)
                        Log_CMD.FormatLogger(MessageCode.ERR, " Error in the position File");
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            }
        }

        /// <summary>
        /// Mode to find stations
        /// </summary>
        private void CoordinateMode()
        {
            // Both components go through the same converter; a result of 300 for either is treated
            // below as a format error.
            Coordinate coorparam = new Coordinate();
            coorparam.Latitude = LatitudeLongitudeAdaptor.ConvLatLongHe2Dec(MyParameters.Coordinate.Latitude);
            coorparam.Longitude = LatitudeLongitudeAdaptor.ConvLatLongHe2Dec(MyParameters.Coordinate.Longitude);

            if (coorparam.Latitude != 300 && coorparam.Longitude != 300)
            {
                // Keeps every database station whose great-circle distance from the point, by the
                // haversine formula on a sphere of 6371000 m, is at most DistanceSearch
                // kilometres.
                Station_Detected = ListStation.List_Station.FindAll(st =>
                {
                    double lat1 = st.Position.Latitude;
                    double lon1 = st.Position.Longitude;
                    double lat2 = coorparam.Latitude;
                    double lon2 = coorparam.Longitude;

                    double rlat1 = lat1 * Math.PI / 180;
                    double rlat2 = lat2 * Math.PI / 180;
                    double difflat = (lat2 - lat1) * Math.PI / 180;
                    double difflon = (lon2 - lon1) * Math.PI / 180;
                    // Example: two points 0.1 degree of latitude apart on the same meridian give
                    // difflat ≈ 0.0017453 rad and d ≈ 7.6e-7, so result ≈ 0.0017453 and the
                    // distance is ≈ 11119 m, within the default 20 km.
                    double d = Math.Sin(difflat / 2) * Math.Sin(difflat / 2) + Math.Cos(rlat1) * Math.Cos(rlat2) *
                    Math.Sin(difflon / 2) * Math.Sin(difflon / 2);
                    double result = 2 * Math.Atan2(Math.Sqrt(d), Math.Sqrt(1 - d));
                    return ((6371000 * result) <= (MyParameters.DistanceSearch * 1000));
                });
                Log_CMD.FormatLogger(MessageCode.OK, " " + Station_Detected.Count.ToString() + " station(s) found");
                AddStationBridavanReport(Station_Detected);
                return;
            }
            Log_CMD.FormatLogger(MessageCode.ERR, "Error on the coordinates format");
        }

        /// <summary>
        /// Mode to set station directly in database by command Ex : Station1;Station2;Station3
        /// </summary>
        private void StationsMode()
        {
            // A list without ';' is treated as one id; a trailing ';' yields an empty id, which is
            // then logged as not found.
            string[] stations;
            if (MyParameters.Stations.Contains(';'))
                stations = MyParameters.Stations.Split(';');
            else
                stations = new string[1] { MyParameters.Stations };

            foreach (var item in stations)
            {
                // Matching is on the whole id, case-insensitive, after trimming the requested
                // name; only the first match is taken.
                var sta = ListStation.List_Station.Find(st => st.id.ToLower() == item.ToLower().Trim());
                if (sta != null)
                {
                    // Repeating a name adds the station again here; AddStationBridavanReport
                    // relies on BaseStation equality to skip entries already in the report.
                    Station_Detected.Add(sta);
                }
                else
                {
                    Log_CMD.FormatLogger(MessageCode.ERR, "The station " + item + " not found in the database");
                }
            }
            AddStationBridavanReport(Station_Detected);
        }

        /// <summary>
        /// Get Gnss station close to a bounding box
        /// </summary>
        /// <returns>list of Station</returns>
        private List<Station> GetStations()
        {
            // Two sorted copies give the extreme track points; the first and last elements of each
            // list bound the search box.
            List<Coordinate> CoordOrderByLat = Tools_BRIDAVAN.SortBy(ListCoordinate, "Latitude");
            List<Coordinate> CoordOrderByLong = Tools_BRIDAVAN.SortBy(ListCoordinate, "Longitude");
            List<Station> list = new List<Station>();

            // The longitude margin per unit of distance comes from the first latitude-sorted point
            // only, so the whole track shares one value.
            var DeltaLong = 1 / Tools_BRIDAVAN.DeltaLong(CoordOrderByLat[0]);

            // First pass: keeps stations inside the track's bounding box widened on each side by
            // DistanceSearch times the latitude and longitude margins.
            var Stations = ListStation.List_Station.FindAll(st => st.Position.Latitude > CoordOrderByLat[CoordOrderByLat.Count - 1].Latitude - DeltaLat * MyParameters.DistanceSearch && st.Position.Latitude <  CoordOrderByLat[0].Latitude + DeltaLat * MyParameters.DistanceSearch
            && st.Position.Longitude > CoordOrderByLong[CoordOrderByLat.Count - 1].Longitude - DeltaLong * MyParameters.DistanceSearch && st.Position.Longitude < CoordOrderByLong[0].Longitude + DeltaLong * MyParameters.DistanceSearch);
            // Fewer than 20 candidates are returned as they are; the second pass below runs only
            // for larger sets.
            if (Stations.Count < 20)
                return Stations;
            foreach (var sta in Stations)
            {
                // Second pass: keeps a station only if at least one track point lies in the box of
                // the same margins centred on that station, which drops stations near a box corner
                // but far from the track.
                List<Coordinate> c = ListCoordinate.FindAll(st => st.Latitude > sta.Position.Latitude - DeltaLat * MyParameters.DistanceSearch && st.Latitude < sta.Position.Latitude + DeltaLat * MyParameters.DistanceSearch
                && st.Longitude > sta.Position.Longitude - DeltaLong * MyParameters.DistanceSearch && st.Longitude < sta.Position.Longitude + DeltaLong * MyParameters.DistanceSearch);
                if (c != null && c.Count > 0)
                    list.Add(sta);
            }

            return list;
        }

        private void DownloadData()
        {
            CDownload = new Download(ListServer, StartDate, EndDate, MyParameters.OutPath, Station_Detected);
            // In iXGNSS mode ephemeris, clock and bias products are always downloaded, whatever
            // FilesToRetain says.
            CDownload.StartDownload(AddEphe || MyParameters.iXGNSS, AddClk || MyParameters.iXGNSS, AddBias || MyParameters.iXGNSS);
        }

        private bool Check_RinexFile()
        {
            DirectoryInfo sourceFolder = new DirectoryInfo(MyParameters.OutPath + RinexFolder);
            FileInfo[] files = sourceFolder.GetFiles();
            foreach (var fi in files)
            {
                // Only files whose extension contains 'o' and whose name contains a station id in
                // lower case are checked; the file name itself is not lowercased.
                if (fi.Extension.Contains('o') && Station_Detected.Find(st => fi.Name.Contains(st.id.ToLower())) != null)
                {
                    // teqc writes its report beside the checked file, with ".teqc.txt" appended to
                    // the full name.
                    var Result = Tools_BRIDAVAN.LaunchTeqc(fi.FullName, fi.FullName + ".teqc.txt");
                    // -2 means teqc could not be run, 0 means the structure passed, and any other
                    // value is logged as incorrect or not checkable.
                    if (Result == -2)
                    {
                        Log_CMD.FormatLogger(MessageCode.USR, "The structure of the Rinex file " + fi.FullName + " could not be checked (teqc is missing).");
                        continue;
                    }
                    if (Result == 0)
                    {
                        Log_CMD.FormatLogger(MessageCode.OK, "The structure of the Rinex file : " + fi.FullName + " is correct");
                        continue;
                    }
                    Log_CMD.FormatLogger(MessageCode.USR, "The structure of the Rinex file : " + fi.FullName + " is incorrect or can not be checked (Rinex 3.x)");
                }
            }
            return true;
        }

        /// <summary>
        /// Only files directly in OutPath whose name is in the download list are processed, so
        /// other files there are left alone. The kind of each file is chosen from its leading
        /// bytes, and every output goes into the Rinex folder.
        /// </summary>
        private Boolean UncompressFile()
        {
            DirectoryInfo sourceFolder = new DirectoryInfo(MyParameters.OutPath);
            List<Item_Info> infoDecompress = new List<Item_Info>();

            if (!Directory.Exists(MyParameters.OutPath + RinexFolder))
                Directory.CreateDirectory(MyParameters.OutPath + RinexFolder);

            Log_CMD.FormatLogger(MessageCode.USR, "Decompressing all Files");
            FileInfo[] files = sourceFolder.GetFiles();

            foreach (var fi in files)
            {
                // Exact, case-sensitive comparison of the file name with each downloaded name.
                var file = CDownload.StationsDownloaded.Find(s => 
                {
                    if(s == fi.Name)
                        return true; 
                    return false; 
                });
                if (file != null && file != "")
                    try
                    {
                        List<string> UncompressedFile = new List<string>();
                        // For this signature the file is streamed through ExtractData in 4096-byte
                        // blocks, and the output keeps the name without its last extension.
                        if (Tools_BRIDAVAN.CheckSignature(fi.FullName, 2, "1F-9D"))
                        {
                            var buffer = new byte[4096];
                            using (Stream source = new ExtractData(File.OpenRead(fi.FullName)))
                            {
                                using (var target = File.Create(MyParameters.OutPath + RinexFolder + Path.GetFileNameWithoutExtension(fi.FullName)))
                                {
                                    UncompressedFile.Add(MyParameters.OutPath + RinexFolder + Path.GetFileNameWithoutExtension(fi.FullName));
                                    int nRead;
                                    while ((nRead = source.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        target.Write(buffer, 0, nRead);
                                    }
                                }
                            }
                        }
                        else if (Tools_BRIDAVAN.CheckSignature(fi.FullName, 3, "1F-8B-08"))
                        {
                            // Gunzip_File receives the full and short names and returns the single
                            // output path.
                            Item_Info item = new Item_Info();
                            item.FullName = fi.FullName;
                            item.Name = fi.Name;
                            UncompressedFile.Add(ExtractData.Gunzip_File(item, MyParameters.OutPath + RinexFolder));
                        }
                        else if (Tools_BRIDAVAN.CheckSignature(fi.FullName, 4, "50-4B-03-04") ||
                            Tools_BRIDAVAN.CheckSignature(fi.FullName, 6, "50-4B-4C-49-54-45") ||
                            Tools_BRIDAVAN.CheckSignature(fi.FullName, 5, "50-4B-53-70-58") ||
                            Tools_BRIDAVAN.CheckSignature(fi.FullName, 4, "50-4B-05-06") ||
                            Tools_BRIDAVAN.CheckSignature(fi.FullName, 4, "50-4B-07-08") ||
                            Tools_BRIDAVAN.CheckSignature(fi.FullName, 6, "57-69-6E-5A-69-70") ||
                            Tools_BRIDAVAN.CheckSignature(fi.FullName, 8, "50-4B-03-04-14-00-01-00"))
                        {
                            // Any of these seven signatures sends the file to Unzip_File, which
                            // can return several extracted paths.
                            UncompressedFile = ExtractData.Unzip_File(new Item_Info { FullName = fi.FullName, Name = fi.Name }, MyParameters.OutPath + RinexFolder);
                        }
                        else
                        {
                            // A file with no known signature is copied unchanged into the Rinex
                            // folder, overwriting any file of the same name.
                            if (MyParameters.iXGNSS)
                            {
                                UncompressedFile.Add(MyParameters.OutPath + RinexFolder + fi.Name);
                                File.Copy(fi.FullName, UncompressedFile[0], true);
                            }
                            else
                            {
                                UncompressedFile.Add(MyParameters.OutPath + RinexFolder + fi.Name);
                                File.Copy(fi.FullName, UncompressedFile[0], true);
                            }
                        }
                        //  Sort Files into list
                        foreach (var item in UncompressedFile)
                        {
                            Item_Info infos = new Item_Info();
                            infos.Name = item;
                            var fileName = item.Split('\\');
                            // The first test that matches wins: a trailing 'd' queues Hatanaka
                            // conversion, then clock, bias (only ".BIA" in upper case), ephemeris,
                            // broadcast by a final 'n' or 'g', and observation by a final 'o' or a
                            // ".crx"/".rnx" part. A name that fits none is left out of every list.
                            if (item[item.Length - 1] == 'd')
                                infoDecompress.Add(infos);
                            else if (fileName[fileName.Length - 1].Contains(".CLK") || fileName[fileName.Length - 1].Contains(".clk"))
                                ClkFiles.Add(infos);
                            else if (fileName[fileName.Length - 1].Contains(".BIA"))
                                BiasFiles.Add(infos);
                            else if (fileName[fileName.Length - 1].Contains(".sp3") || fileName[fileName.Length - 1].Contains(".SP3") || fileName[fileName.Length - 1].Contains(".EPH") || fileName[fileName.Length - 1].Contains(".eph"))
                                EpheFiles.Add(infos);
                            else if (fileName[fileName.Length - 1][fileName[fileName.Length - 1].Length - 1] == 'n' ||
                                fileName[fileName.Length - 1][fileName[fileName.Length - 1].Length - 1] == 'g')
                                BrdcFiles.Add(infos);
                            else if (fileName[fileName.Length - 1][fileName[fileName.Length - 1].Length - 1] == 'o'
                                || fileName[fileName.Length - 1].Contains(".crx")
                                || fileName[fileName.Length - 1].Contains(".rnx"))
                            {
                                RinexFiles.Add(infos);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log_CMD.FormatLogger(MessageCode.ERR, "Error while decompressing file : " + fi.Name);
                        Logger.Log(ex);
                    }
            }
            // Runs after the loop so that every Hatanaka file has been extracted before
            // conversion; failures are logged and the file is not added to RinexFiles.
            foreach (var item in infoDecompress)
            {
                try
                {
                    var res = Tools_BRIDAVAN.LaunchExtractHatanaka(item.Name);
                    if (res != 0)
                    {
                        Log_CMD.FormatLogger(MessageCode.ERR, "Error while decompressing  hatanaka file : " + item.Name);
                    }
                    else
                    {
                        // The converted file is taken to be the input name with its last character
                        // changed to 'o': "site0010.21d" becomes "site0010.21o".
                        var fileName = item.Name.Remove(item.Name.Length - 1) + "o";
                        item.Name = fileName;
                        RinexFiles.Add(item);
                    }
                }
                catch (Exception ex)
                {
                    Log_CMD.FormatLogger(MessageCode.ERR, "Error while decompressing  hatanaka file : " + item.Name);
                    Logger.Log(ex);
                }
            }
            Log_CMD.FormatLogger(MessageCode.OK, "Decompression complete");

            return true;
        }

        /// <summary>
        /// Only stations already in the report are converted; each ends with Status "Successful" or
        /// "Failed".
        /// </summary>
        private void CreateSBF()
        {
            Log_CMD.FormatLogger(MessageCode.USR, "Creating the SBF Files");
            if (!Directory.Exists(MyParameters.OutPath + SBFFolder))
                Directory.CreateDirectory(MyParameters.OutPath + SBFFolder);
            foreach (var item in Report.Stations)
            {
                var file = new List<string>();
                // Matching is a case-insensitive substring test on the full path, so an id that
                // also appears in a folder name would match every file.
                foreach (var fi in RinexFiles)
                {
                    if(fi.Name.ToLower().Contains(item.id.ToLower()))
                        file.Add(fi.Name);
                }
                if (file.Count > 0)
                {
                    // The output name is derived from the station's observation files only, before
                    // the broadcast files are appended.
                    var outfile = Format.DefineSbfFile(file, MyParameters.OutPath + SBFFolder);
                    // Every broadcast file found is passed to every station's conversion.
                    foreach (var f in BrdcFiles)
                    {
                        file.Add(f.Name);
                    }
                    if (Tools_BRIDAVAN.LaunchRinToSBF(file, outfile) == 0)
                    {
                        Log_CMD.FormatLogger(MessageCode.OK, "SBF file of " + item.id + " : creation complete");
                        item.Status = "Successful";
                        // Stored relative to OutPath: "C:\out\SBF\abc.sbf" becomes
                        // ".\SBF\abc.sbf".
                        item.Path = outfile.Replace(MyParameters.OutPath, @".\");
                    }
                    else
                    {
                        Log_CMD.FormatLogger(MessageCode.ERR, "Error in creation of SBF file of " + item.id);
                        item.Status = "Failed";
                    }
                }
                else
                {
                    Log_CMD.FormatLogger(MessageCode.ERR, "Error in creation of SBF file of " + item.id);
                    item.Status = "Failed";
                }
            }
        }

        /// <summary>
        /// Must run after CreateSBF, since it converts the SBF files that step wrote. It copies the
        /// product files into the iXGNSS folder and records their paths in the report.
        /// </summary>
        private void CreateiXGNSS()
        {
            Log_CMD.FormatLogger(MessageCode.USR, "Creation of the iXGNSS files");
            if (!Directory.Exists(MyParameters.OutPath + ixgnssFolder))
                Directory.CreateDirectory(MyParameters.OutPath + ixgnssFolder);
            foreach (var item in EpheFiles)
            {
                var fileName = item.Name.Split('\\');
                // Copies overwrite existing files; the list entry is then pointed at the copy, so
                // its report path is relative to OutPath.
                File.Copy(item.Name, MyParameters.OutPath + ixgnssFolder + fileName[fileName.Length - 1], true);
                item.Name = MyParameters.OutPath + ixgnssFolder + fileName[fileName.Length - 1];
                var ed = new Ephemeris();
                ed.Path = item.Name.Replace(MyParameters.OutPath, @".\");
                Report.Ephemeris.Add(ed);
            }
            foreach (var item in ClkFiles)
            {
                var fileName = item.Name.Split('\\');
                File.Copy(item.Name, MyParameters.OutPath + ixgnssFolder + fileName[fileName.Length - 1], true);
                item.Name = MyParameters.OutPath + ixgnssFolder + fileName[fileName.Length - 1];
                var cd = new Clock();
                cd.Path = item.Name.Replace(MyParameters.OutPath, @".\");
                Report.Clock.Add(cd);
            }
            foreach (var item in BiasFiles)
            {
                var fileName = item.Name.Split('\\');
                File.Copy(item.Name, MyParameters.OutPath + ixgnssFolder + fileName[fileName.Length - 1], true);
                item.Name = MyParameters.OutPath + ixgnssFolder + fileName[fileName.Length - 1];
                var bd = new Bias();
                bd.Path = item.Name.Replace(MyParameters.OutPath, @".\");
                Report.Bias.Add(bd);
            }
            // Overwrites the Status and Path that CreateSBF set, so the iXGNSS report shows this
            // step's result for each station.
            foreach (var item in Report.Stations)
            {
                var file = new List<string>();
                foreach (var fi in RinexFiles)
                {
                    if (fi.Name.ToLower().Contains(item.id.ToLower()))
                        file.Add(fi.Name);
                }
                if (file.Count > 0)
                {
                    // Rebuilt from the same file list and SBF folder that CreateSBF used, to
                    // locate that station's SBF file.
                    var outfile_sbf = Format.DefineSbfFile(file, MyParameters.OutPath + SBFFolder);
                    var outfile = Format.DefineSbfFile(file, MyParameters.OutPath + ixgnssFolder);
                    var ext = Path.GetExtension(outfile);
                    // The same name is used in the iXGNSS folder with its extension changed to
                    // ".obs".
                    outfile = outfile.Replace(ext, ".obs");
                    if (Tools_BRIDAVAN.LaunchSBFToRinv3(outfile_sbf, outfile) == 0)
                    {
                        Log_CMD.FormatLogger(MessageCode.OK, "iXGNSS file : " + item.id + " -> creation complete");
                        // Success is written as "Success" here and as "Successful" in CreateSBF.
                        item.Status = "Success";
                        item.Path = outfile.Replace(MyParameters.OutPath, @".\");
                    }
                    else
                    {
                        Log_CMD.FormatLogger(MessageCode.ERR, "Failed to create iXGNSS file : " + item.id);
                        item.Status = "Failed";
                    }
                }
                else
                {
                    Log_CMD.FormatLogger(MessageCode.ERR, "Failed to create iXGNSS file : " + item.id);
                    item.Status = "Failed";
                }
            }
        }

        private void CreateReport(string ReportName)
        {
            Log_CMD.FormatLogger(MessageCode.USR, "Creating " + ReportName);
            // The report takes the log entries gathered so far, so the second report also holds
            // the logs of the iXGNSS step.
            Report.Logs = Log_CMD.Logs;
            Tools_BRIDAVAN.Serialize(Report, MyParameters.OutPath, ReportName);
        }

        /// <summary>
        /// Copies each station into a report entry with empty Path and Status; CreateSBF and
        /// CreateiXGNSS fill these in later.
        /// </summary>
        private void AddStationBridavanReport(List<Station> Stations)
        {
            foreach (var item in Stations)
            {
                BaseStation station = new BaseStation();
                station.id = item.id;
                station.Position = item.Position;
                station.Label = item.Label;
                station.Interval = item.Interval;
                station.Constellation = item.Constellation;
                station.Server = item.ServerName;
                station.Path = "";
                station.Status = "";
                // Contains uses BaseStation equality to keep a station from being added twice.
                if (!Report.Stations.Contains(station))
                {
                    Report.Stations.Add(station);
                }
            }
        }

        /// <summary>
        /// Delete all temporary files 
        /// </summary>
        private bool DeleteFiles(string Path)
        {
            // Only files in the download list are deleted from the folder; other files in it are
            // kept.
            Log_CMD.FormatLogger(MessageCode.USR, "Cleaning temporary Files");
            var sourceFolder = new DirectoryInfo(Path);
            try
            {
                FileInfo[] files = sourceFolder.GetFiles();

                for (int i = 0; i < files.Length; i++)
                {
                    FileInfo fi = files[i];
                    var res = CDownload.StationsDownloaded.Find(s =>
                    {
                        if (s == fi.Name)
                            return true;
                        return false;
                    });
                    if (res != null && res != "")
                    {
                        fi.Delete();
                    }
                }

                // The ASC folder from bin2asc is removed entirely, and in Rinex each file whose
                // extension contains 'd' is deleted; these are the Hatanaka inputs already
                // converted by UncompressFile.
                foreach (DirectoryInfo item in sourceFolder.GetDirectories())
                {
                    if (item.Name == "ASC")
                    {
                        item.Delete(true);
                    }
                    if (item.Name == "Rinex")
                    {
                        foreach (var f in item.GetFiles())
                        {
                            if (f.Extension.Contains('d'))
                                f.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops cleaning at that point; the false result is not checked by
                // Main, so processing goes on.
                Log_CMD.FormatLogger(MessageCode.USR, "Error in cleaning temporary files");
                Logger.Log(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves a configured path against the executable folder; an absolute setting is kept as
        /// it is, since Path.Combine returns a rooted second argument unchanged.
        /// </summary>
        private string BuildPath(string path)
        {
            var di = new FileInfo(Assembly.GetExecutingAssembly().Location);
            return new FileInfo(System.IO.Path.Combine(di.DirectoryName, path)).FullName;
        }
    }
}
