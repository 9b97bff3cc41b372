/*
 * Data classes for REST payloads: PTZ pan, tilt and zoom speeds, and archive record intervals
 * whose text bounds are parsed into DateTime values on demand.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VelraRia.SDK
{

    public class PtzVector
    {
        public PtzVector(int pan, int tilt, int zoom)
        {
            PanSpeed = pan;
            TiltSpeed = tilt;
            ZoomSpeed = zoom;
        }

        public int ZoomSpeed { get; set; }
        public int PanSpeed { get; set; }
        public int TiltSpeed { get; set; }
    }

    public class ArchiveRecordInfo
    {
        public List<Intervals> intervals { get; set; }
    }


    public class Intervals
    {
        public string begin { get; set; }
        public string end { get; set; }

        [JsonIgnore]
        public DateTime Start => DateTime.ParseExact(begin.Split(new char[] { '.' }).ToList().First(), "yyyyMMddTHHmmss", CultureInfo.InvariantCulture);
        [JsonIgnore]
        public DateTime Stop => DateTime.ParseExact(end.Split(new char[] { '.' }).ToList().First(), "yyyyMMddTHHmmss", CultureInfo.InvariantCulture);
    }

}
