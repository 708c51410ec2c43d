/*
 * Wraps a GNSS processing chain. Each Launch method runs a command-line tool found beside the
 * executing assembly, under a name read from appSettings, waits for it to finish, and returns its
 * exit code, or -1 when an exception is thrown. LaunchBin2Asc asks for the fields that
 * GetCoordinatesInfo later reads back by header name. Launch_Navix_SPP writes a Navix
 * configuration, then runs Navix and then UdtExporter, in that order. The parsers turn text
 * outputs into Coordinate lists and widen caller-owned start and end dates through ref parameters.
 * Format expands {token} templates hour by hour into paths, and GetListItem turns those paths into
 * Item_Info entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Configuration;
using System.Globalization;

using System.Diagnostics;
using System.Reflection;

using BRIDAVAN_Entity;

namespace Tools
{
    /// <summary>
    /// BRIDAVAN name tools
    /// </summary>
    public static class Tools_BRIDAVAN
    {
        #region Public Methods


        /// <summary>
        /// Returns the length in kilometres of one degree of longitude at the coordinate's
        /// latitude, on an ellipsoid with semi-major axis a and squared eccentricity e2:
        /// pi*a*cos(lat) / (180*sqrt(1 - e2*sin²(lat))), with the latitude read in degrees. At
        /// latitude 0 this gives pi*6378.137/180, about 111.32 km. At 60 degrees the cosine is 0.5
        /// and the root is about 0.9975, giving about 55.80 km.
        /// </summary>
        public static Double DeltaLong(Coordinate Coord)
        {
            //a=6378 245  e^2=0.00669438 A_WGS84 =6378.137  WGS84

            Double e2 = 0.00669438;
            Double a = 6378.137;

            Double ConvertDegToRad = Math.PI / 180;

            // A null coordinate yields 0.0 rather than an exception, so callers cannot tell it
            // apart from a latitude near ±90 degrees, where the result is also close to 0.
            if (Coord != null)
            {
                return (Math.PI * a * Math.Cos(Coord.Latitude * ConvertDegToRad)) / (180 * Math.Pow((1 - e2 * Math.Pow(Math.Sin(Coord.Latitude * ConvertDegToRad), 2)), 0.5));
            }
            return 0.0;
        }

        /// <summary>
        /// Launch bin2acs extract ASC files
        /// </summary>
        /// <param name="SBFPath"></param>
        /// <param name="OutPath"></param>
        /// <returns></returns>
        public static Int32 LaunchBin2Asc(String SBFPath, String OutPath)
        {
            // OutPath is joined by plain concatenation, so it must already end with a backslash.
            // The ASC files go into an ASC subfolder of it, which is created if it is missing.
            OutPath += "ASC\\";

            if (!Directory.Exists(OutPath))
            {
                Directory.CreateDirectory(OutPath);
            }

            Int32 r = -1;
            try
            {
                //Execute Bin2acs.exe
                ProcessStartInfo psi = new ProcessStartInfo();
                // CreateNoWindow with UseShellExecute set to false keeps the console tool from
                // opening a window. Its output is not redirected, so nothing it prints reaches
                // this code.
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                // The executable is looked up in the executing assembly's folder, under the file
                // name stored in the bin2asc appSettings key. Each launcher below does the same
                // with its own key.
                psi.FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + ConfigurationManager.AppSettings["bin2asc"];
                psi.WindowStyle = ProcessWindowStyle.Hidden;

                // This asks bin2asc for only the PVTGeodetic2 fields that GetCoordinatesInfo looks
                // up by header name. The two must stay in step.
                // Both paths are quoted in full, with no backslash right before a closing quote.
                psi.Arguments = "-f \"" + SBFPath + "\" -E -m PVTGeodetic2 -t -q PVTGeodetic2:TOW,WNc,Latitude,Longitude,Height,Undulation -p \"" + OutPath.TrimEnd('\\') + "\"";

                using (Process p = Process.Start(psi))
                {
                    // WaitForExit blocks the calling thread until the tool ends, with no timeout.
                    p.WaitForExit();

                    r = p.ExitCode;
                }
            }
            catch
            {
                // Any failure to start, including a missing executable, reports -1, the same value
                // r started with.
                r = -1;

            }


            return r;
        }

        /// <summary>
        /// Turns a week number and a time of week in seconds into a DateTime. It splits the weeks
        /// into blocks of 1461 days counted from year 1980 and takes the first year of each block
        /// as 366 days. Seconds are dropped. Trace for week 1000, tow 95400: indexYear = 7000/1461
        /// ≈ 4.791, so 4 blocks and a remainder of 1156 days; Year = 1980 + 16 + 3 = 1999;
        /// NbDaysFromDate = 1156 - (2*365 + 366) = 60.
        /// </summary>
        private static DateTime ConvertWeekTowToDate(Double week, Double tow)
        {
            DateTime res = new DateTime();

            Int32 NbDaysIn4YearsGPSLeap = 1461;
            Double NbWeekIn4Y = NbDaysIn4YearsGPSLeap / 7.0;
            Double indexYear = week / NbWeekIn4Y;
            Int32 Nb4Years = (Int32)indexYear;
            Int32 RestYearFromNbDay = (Int32)Math.Round((indexYear - Nb4Years) * NbDaysIn4YearsGPSLeap);
            Int32 Year = 1980 + Nb4Years * 4 + (Int32)((indexYear - Nb4Years) / 0.25);
            Int32 NbDaysFromDate = 0;
            // In the first year of a block the remainder is already the day count. Later years
            // subtract 366 for the first year and 365 for each full year after it.
            if (indexYear - Nb4Years < 0.25)
            {
                NbDaysFromDate = RestYearFromNbDay;
            }
            else
            {
                NbDaysFromDate = RestYearFromNbDay - ((((Int32)((indexYear - Nb4Years) / 0.25) - 1) * 365) + 366);
            }

            // tow/86400 splits into whole days and a fraction, and hours and minutes are
            // truncated, not rounded. So 95400 s gives Day 1 and 2.5 hours, which becomes H 2 and
            // min 30.
            Double indexDay = tow / 3600 / 24;
            Int32 Day = (Int32)indexDay;
            Double indexH = (indexDay - Day) * 24;
            Int32 H = (Int32)indexH;
            Int32 min = (Int32)((indexH - H) * 60);

            // new DateTime() is 1 January of year 1, so adding Year - 1 years lands on 1 January
            // of Year. The day count plus a fixed 5 is added from there. In the trace, 60 + 1 + 5
            // = 66 days are added, then 2 hours and 30 minutes.
            res = res.AddYears(Year - 1);
            res = res.AddDays(NbDaysFromDate + Day + 5);
            res = res.AddHours(H);
            res = res.AddMinutes(min);

            return res;
        }

        /// <summary>
        /// Returns the index of the first field whose lower-cased text contains Word, or -1 if none
        /// does. Word itself is not lower-cased, so callers pass it in lower case: a header field
        /// 'Latitude [rad]' matches 'latitude [rad]'.
        /// </summary>
        public static int SearchAttributIndex(List<string> Line, string Word)
        {
            return Line.FindIndex(st => st.ToLower().Contains(Word));
        }

        /// <summary>
        /// Reads a comma-separated ASC export whole and locates its columns from the header line
        /// containing 'latitude [rad]'. Each later row becomes a Coordinate in degrees. StartDate
        /// is set from the first data row. EndDate only moves forward, so the caller's initial
        /// value acts as a floor. A missing column gives index -1; the resulting exception is
        /// logged and the rows parsed so far are returned.
        /// </summary>
        public static List<Coordinate> GetCoordinatesInfo(String RootPathASC, ref DateTime StartDate, ref DateTime EndDate)
        {
            List<Coordinate> Result = new List<Coordinate>();
            String newline = "\r\n";
            StreamReader sr = new StreamReader(RootPathASC);

            String data = sr.ReadToEnd();

            sr.Dispose();

            String[] words = System.Text.RegularExpressions.Regex.Split(data, newline);
            Boolean bStartDateRead = false;

            Int32 indexLat = 0;
            Int32 indexLong = 0;
            Int32 indexHeight = 0;
            Int32 indexUndulation = 0;
            Int32 indexWNC = 0;
            Int32 indexTOW = 0;
            try
            {
                foreach (string word in words)
                {

                    // Only lines containing a comma are examined, so blank lines and text lines
                    // without commas are skipped.
                    if (word.Contains(","))
                    {
                        List<string> sep = word.Split(',').ToList<string>();

                        // A header line resets the column indexes, so a second header later in the
                        // file re-maps the columns for the rows after it.
                        if (word.ToLower().Contains("latitude [rad]"))
                        {
                            indexLat = SearchAttributIndex(sep, "latitude [rad]");
                            indexLong = SearchAttributIndex(sep, "longitude [rad]");
                            indexHeight = SearchAttributIndex(sep, "height [m]");
                            indexUndulation = SearchAttributIndex(sep, "undulation [m]");
                            indexWNC = SearchAttributIndex(sep, "wnc [w]");
                            indexTOW = SearchAttributIndex(sep, "tow [s]");
                        }
                        else
                        {
                            // Both indexes still at 0 means no header has been seen before this
                            // data row. The loop stops and returns whatever was collected, which
                            // is an empty list here.
                            if (indexLat == 0 && indexLong == 0)
                            {
                                Console.Write("The ASC file is incorrect");
                                break;
                            }

                            // en-US parsing makes '.' the decimal separator whatever the machine's
                            // culture is.
                            CultureInfo myCInfo = CultureInfo.CreateSpecificCulture("en-US");

                            if (!bStartDateRead)
                            {
                                // Only the first data row sets StartDate, even when its position
                                // fields are empty.
                                StartDate = ConvertWeekTowToDate(Convert.ToDouble(sep[indexWNC], myCInfo), Convert.ToDouble(sep[indexTOW], myCInfo));
                                bStartDateRead = true;
                            }

                            // A row with any empty position field adds no coordinate, but it still
                            // counts toward EndDate below.
                            if (sep[indexLat] != "" && sep[indexLong] != "" && sep[indexHeight] != "" && sep[indexUndulation] != "")
                            {
                                Coordinate newCoordinate = new Coordinate();

                                // The ASC values are radians, and multiplying by 180/pi gives
                                // degrees: 0.8568 rad becomes about 49.09 degrees.
                                newCoordinate.Latitude = Convert.ToDouble(sep[indexLat], myCInfo) * (180 / Math.PI);
                                newCoordinate.Longitude = Convert.ToDouble(sep[indexLong], myCInfo) * (180 / Math.PI);
                                // Subtracting the undulation turns ellipsoidal height into height
                                // above the geoid. For example, 110.3 m with an undulation of 46.5
                                // m gives 63.8 m.
                                newCoordinate.Height = Convert.ToDouble(sep[indexHeight], myCInfo) - Convert.ToDouble(sep[indexUndulation], myCInfo);
                                Result.Add(newCoordinate);
                            }

                            // The date is recomputed for every row, including the first, so
                            // EndDate reaches the last row even when that row's position is empty.
                            DateTime tmpDate = ConvertWeekTowToDate(Convert.ToDouble(sep[indexWNC], myCInfo), Convert.ToDouble(sep[indexTOW], myCInfo));

                            if (tmpDate > EndDate)
                            {
                                EndDate = tmpDate;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any parse or index error ends the read. The exception is logged and the partial
                // list is returned, so callers see only a shorter result.
                Logger.Log(e, 0);

            }

            return Result;
        }


        /// <summary>
        /// Runs the same scan as GetCoordinatesInfo for another text layout. Columns are found by
        /// the plain words latitude, longitude, date and time. Latitude and longitude are already
        /// in degrees, and Height is always 0.0. Dates come from the date and time fields rather
        /// than from a week number and time of week.
        /// </summary>
        public static List<Coordinate> GetCoordinatesInfo_ixgnss(String RootPathASC, ref DateTime StartDate, ref DateTime EndDate)
        {
            List<Coordinate> Result = new List<Coordinate>();
            String newline = "\r\n";
            StreamReader sr = new StreamReader(RootPathASC);

            String data = sr.ReadToEnd();

            sr.Dispose();

            String[] words = System.Text.RegularExpressions.Regex.Split(data, newline);
            Boolean bStartDateRead = false;

            Int32 indexLat = 0;
            Int32 indexLong = 0;
            Int32 indexDate = 0;
            Int32 indexTime = 0;

            try
            {
                foreach (string word in words)
                {

                    if (word.Contains(","))
                    {
                        List<string> sep = word.Split(',').ToList<string>();

                        // Any comma line containing 'latitude' anywhere is taken as the header.
                        // Each index is the first field that contains its word, so a header with
                        // two fields containing 'time' maps to the earlier one.
                        if (word.ToLower().Contains("latitude"))
                        {
                            indexLat = SearchAttributIndex(sep, "latitude");
                            indexLong = SearchAttributIndex(sep, "longitude");
                            indexDate = SearchAttributIndex(sep, "date");
                            indexTime = SearchAttributIndex(sep, "time");

                        }
                        else
                        {
                            if (indexLat == 0 && indexLong == 0)
                            {
                                Console.Write("The ASC file is incorrect");
                                break;
                            }

                            CultureInfo myCInfo = CultureInfo.CreateSpecificCulture("en-US");

                            // The date field is split on '/' and its three parts go, in order, to
                            // the year, month and day arguments. The time field is split on ':',
                            // and the fractional part of the seconds after '.' is dropped.
                            if (!bStartDateRead)
                            {
                                //08/12/2012 00:00:32.584   49.090129   3.046407   63.839200

                                StartDate = new DateTime(Convert.ToInt32(sep[indexDate].Split('/')[0], myCInfo),
                                                         Convert.ToInt32(sep[indexDate].Split('/')[1], myCInfo),
                                                         Convert.ToInt32(sep[indexDate].Split('/')[2], myCInfo),
                                                         Convert.ToInt32(sep[indexTime].Split(':')[0], myCInfo),
                                                         Convert.ToInt32(sep[indexTime].Split(':')[1], myCInfo),
                                                         Convert.ToInt32(sep[indexTime].Split(':')[2].Split('.')[0], myCInfo));

                                bStartDateRead = true;
                            }


                            // A row whose latitude or longitude does not parse is skipped by the
                            // empty catch, but its date is still read below. A bad date there ends
                            // the whole scan through the outer catch.
                            try
                            {
                                Coordinate newCoordinate = new Coordinate();

                                newCoordinate.Latitude = Convert.ToDouble(sep[indexLat], myCInfo);
                                newCoordinate.Longitude = Convert.ToDouble(sep[indexLong], myCInfo);
                                newCoordinate.Height = 0.0;
                                Result.Add(newCoordinate);

                            }
                            catch { }



                            // Built the same way as StartDate and repeated for every row, so
                            // EndDate ends as the latest time seen, if that is later than its
                            // incoming value.
                            DateTime tmpDate = new DateTime(Convert.ToInt32(sep[indexDate].Split('/')[0], myCInfo),
                                                            Convert.ToInt32(sep[indexDate].Split('/')[1], myCInfo),
                                                            Convert.ToInt32(sep[indexDate].Split('/')[2], myCInfo),
                                                            Convert.ToInt32(sep[indexTime].Split(':')[0], myCInfo),
                                                            Convert.ToInt32(sep[indexTime].Split(':')[1], myCInfo),
                                                            Convert.ToInt32(sep[indexTime].Split(':')[2].Split('.')[0], myCInfo));

                            if (tmpDate > EndDate)
                            {
                                EndDate = tmpDate;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, 0);

            }

            return Result;
        }

        /// <summary>
        /// Use to an rinex file
        /// </summary>
        /// <param name="RootPathRinex"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        public static void GetTimeInfo_ixgnss(String RootPathRinex, ref DateTime StartDate, ref DateTime EndDate)
        {
            // Scans a RINEX header for 'TIME OF FIRST OBS' and 'TIME OF LAST OBS' and takes the
            // first five integer tokens of each as year, month, day, hour and minute. Seconds are
            // set to 0 because the seconds token carries a decimal point and fails int.TryParse.
            // The scan stops at the last-obs line. If either line is absent, the matching ref date
            // keeps its value.
            String newline = "\r\n";
            StreamReader sr = new StreamReader(RootPathRinex);

            String data = sr.ReadToEnd();

            sr.Dispose();

            String[] words = System.Text.RegularExpressions.Regex.Split(data, newline);

            Int32[] time = new Int32[5];
            Int32 i = 0;
            try
            {
                foreach (string word in words)
                {
                    if (word.Contains("TIME OF FIRST OBS"))
                    {
                        // Splitting on single spaces leaves empty tokens between the padding
                        // spaces. Those fail TryParse and are passed over.
                        List<string> sep = word.Split(' ').ToList<string>();

                        foreach (string currentSep in sep)
                        {
                            int output;
                            if (int.TryParse(currentSep, out output))
                            {
                                // Only five values are kept, and later integer tokens on the line
                                // are ignored.
                                if (i >= 5)
                                    break;

                                time[i] = output;
                                i++;
                            }
                        }

                        // A line with fewer than five integers leaves zeros. A zero year, month or
                        // day makes the DateTime constructor throw, and the catch below logs it.
                        StartDate = new DateTime(time[0],
                                                 time[1],
                                                 time[2],
                                                 time[3],
                                                 time[4],
                                                 0);


                        // A fresh array, so last-obs values never mix with first-obs ones.
                        time = new Int32[5];

                    }
                    // The counter is reset after every line, so the last-obs parse always fills
                    // from index 0.
                    i = 0;
                    if (word.Contains("TIME OF LAST OBS"))
                    {
                        List<string> sep = word.Split(' ').ToList<string>();

                        foreach (string currentSep in sep)
                        {
                            int output;
                            if (int.TryParse(currentSep, out output))
                            {
                                if (i >= 5)
                                    break;

                                time[i] = output;
                                i++;
                            }
                        }

                        EndDate = new DateTime(time[0],
                                                 time[1],
                                                 time[2],
                                                 time[3],
                                                 time[4],
                                                 0);

                        // Nothing after the last-obs line is read.
                        break;

                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, 0);
            }
        }


        /// <summary>
        /// Copies the Navix template at RootPathNavixParameter into navix_config_spp.ini under
        /// RootPathNavixParameterModified, pointed at the rover RINEX file and the given ephemeris
        /// files. It then runs Navix on it and converts out.xpf to text with UdtExporter.
        /// ixgnsspostionfile is set to the text output path before any work, so the caller receives
        /// it even when a step fails. UdtExporter runs after Navix returns, whatever Navix's exit
        /// code. Errors are logged, not thrown.
        /// </summary>
        public static void Launch_Navix_SPP(String RootPathRinex, List<Item_Info> EpheFiles, String RootPathNavixParameter, String RootPathNavixParameterModified, String ixgnsspopudfilepath, ref String ixgnsspostionfile)
        {
            //Navix configuration file
            String NavixConfigfilepath = RootPathNavixParameterModified + "//navix_config_spp.ini";
            //Navix binary output file
            String NavixOutputfilepath = RootPathNavixParameterModified + "//out.xpf";
            //Navix text output file
            ixgnsspostionfile = RootPathNavixParameterModified + "//outtxt.xpf";


            string newline = "\r\n";
            StreamReader sr = new StreamReader(RootPathNavixParameter);

            String data = sr.ReadToEnd();

            sr.Dispose();

            // The template is split on CRLF into a list so that ephemeris lines can be inserted in
            // place.
            List<String> words = System.Text.RegularExpressions.Regex.Split(data, newline).ToList();

            try
            {
                //Modify line
                for (int i = 0; i < words.Count; i++)
                {
                    // Contains matches the key anywhere in the line, and the whole line is
                    // replaced, including any text after the key.
                    if (words[i].Contains("FilenameRoverObs"))
                    {
                        words[i] = "FilenameRoverObs " + RootPathRinex;
                    }
                    // The scan stops once the first FilenameEphemeris line is handled. A
                    // FilenameRoverObs line placed after it is therefore never rewritten.
                    if (words[i].Contains("FilenameEphemeris"))
                    {
                        // With two template entries and three files, lines i and i+1 are
                        // overwritten and the third name is inserted at i+2, pushing the following
                        // line down. Template entries beyond EpheFiles.Count keep their text, and
                        // an empty list changes nothing.
                        for (int j = 0; j < EpheFiles.Count; j++)
                        {
                            // Overwrites the template's FilenameEphemeris lines, one for each
                            // ephemeris file. Files beyond the template's entries get a line of
                            // their own after them.
                            if (i + j < words.Count && words[i + j].Contains("FilenameEphemeris"))
                                words[i + j] = "FilenameEphemeris " + EpheFiles[j].Name;
                            else
                                words.Insert(i + j, "FilenameEphemeris " + EpheFiles[j].Name);
                        }
                        break;
                    }

                }

                // The output folder is created only after the template has been read, just before
                // the configuration is written into it.
                if (!Directory.Exists(RootPathNavixParameterModified))
                {
                    Directory.CreateDirectory(RootPathNavixParameterModified);
                }


                //Write Navix configuration file
                using (StreamWriter w = new StreamWriter(NavixConfigfilepath))
                {
                    // WriteLine ends each line with Environment.NewLine, which is CRLF on Windows.
                    foreach (string str in words)
                        w.WriteLine(str);
                }

                // Launch Navix
                LaunchNavix(NavixConfigfilepath);

                //Launch UdtExporter
                LaunchUdtexpoter(NavixOutputfilepath, ixgnsspostionfile, ixgnsspopudfilepath);

            }
            catch (Exception e)
            {
                Logger.Log(e, 0);

            }

        }

        /// <summary>
        /// Sort By
        /// </summary>
        /// <param name="Survey"></param>
        /// <param name="sortByProp"></param>
        /// <returns></returns>
        public static List<Coordinate> SortBy(List<Coordinate> Survey, String sortByProp)
        {
            // Returns a new list holding Survey sorted by the named Coordinate property in
            // descending order; Survey itself is not reordered. GetProperty returns null for an
            // unknown name, which makes the next line throw NullReferenceException.
            var theData = typeof(Coordinate).GetProperty(sortByProp);
            var theDataPropType = theData.PropertyType;

            var customSortMethod = typeof(MySort).GetMethod("CustomSort");
            var customSortGeneric = customSortMethod.MakeGenericMethod(typeof(Coordinate), theDataPropType);
            customSortGeneric.Invoke(Survey, new object[] { Survey, sortByProp, "asc" });
            // This call fixes TPropertyType to Double, so the named property must be of type
            // Double or building the expression throws.
            return MySort.CustomSort<Coordinate, Double>(Survey, sortByProp, "desc");

        }

        /// <summary>
        /// Launch Extract Hatanaka
        /// </summary>
        /// <param name="PathFile"></param>
        /// <returns></returns>
        public static Int32 LaunchExtractHatanaka(String PathFile)
        {
            // Runs the tool named by the crx2rnx key on one file with the -f flag and returns its
            // exit code, or -1 if the tool cannot be started.
            Int32 r = -1;

            try
            {

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + ConfigurationManager.AppSettings["crx2rnx"];
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                // The path is quoted so that a path with spaces stays one argument.
                psi.Arguments = " \"" + PathFile + "\" -f";

                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();

                    r = p.ExitCode;
                }

            }
            catch
            {
                return -1;

            }

            return r;//0 succes -1 error
        }


        /// <summary>
        /// Launch Rin to SBF
        /// </summary>
        /// <param name="Parameters"></param>
        /// <param name="OutPath"></param>
        /// <returns></returns>
        public static Int32 LaunchRinToSBF(List<String> Parameters, String OutPath)
        {
            // Builds one -f "path" pair per input file, followed by -o and the output path. For
            // inputs a.rnx and b.rnx and output x.sbf the arguments are: -f "a.rnx" -f "b.rnx" -o
            // "x.sbf", with a leading space. An empty list passes only the -o part.
            Int32 r = -1;

            try
            {

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + ConfigurationManager.AppSettings["rin2sbf"];
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                String FullParameters = "";
                foreach (String lineParameters in Parameters)
                {
                    FullParameters += " -f \"" + lineParameters + "\"";
                }


                psi.Arguments = FullParameters + " -o \"" + OutPath + "\"";

                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();

                    r = p.ExitCode;
                }

            }
            catch
            {
                return -1;

            }

            return r;//0 succes -1 error
        }

        /// <summary>
        /// Launch SBF To Rinv3
        /// </summary>
        /// <param name="InPath"></param>
        /// <param name="OutPath"></param>
        /// <returns></returns>
        public static Int32 LaunchSBFToRinv3(String InPath, String OutPath)
        {
            // Passes the input and output paths as two quoted positional arguments to the tool
            // named by the sbf2rinv3 key.
            Int32 r = -1;

            try
            {

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + ConfigurationManager.AppSettings["sbf2rinv3"];
                psi.WindowStyle = ProcessWindowStyle.Hidden;

                psi.Arguments = "\"" + InPath + "\"" + " " + "\"" + OutPath + "\"";
                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();

                    r = p.ExitCode;
                }

            }
            catch
            {
                return -1;

            }

            return r;//0 succes -1 error
        }

        /// <summary>
        /// Runs Navix with the configuration file as its only argument. Launch_Navix_SPP calls it
        /// right after writing that file.
        /// </summary>
        public static Int32 LaunchNavix(String Configfilepath)
        {
            Int32 r = -1;

            try
            {
                //Execute Navix
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + ConfigurationManager.AppSettings["navix"];
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.Arguments = " \"" + Configfilepath + "\"";

                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();

                    r = p.ExitCode;
                }
            }
            catch
            {
                return -1;

            }

            return r;//0 succes -1 error

        }

        /// <summary>
        /// Runs UdtExporter as /t popudtfilepath, then the input, then the output, each quoted.
        /// Launch_Navix_SPP passes the Navix binary output as the input and, as the output, the
        /// text path it hands back to its caller.
        /// </summary>
        public static Int32 LaunchUdtexpoter(String inputfilepath, String outputfilepath, String popudtfilepath)
        {
            Int32 r = -1;

            try
            {
                //Execute UdtExporter
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + ConfigurationManager.AppSettings["udtexporter"];
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.Arguments = " /t \"" + popudtfilepath + "\" \"" + inputfilepath + "\" \"" + outputfilepath + "\"";

                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();

                    r = p.ExitCode;
                }
            }
            catch
            {
                return -1;

            }

            return r;//0 succes -1 error
        }

        /// <summary>
        /// Execute teqc
        /// </summary>
        /// <param name="PathRinexFile"></param>
        /// <param name="PathTeqcFile"></param>
        /// <returns></returns>
        public static Int32 LaunchTeqc(String PathRinexFile, String PathTeqcFile)
        {
            // Checks that the executable exists before starting it and returns -2 if it does not.
            // Callers can therefore tell a missing tool (-2) from a start failure (-1) or the
            // tool's own exit code.
            int r = -1;
            try
            {

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + ConfigurationManager.AppSettings["teqc"];
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.Arguments = " ++out \"" + PathTeqcFile + "\"  +meta \"" + PathRinexFile + "\"";

                if (File.Exists(psi.FileName))
                {
                    using (Process p = Process.Start(psi))
                    {
                        p.WaitForExit();

                        r = p.ExitCode;
                    }
                }
                else
                {
                    r = -2;//can't find file to launch
                }

            }
            catch
            {
                return -1;

            }

            return r;//0 succes -1 error

        }


        /// <summary>
        /// Writes report as XML to Path + Report_Name, joined without a separator, so Path must end
        /// with one. Inside this method Path names the string parameter, which hides
        /// System.IO.Path. Returns true on success and false on any exception, including one from
        /// building the serializer.
        /// </summary>
        public static Boolean Serialize(Bridavan_Report report, String Path, String Report_Name)
        {
            try
            {
                // Pour générer un fichier xml à partir de notre classe (sérialisation)
                System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(Bridavan_Report));

                // On écrit dans le fichier voulu
                using (System.IO.TextWriter writer = new StreamWriter(Path + Report_Name))
                {
                    // Serialize class object
                    x.Serialize(writer, report);
                    // On an error the writer is closed too, and false is returned.
                    writer.Close();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Check if the beginning of the file corresponds to the expected signature
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="signatureSize"></param>
        /// <param name="expectedSignature"></param>
        /// <returns></returns>
        public static Boolean CheckSignature(string filepath, int signatureSize, string expectedSignature)
        {
            // Compares the first signatureSize bytes of the file, as BitConverter.ToString renders
            // them, with expectedSignature. That rendering is uppercase hex pairs joined by
            // hyphens: bytes 0x01 and 0xAB must be given as "01-AB". A file shorter than
            // signatureSize returns false without reading. A signatureSize of 0 gives an empty
            // string, which never equals the required non-empty signature. FileShare.ReadWrite
            // lets the check run while another process holds the file open.
            if (string.IsNullOrEmpty(filepath))
            {
                throw new ArgumentException("Must specify a filepath");
            }
            if (string.IsNullOrEmpty(expectedSignature))
            {
                throw new ArgumentException("Must specify a value for the expected file signature");
            }

            using (FileStream stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (stream.Length < signatureSize)
                    return false;

                byte[] signature = new byte[signatureSize];
                int bytesRequired = signatureSize;
                int index = 0;
                // Stream.Read may return fewer bytes than asked for, so the loop keeps reading
                // until signatureSize bytes are in place. The length check above makes sure enough
                // bytes exist.
                while (bytesRequired > 0)
                {
                    int bytesRead = stream.Read(signature, index, bytesRequired);
                    bytesRequired -= bytesRead;
                    index += bytesRead;
                }
                string actualSignature = BitConverter.ToString(signature);

                if (actualSignature == expectedSignature)
                    return true;

                return false;
            }

        }

        public static List<Item_Info> GetListItem(List<String> ListUrlPath)
        {
            // Makes one File item per path. Name is the text after the last '/' (the whole path if
            // there is none), and FullName is the path itself, so '/abcd005b.gz' gets the name
            // 'abcd005b.gz'. Duplicate paths give duplicate items.
            List<Item_Info> results = new List<Item_Info>();

            foreach (String urlPath in ListUrlPath)
            {
                Item_Info currentItem = new Item_Info();

                String[] s = urlPath.Split('/');
                currentItem.Name = s[s.Length - 1];
                currentItem.Type = Type_Item.File;
                currentItem.FullName = urlPath;
                results.Add(currentItem);
            }

            return results;
        }


        #endregion Public Methods

    }


    /// <summary>
    /// MySort
    /// </summary>
    public static class MySort
    {
        /// <summary>
        /// CustomSort
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TPropertyType"></typeparam>
        /// <param name="collection"></param>
        /// <param name="propertyName"></param>
        /// <param name="sortOrder"></param>
        /// <returns></returns>
        public static List<T> CustomSort<T, TPropertyType>(this IEnumerable<T> collection, string propertyName, string sortOrder)
        {
            // Builds and compiles p => p.propertyName as an expression tree, then sorts into a new
            // list with LINQ. Only the exact string "desc" sorts descending; null, empty, "asc" or
            // "DESC" sort ascending. TPropertyType must equal the property's type, or
            // Expression.Lambda throws. LINQ ordering is stable, so equal keys keep their input
            // order.
            List<T> result = null;

            var parameter = System.Linq.Expressions.Expression.Parameter(typeof(T), "p");
            var ex = System.Linq.Expressions.Expression.Lambda<Func<T, TPropertyType>>(
                        System.Linq.Expressions.Expression.Property(parameter, propertyName), parameter);

            if (!string.IsNullOrEmpty(sortOrder) && sortOrder == "desc")
            {
                result = collection.OrderByDescending(ex.Compile()).ToList();
            }
            else
            {
                result = collection.OrderBy(ex.Compile()).ToList();
            }

            return result;
        }

    }

    /// <summary>
    /// Define format
    /// </summary>
    public static class Format
    {
        #region Public Methods

        /// <summary>
        /// Placeholder delimiters. Each must stay one character, because GetListUrlPath turns them
        /// into chars with Convert.ToChar, which throws for any other length.
        /// </summary>
        private static String SeparatorLeft = "{";
        private static String SeparatorRight = "}";

        /// <summary>
        /// Builds one output SBF path name from a set of station files, using a 4-character station
        /// code, a 3-digit day field, one session letter and the two-digit year after the dot.
        /// Rinex files, with crx or rnx in the extension, return at once with that file's own name
        /// and an .sbf extension. Any parse error gives an empty string.
        /// </summary>
        public static String DefineSbfFile(List<String> StationFiles, String OutFolder)
        {
            String[] fileSplit;
            String Sta = "";
            // Sentinels: 400 and 30 are above any valid day or letter index. MinSession still at
            // 30 after the loop means no session letter was found.
            Int32 MinDay = 400;
            Int32 MaxDay = 0;
            Int32 MaxSession = 0;
            Int32 MinSession = 30;

            Int32 minYear = 9999;
            Int32 maxYear = 0;

            String strDay = "";
            String firstSes = "";
            String secondSes = "";
            String yearFileName = "";


            try
            {

                foreach (String currentFile in StationFiles)
                {
                    // Only backslash separators are recognised. The name is lower-cased so that
                    // the session letter matches the lowercase alpha table.
                    fileSplit = currentFile.ToLower().Split('\\');
                    String fileName = fileSplit[fileSplit.Length - 1];
                    String strextension = Path.GetExtension(fileName);

                    if (strextension.Contains("crx") || strextension.Contains("rnx"))
                    {
                        return OutFolder + Path.ChangeExtension(fileName, ".sbf");
                    }

                    // Expected name layout: characters 0-3 are the station, 4-6 the day of year, 7
                    // the session, and after the first '.' comes a two-digit year. Shorter names
                    // or non-numeric fields throw, and the method then returns an empty string.
                    // The station of the last file is the one used.
                    Sta = fileName.Remove(4);
                    if (Convert.ToInt32(fileName.Substring(4, 3)) < MinDay)
                    {
                        MinDay = Convert.ToInt32(fileName.Substring(4, 3));
                    }

                    if (Convert.ToInt32(fileName.Substring(4, 3)) > MaxDay)
                    {
                        MaxDay = Convert.ToInt32(fileName.Substring(4, 3));
                    }

                    // A '0' session counts as no letter. Any other character missing from alpha
                    // gives index -1, which sets MinSession to -1 and later makes alpha[-1] throw,
                    // so the result is empty.
                    if (fileName.Substring(7, 1) != "0" && alpha.ToList<char>().IndexOf(Convert.ToChar(fileName.Substring(7, 1))) > MaxSession)
                    {
                        MaxSession = alpha.ToList<char>().IndexOf(Convert.ToChar(fileName.Substring(7, 1)));
                    }

                    if (fileName.Substring(7, 1) != "0" && alpha.ToList<char>().IndexOf(Convert.ToChar(fileName.Substring(7, 1))) < MinSession)
                    {
                        MinSession = alpha.ToList<char>().IndexOf(Convert.ToChar(fileName.Substring(7, 1)));
                    }

                    // The year is the first two characters after the first dot, read as a number.
                    // So '05o' gives 5, and the name gets '5_' rather than '05_'.
                    if (Convert.ToInt32(fileName.Split('.')[1].Substring(0, 2)) < minYear)
                    {
                        minYear = Convert.ToInt32(fileName.Split('.')[1].Substring(0, 2));
                    }

                    if (Convert.ToInt32(fileName.Split('.')[1].Substring(0, 2)) > maxYear)
                    {
                        maxYear = Convert.ToInt32(fileName.Split('.')[1].Substring(0, 2));
                    }
                }

                // When the files span more than one year, the name uses the lowest year and the
                // highest day. When they share one year, it uses that year and the lowest day.
                // The session letters run from the highest down to the lowest.
                if (minYear != maxYear)
                {
                    // Across years the day shown is the highest one: files from day 365 of one
                    // year and day 1 of the next yield day 365 with the lower year.
                    yearFileName = minYear.ToString() + "_";
                    strDay = MaxDay.ToString();
                    if (MinSession != 30)
                    {
                        secondSes = alpha[MaxSession].ToString().ToLower();
                        firstSes = alpha[MinSession].ToString().ToLower();
                    }
                }
                else
                {
                    yearFileName = maxYear.ToString() + "_";
                    strDay = MinDay.ToString();
                    // Same year, different days: the letters go highest session first, so sessions
                    // a and c over days 122-123 give 'stat122ca.12_'. Same day: the else branch
                    // swaps them, so stat123a.12o and stat123c.12o give OutFolder +
                    // 'stat123ac.12_'.
                    if (MaxDay != MinDay && MinSession != 30)
                    {
                        secondSes = alpha[MaxSession].ToString().ToLower();
                        firstSes = alpha[MinSession].ToString().ToLower();
                    }
                    else
                    {
                        if (MinSession != 30)
                        {
                            secondSes = alpha[MinSession].ToString().ToLower();
                            firstSes = alpha[MaxSession].ToString().ToLower();
                        }
                    }
                }

                String FileSbf = "";

                // The day is left-padded to three digits: 5 becomes '005' and 42 becomes '042'.
                if (Convert.ToInt32(strDay) < 10)
                {
                    FileSbf = OutFolder + Sta + "00" + strDay + secondSes + firstSes + "." + yearFileName;
                }
                else
                {
                    if (Convert.ToInt32(strDay) < 100)
                    {
                        FileSbf = OutFolder + Sta + "0" + strDay + secondSes + firstSes + "." + yearFileName;
                    }
                    else
                    {
                        FileSbf = OutFolder + Sta + strDay + secondSes + firstSes + "." + yearFileName;
                    }
                }
                return FileSbf;
            }
            catch
            {
                return "";

            }
        }


        /// <summary>
        /// DefineFormat
        /// </summary>
        /// <param name="format"></param>
        /// <param name="Date"></param>
        /// <returns></returns>
        private static String DefineFormat(String format, DateTime Date)
        {
            // Expands one placeholder name, matched case-sensitively, into text for Date; an
            // unknown name returns null. 'h' maps hour 0-23 to a letter, 'wd' gives the day of
            // week as a number with Sunday as 0, and 'mmm' gives a three-letter English month.
            // 'yy', 'MM' and 'dd' come from DateTime.ToString.
            switch (format)
            {
                case "hh":
                    {
                        // Hour padded to two digits, so 7 gives '07'.
                        if (Date.Hour < 10)
                        {
                            return "0" + Date.Hour.ToString();
                        }
                        else
                        {
                            return Date.Hour.ToString();
                        }
                    }
                case "ddd":
                    {
                        // Day of year padded to three digits, so 9 gives '009' and 45 gives '045'.
                        if (Date.DayOfYear < 10)
                        {
                            return "00" + Date.DayOfYear.ToString();
                        }
                        else
                        {
                            if (Date.DayOfYear < 100)
                            {
                                return "0" + Date.DayOfYear.ToString();
                            }
                            else
                            {
                                return Date.DayOfYear.ToString();
                            }
                        }
                    }
                case "wwww":
                    {
                        // 1461 days in four years, one of them a leap year, comes to about 208.714
                        // weeks. The same rule is used here as in ConvertWeekTowToDate, so the two
                        // should be changed together.
                        double nbWeekPow4Y = (365 * 3 + 366) / 7.0; // 208,71428571428571428571428571429 
                        // Trace with Year - 1980 = 20, DayOfYear 10, not a Sunday: nbW4Year = 5.0,
                        // which is whole, so nbWYearCutted = 208.714*5 - 0.857 ≈ 1042.714 and the
                        // result is (int)(10/7 + 1042.714) = 1044. On a Sunday about 1/7 is added
                        // first, which can raise the result by one.
                        double nbW4Year = (Date.Year - 1980) / 4.0;

                        Int32 nbW4Year_Int = (Int32)nbW4Year;

                        double nbWYearCutted = (nbWeekPow4Y * nbW4Year_Int) - 0.8571428571428571;

                        double AddweekBissextile = 0.0;
                        if (Date.DayOfWeek == DayOfWeek.Sunday)
                        {
                            AddweekBissextile = 0.14285714285714285;
                        }
                        if (nbW4Year == nbW4Year_Int)
                        {
                            return ((int)(Date.DayOfYear / 7.0 + nbWYearCutted + AddweekBissextile)).ToString();
                        }
                        else
                        {
                            // This does the same day count as ConvertWeekTowToDate: 366 days for
                            // the first year of the block, 365 for each later full year, plus the
                            // day of the year, all divided by 7.
                            return ((int)((((nbW4Year - nbW4Year_Int) / 0.25 - 1) * 365 + 366 + Date.DayOfYear) / 7.0 + nbWYearCutted + AddweekBissextile)).ToString();
                        }
                    }

                case "wd":
                    {
                        return Convert.ToInt16(Date.DayOfWeek).ToString();
                    }
                case "h":
                    {
                        // alpha has 26 letters and Hour runs 0 to 23, so the index is always in
                        // range: hour 0 gives 'a' and hour 23 gives 'x'.
                        return alpha[Date.Hour].ToString();
                    }
                case "yy":
                    {
                        return Date.ToString("yy");
                    }
                case "yyyy":
                    {
                        return Date.Year.ToString();
                    }
                case "yyd":
                    {
                        return Date.ToString("yy") + "d";
                    }
                case "MM":
                    {
                        return Date.ToString("MM");
                    }
                case "mmm":
                    {
                        // Month is indexed from 0, hence Month - 1: month 1 gives 'Jan'.
                        return Month[Date.Month - 1];
                    }
                case "dd":
                    {
                        return Date.ToString("dd");
                    }
            }


            // Any name not listed above, including 'sta' when called directly, ends here.
            return null;
        }


        /// <summary>
        /// DefineFormat
        /// </summary>
        /// <param name="format"></param>
        /// <param name="Date"></param>
        /// <param name="sta"></param>
        /// <returns></returns>
        private static String DefineFormat(String format, DateTime Date, Station sta)
        {
            // Adds the station id tokens on top of the date tokens: 'sta' lower-cases the id and
            // 'STA' upper-cases it. Any other name falls through to the date-only overload, so sta
            // is only read when one of these two tokens appears.
            if (format == "sta")
            {
                return sta.id.ToLower();

            }
            if (format == "STA")
            {
                return sta.id.ToUpper();
            }

            return DefineFormat(format, Date);
        }

        /// <summary>
        /// Get list url path
        /// </summary>
        /// <param name="format"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="sta"></param>
        /// <param name="Ext"></param>
        /// <returns></returns>
        public static List<String> GetListUrlPath(String format, DateTime StartDate, DateTime EndDate, Station sta, string Ext)
        {
            // Walks hour by hour from StartDate, expands every {name} placeholder in '/' + format
            // + Ext for that hour, and collects each distinct result. A '%' in a result splits it
            // into several paths. For station id ABCD, format '{sta}{ddd}{h}' and Ext '.gz', hour
            // 1 of day 5 gives '/abcd005b.gz'.
            Boolean bEnd = false;
            Boolean EndsearchFormat = false;

            List<String> ListUrlPath = new List<string>();

            Int32 i = 0;

            Int32 indexLeft = -1;
            Int32 indexRight = -1;


            //First loop check all station and duration
            while (!bEnd)
            {
                DateTime currentDate = StartDate.AddHours(i);

                // The first hour past EndDate is still taken if its hour of day is not later than
                // EndDate's, and the loop then ends. With StartDate 10:00 and EndDate 12:30, hours
                // 10, 11 and 12 are taken and 13:00 breaks at once. With EndDate 23:30, the
                // following 00:00 is taken as the last step.
                if (currentDate > EndDate)
                {
                    if (currentDate.Hour > EndDate.Hour)
                    {
                        break;
                    }
                    else
                    {
                        bEnd = true;
                    }

                }


                String urlPath = "/" + format + Ext;
                //Second check all format component
                EndsearchFormat = false;
                // Each pass expands the first '{'...'}' pair found. Replace swaps every copy of
                // that placeholder at once, so a token used twice costs only one pass.
                while (!EndsearchFormat)
                {
                    indexLeft = urlPath.IndexOf(Convert.ToChar(SeparatorLeft));
                    indexRight = urlPath.IndexOf(Convert.ToChar(SeparatorRight));

                    if (indexLeft != -1 && indexRight != -1)
                    {
                        // DefineFormat returns null for an unknown name, and String.Replace with a
                        // null new value removes the text, so unknown placeholders vanish from the
                        // path.
                        urlPath = urlPath.Replace(urlPath.Substring(indexLeft, indexRight - indexLeft + 1), DefineFormat(urlPath.Substring(indexLeft + 1, indexRight - indexLeft - 1), currentDate, sta));
                    }
                    else
                    {
                        EndsearchFormat = true;
                    }

                }


                // With a daily template every hour of a day expands to the same path, so that path
                // is added once. The check compares the whole path before any '%' split, so pieces
                // added by AddRange are not compared with each other.
                if (!ListUrlPath.Contains(urlPath))
                {
                    if (urlPath.Contains("%"))
                    {
                        ListUrlPath.AddRange(urlPath.Split('%'));

                    }
                    else
                    {
                        ListUrlPath.Add(urlPath);

                    }


                }

                i += 1;

            }


            return ListUrlPath;
        }

        /// <summary>
        /// Lowercase a to z, used by DefineSbfFile for session letters and by the 'h' token for
        /// hours.
        /// </summary>
        private static Char[] alpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToLower().ToCharArray();
        /// <summary>
        /// Three-letter English month names indexed 0 to 11, read by the 'mmm' token.
        /// </summary>
        private static String[] Month = new String[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

        #endregion Public Methods
    }


    /// <summary>
    /// Holds integer constants for an LZW header layout. The class is sealed and its constructor is
    /// private, so it cannot be instantiated and the values are read through the class name.
    /// BIT_MASK 0x1f keeps the low five bits, which is enough to hold MAX_BITS 16.
    /// </summary>
    public sealed class LzwConstants
    {
        /// <summary>
        /// Magic number
        /// </summary>
        public const int MAGIC = 0x1f9d;

        /// <summary>
        /// Maximum number of bits per code
        /// </summary>
        public const int MAX_BITS = 16;

        /// <summary>
        /// Mask for the number of bits per code
        /// </summary>
        public const int BIT_MASK = 0x1f;

        /// <summary>
        /// Extended header flag
        /// </summary>
        public const int EXTENDED_MASK = 0x20;

        /// <summary>
        /// 0x60 covers bits 0x20 and 0x40, so it overlaps EXTENDED_MASK. Together with BIT_MASK
        /// 0x1f and BLOCK_MODE_MASK 0x80, it covers all eight bits of a byte.
        /// </summary>
        public const int RESERVED_MASK = 0x60;

        /// <summary>
        /// Use block mode for LZW encoding.
        /// </summary>
        public const int BLOCK_MODE_MASK = 0x80;

        /// <summary>
        /// The header size in bytes
        /// </summary>
        public const int HDR_SIZE = 3;

        /// <summary>
        /// Initial number of bits/code
        /// </summary>
        public const int INIT_BITS = 9;

        /// <summary>
        /// Private constructor
        /// </summary> 
        LzwConstants()
        { }
    }
}
