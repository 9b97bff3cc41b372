/*
 * Parses the lines of one JSON event block into ClassEvent and defines the XML-serializable shapes
 * for configuration, channel state and grid layout data. EventProcessor clears a ClassEvent at a
 * '{' line and feeds each inner line to NewLine, which picks one field by keyword and extracts its
 * value with a BrirarelCommon regex helper. It then checks Complete at the '}' line. The typed
 * properties parse the stored strings only when read, so malformed values surface as exceptions in
 * the reader of the property. The remaining classes hold no logic: their attributes decide
 * element, attribute and wrapper names for XmlSerializer, and the enums serialize by member name.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using ESprom.Taurus.Logging;

namespace Brirarel.Client
{
    /// <summary>
    /// Holds raw strings rather than parsed values; EventProcessor reuses one instance for every
    /// block.
    /// </summary>
    class ClassEvent
    {
        /// <summary>
        /// Event type identifiers as GUID strings; no member of this class reads them.
        /// </summary>
        public const string CameraConnectionLost = "00000000-0000-0000-0000-000000000033";
        public const string Connected = "8ee14b08-fc12-4b0f-a11b-3c859d4f4848";
        public const string PenetrationOff = "e37ac864-824f-4848-bc25-7dc87fb145c7";
        public const string ConnectionFailed = "ec94ad4b-6df0-4cd7-b2f7-9b4eff7e6413";

        public const string InfraredTempDistMoveOn = "b19168ea-f3bb-473d-96b8-e82d278b3e7e";
        public const string InfraredTempDistMoveOff = "8b5110f3-57d9-48f5-b3a2-ec698c9cff8d";

        public const string FalseAlarm = "eb0bb455-b85f-4ac4-851f-f30a11797579";
        public const string PenetrationOn = "e4b1f78d-35d6-4092-9fd8-72e66de82e01";

        public const string NvtsDetectionOff = "463fb0af-4273-40a1-bd42-90ce564d847a";
        public const string NvtsDetectionOn = "d99a411f-d0a6-42c4-b320-3c2dd0aa0821";

        public const string ThermalAnomalyOn = "d117a331-7aca-4202-ac47-02d33402f7b6";
        public const string SvtsDetectionOn = "e019878b-b965-4e21-950b-45ed99f7369e";
        public const string PlateRecognition = "c9d6d086-c965-4cf8-aef6-85b3894e3a4a";
        public const string SvtsUDetectionOn = "b0536c2f-2f09-4969-bf1a-9fb847b87d21";
        public const string SvtsUDetectionOff = "657129ca-ca95-4c20-8869-40e8fc910f50";
        public const string SvtsDetectionOff = "1ea1d5e9-5d33-4bfc-8c29-c934b0dbcefb";

        /// <summary>
        /// An empty string means the field was not seen in the current block.
        /// </summary>
        private string timestamp;
        private string channelId;
        /// <summary>
        /// eventId and streamtypes start as null and are not touched by Clear, so a block without
        /// those lines keeps the values from an earlier block.
        /// </summary>
        private string eventId;
        private string streamtypes;

        private string numberplate;

        /// <summary>
        /// Starts cleared, so Complete is false until a block supplies both required lines.
        /// </summary>
        public ClassEvent()
        {
            Clear();
        }

        public void Clear()
        {
            timestamp = "";
            channelId = "";
            numberplate = "";
        }

        /// <summary>
        /// True when both the Timestamp and ChannelId lines produced a match; EventId, Streamtypes
        /// and Numberplate do not count.
        /// </summary>
        public bool Complete()
        {
            return !(String.IsNullOrEmpty(timestamp) || String.IsNullOrEmpty(channelId));
        }

        /// <summary>
        /// Tests keywords in a fixed order and stores only the first hit, so a line holding both
        /// 'EventId' and 'ChannelId' sets eventId alone. The keyword test is case-sensitive, and
        /// lines with no keyword are ignored. A failed extraction stores an empty string.
        /// </summary>
        public void NewLine(string s)
        {
            if (s.IndexOf("Timestamp") >= 0)
            {
                timestamp = BrirarelCommon.GetTime(s);
            }

            else if (s.IndexOf("EventId") >= 0)
            {
                eventId = BrirarelCommon.GetGuid(s);
            }
            else if (s.IndexOf("ChannelId") >= 0)
            {
                channelId = BrirarelCommon.GetGuid(s);
            }
            else if (s.IndexOf("Streamtypes") >= 0)
            {
                streamtypes = BrirarelCommon.GetStreamTypes(s);
            }
            else if (s.IndexOf("Numberplate") >= 0)
            {
                numberplate = BrirarelCommon.GetPlatenumber(s);
            }
        }

        /// <summary>
        /// Parsed on every read with an exact format that needs two digits for day, month, hour,
        /// minute and second, while GetTime also extracts one-digit parts. An empty value throws
        /// FormatException.
        /// </summary>
        public DateTime Timestamp => DateTime.ParseExact(timestamp, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Guid.Parse throws FormatException on an empty value; EventId throws
        /// ArgumentNullException before any EventId line has been seen.
        /// </summary>
        public Guid ChannelId => Guid.Parse(channelId);

        public Guid EventId => Guid.Parse(eventId);

        public String Streamtypes => streamtypes;

        public String Numberplate => numberplate;
    }

    /// <summary>
    /// XmlSerializer ignores [Serializable]; XmlRoot names the element when a ChannelState is the
    /// document root.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRoot(ElementName = "ChannelState")]
    public class ChannelState
    {
        private Guid id;

        private bool isRecordingOn;

        /// <summary>
        /// Written as a StreamsStates wrapper whose children are named Stream, after the XmlType of
        /// XmlStream.
        /// </summary>
        private List<XmlStream> streamsStates;

        [System.Xml.Serialization.XmlElement("Id")]
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        [System.Xml.Serialization.XmlElement("IsRecordingOn")]
        public bool IsRecordingOn
        {
            get { return isRecordingOn; }
            set { isRecordingOn = value; }
        }

        [System.Xml.Serialization.XmlArray("StreamsStates")]
        public List<XmlStream> StreamsStates
        {
            get { return streamsStates; }
            set { streamsStates = value; }
        }
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "Stream")]
    public class XmlStream
    {
        private string type;

        private string state;

        [System.Xml.Serialization.XmlElement("Type")]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        [System.Xml.Serialization.XmlElement("State")]
        public string State
        {
            get { return state; }
            set { state = value; }
        }
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "XmlGridInfo ")]
    public class XmlGridInfo
    {
        private string gridType;

        private List<CellState> cells;

        [System.Xml.Serialization.XmlElement("GridType")]
        public string GridType
        {
            get { return gridType; }
            set { gridType = value; }
        }

        [System.Xml.Serialization.XmlArray("Cells")]
        public List<CellState> Cells
        {
            get { return cells; }
            set { cells = value; }
        }
    }

    /// <summary>
    /// One grid cell; each property maps to a child element of the same name.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "CellState")]
    public class CellState
    {
        private int index;

        private bool isEmpty;

        private Guid channelId;

        private string viewer;

        [System.Xml.Serialization.XmlElement("Index")]
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        [System.Xml.Serialization.XmlElement("IsEmpty")]
        public bool IsEmpty
        {
            get { return isEmpty; }
            set { isEmpty = value; }
        }

        [System.Xml.Serialization.XmlElement("ChannelId")]
        public Guid ChannelId
        {
            get { return channelId; }
            set { channelId = value; }
        }

        [System.Xml.Serialization.XmlElement("Viewer")]
        public string Viewer
        {
            get { return viewer; }
            set { viewer = value; }
        }
    }

    /// <summary>
    /// Scalar values become attributes of the Configuration element; the two lists become Servers
    /// and Channels wrappers with ServerInfo and ChannelInfo children.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "Configuration")]
    public class XmlConfig
    {
        private Guid id;

        private Guid senderId;

        private int revNum;

        private DateTime timestamp;

        private int xmlProtocolVersion;

        private string serverVersion;

        private List<XmlServerInfo> servers;

        private List<XmlChannelInfo> channels;

        /// <summary>
        /// Holds the top of the SecObjectInfo tree, written as a RootSecurityObject element.
        /// </summary>
        [System.Xml.Serialization.XmlElement("RootSecurityObject")]
        public XmlSecObjectInfo RootSecObject { get; set; }

        private XmlMobileServerInfo mobileServerInfo;

        [System.Xml.Serialization.XmlAttribute("Id")]
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        [System.Xml.Serialization.XmlAttribute("SenderId")]
        public Guid SenderId
        {
            get { return senderId; }
            set { senderId = value; }
        }

        [System.Xml.Serialization.XmlAttribute("Revision")]
        public int RevNum
        {
            get { return revNum; }
            set { revNum = value; }
        }

        /// <summary>
        /// XmlSerializer writes a DateTime attribute in xs:dateTime form.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Timestamp")]
        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        [System.Xml.Serialization.XmlAttribute("XMLProtocolVersion")]
        public int XmlProtocolVersion
        {
            get { return xmlProtocolVersion; }
            set { xmlProtocolVersion = value; }
        }

        [System.Xml.Serialization.XmlAttribute("ServerVersion")]
        public string ServerVersion
        {
            get { return serverVersion; }
            set { serverVersion = value; }
        }

        [System.Xml.Serialization.XmlArray("Servers")]
        public List<XmlServerInfo> Servers
        {
            get { return servers; }
            set { servers = value; }
        }

        [System.Xml.Serialization.XmlArray("Channels")]
        public List<XmlChannelInfo> Channels
        {
            get { return channels; }
            set { channels = value; }
        }

        /// <summary>
        /// Has no XML attribute, so it serializes as a child element named MobileServerInfo.
        /// </summary>
        public XmlMobileServerInfo MobileServerInfo
        {
            get { return mobileServerInfo; }
            set { mobileServerInfo = value; }
        }
    }

    /// <summary>
    /// XmlElement on the list removes the wrapper: each ChannelState is a direct child, so a
    /// document of repeated ChannelState elements fills this list.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "ArrayOfChannelState")]
    public class ArrayOfChannelState
    {
        private List<ChannelState> channelState;

        [System.Xml.Serialization.XmlElement(ElementName = "ChannelState")]
        public List<ChannelState> ChannelState
        {
            get { return channelState; }
            set { channelState = value; }
        }
    }

    /// <summary>
    /// Recursive tree: each node lists child nodes and the channel ids under it, and its public
    /// fields are serialized like properties.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "SecObjectInfo")]
    public class XmlSecObjectInfo
    {
        private Guid _id;

        private string _name;

        [System.Xml.Serialization.XmlArray("ChildSecurityObjects")]
        public List<XmlSecObjectInfo> ChildSecObjects;

        /// <summary>
        /// Each Guid is written as a ChannelId element inside the ChildChannels wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(ElementName = "ChannelId", Type = typeof(Guid))]
        [System.Xml.Serialization.XmlArray("ChildChannels")]
        public List<Guid> ChildChannels;

        [System.Xml.Serialization.XmlAttribute("Id")]
        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }

    /// <summary>
    /// All scalar settings are attributes of a ChannelInfo element; only Streams becomes a child
    /// wrapper with StreamInfo items.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "ChannelInfo")]
    public class XmlChannelInfo
    {
        private Guid id;

        private string name;

        private string deviceInfo;

        private Guid attachedToServer;

        private bool isDisabled;

        private bool isSoundOn;

        private bool isArchivingEnabled;

        private bool isSoundArchivingEnabled;

        private bool allowedRealtime;

        private bool allowedArchive;

        private bool isPtzOn;

        private bool isTransmitSoundOn;

        private string archiveMode;

        private List<XmlStreamInfo> streams;

        [System.Xml.Serialization.XmlAttribute("Id")]
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [System.Xml.Serialization.XmlAttribute("DeviceInfo")]
        public string DeviceInfo
        {
            get { return deviceInfo; }
            set { deviceInfo = value; }
        }

        [System.Xml.Serialization.XmlAttribute("AttachedToServer")]
        public Guid AttachedToServer
        {
            get { return attachedToServer; }
            set { attachedToServer = value; }
        }

        [System.Xml.Serialization.XmlAttribute("IsDisabled")]
        public bool IsDisabled
        {
            get { return isDisabled; }
            set { isDisabled = value; }
        }

        [System.Xml.Serialization.XmlAttribute("IsSoundOn")]
        public bool IsSoundOn
        {
            get { return isSoundOn; }
            set { isSoundOn = value; }
        }

        [System.Xml.Serialization.XmlAttribute("IsArchivingEnabled")]
        public bool IsArchivingEnabled
        {
            get { return isArchivingEnabled; }
            set { isArchivingEnabled = value; }
        }

        [System.Xml.Serialization.XmlAttribute("IsSoundArchivingEnabled")]
        public bool IsSoundArchivingEnabled
        {
            get { return isSoundArchivingEnabled; }
            set { isSoundArchivingEnabled = value; }
        }

        [System.Xml.Serialization.XmlAttribute("AllowedRealtime")]
        public bool AllowedRealtime
        {
            get { return allowedRealtime; }
            set { allowedRealtime = value; }
        }

        [System.Xml.Serialization.XmlAttribute("AllowedArchive")]
        public bool AllowedArchive
        {
            get { return allowedArchive; }
            set { allowedArchive = value; }
        }

        [System.Xml.Serialization.XmlAttribute("IsPtzOn")]
        public bool IsPtzOn
        {
            get { return isPtzOn; }
            set { isPtzOn = value; }
        }

        [System.Xml.Serialization.XmlAttribute("IsTransmitSoundOn")]
        public bool IsTransmitSoundOn
        {
            get { return isTransmitSoundOn; }
            set { isTransmitSoundOn = value; }
        }

        [System.Xml.Serialization.XmlAttribute("ArchiveMode")]
        public string ArchiveMode
        {
            get { return archiveMode; }
            set { archiveMode = value; }
        }

        [System.Xml.Serialization.XmlArray("Streams")]
        public List<XmlStreamInfo> Streams
        {
            get { return streams; }
            set { streams = value; }
        }
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "ServerInfo")]
    public class XmlServerInfo
    {
        private Guid id;

        private string name;

        private string url;

        private string connectionUrl;

        [System.Xml.Serialization.XmlAttribute("Id")]
        public Guid Id
        {
            get { return id; }
            set { id = value; }
        }

        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [System.Xml.Serialization.XmlAttribute("Url")]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        [System.Xml.Serialization.XmlAttribute("ConnectionUrl")]
        public string ConnectionUrl
        {
            get { return connectionUrl; }
            set { connectionUrl = value; }
        }
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "StreamInfo")]
    public class XmlStreamInfo
    {
        /// <summary>
        /// Unset fields hold the first enum members: Main, NotSelected and None.
        /// </summary>
        private StreamTypes streamType;

        private VideoStreamFormats streamFormat;

        private RotationModes rotationMode;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor, since declaring the three-argument
        /// one removes the implicit default.
        /// </summary>
        public XmlStreamInfo() { }

        public XmlStreamInfo(StreamTypes streamType, VideoStreamFormats streamFormat, RotationModes rotationMode)
        {
            this.streamType = streamType;
            this.streamFormat = streamFormat;
            this.rotationMode = rotationMode;
        }

        /// <summary>
        /// Enum attributes are written by member name, for example StreamType="Alternative".
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("StreamType")]
        public StreamTypes StreamType
        {
            get { return streamType; }
            set { streamType = value; }
        }

        [System.Xml.Serialization.XmlAttribute("StreamFormat")]
        public VideoStreamFormats StreamFormat
        {
            get { return streamFormat; }
            set { streamFormat = value; }
        }

        [System.Xml.Serialization.XmlAttribute("RotationMode")]
        public RotationModes RotationMode
        {
            get { return rotationMode; }
            set { rotationMode = value; }
        }
    }

    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "MobileServerInfo")]
    public class XmlMobileServerInfo
    {
        private bool isEnabled;

        private bool isProxyEnabled;

        /// <summary>
        /// Port and FpsLimit stay 0 when the attribute is absent from the XML.
        /// </summary>
        private int port;

        private bool usePFrames;

        private int fpsLimit;

        private string lowResolution;

        private string middleResolution;

        private string highResolution;

        private List<GatewayResolution> resolutions;

        [System.Xml.Serialization.XmlAttribute("IsEnabled")]
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        [System.Xml.Serialization.XmlAttribute("IsProxyEnabled")]
        public bool IsProxyEnabled
        {
            get { return isProxyEnabled; }
            set { isProxyEnabled = value; }
        }

        [System.Xml.Serialization.XmlAttribute("Port")]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        [System.Xml.Serialization.XmlAttribute("UsePFrames")]
        public bool UsePFrames
        {
            get { return usePFrames; }
            set { usePFrames = value; }
        }

        [System.Xml.Serialization.XmlAttribute("FpsLimit")]
        public int FpsLimit
        {
            get { return fpsLimit; }
            set { fpsLimit = value; }
        }

        [System.Xml.Serialization.XmlAttribute("LowResolution")]
        public string LowResolution
        {
            get { return lowResolution; }
            set { lowResolution = value; }
        }

        [System.Xml.Serialization.XmlAttribute("MiddleResolution")]
        public string MiddleResolution
        {
            get { return middleResolution; }
            set { middleResolution = value; }
        }

        [System.Xml.Serialization.XmlAttribute("HighResolution")]
        public string HighResolution
        {
            get { return highResolution; }
            set { highResolution = value; }
        }

        [System.Xml.Serialization.XmlArray("Resolutions")]
        public List<GatewayResolution> Resolutions
        {
            get { return resolutions; }
            set { resolutions = value; }
        }
    }

    /// <summary>
    /// All auto-properties are attributes of a ResolutionInfo element; Type is Low unless set.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlType(TypeName = "ResolutionInfo")]
    public class GatewayResolution
    {
        [System.Xml.Serialization.XmlAttribute("Width")]
        public int Width { get; set; }

        [System.Xml.Serialization.XmlAttribute("Height")]
        public int Height { get; set; }

        [System.Xml.Serialization.XmlAttribute("IsEnabled")]
        public bool IsEnabled { get; set; }

        [System.Xml.Serialization.XmlAttribute("FpsLimit")]
        public int FpsLimit { get; set; }

        [System.Xml.Serialization.XmlAttribute("UsePFrames")]
        public bool UsePFrames { get; set; }

        [System.Xml.Serialization.XmlAttribute("Type")]
        public ResolutionTypes Type { get; set; }
    }








    /// <summary>
    /// Underlying values follow declaration order, Main 0 to SecondAlternative 2; XML uses the
    /// names.
    /// </summary>
    public enum StreamTypes
    {
        Main,
        Alternative,
        SecondAlternative
    }

    public enum VideoStreamFormats
    {
        /// <summary>
        /// формат не выбран
        /// </summary>
        NotSelected,

        /// <summary>
        /// формат потока - MJPEG
        /// </summary>
        MJPEG,

        /// <summary>
        /// формат потока - MPEG4 (Part 2)
        /// </summary>
        MPEG4_Part2,

        /// <summary>
        /// формат потока - H264
        /// </summary>
        H264,

        /// <summary>
        /// формат потока - H265
        /// </summary>
        Hevc
    }

    public enum RotationModes
    {
        None,
        By90ClockwiseDegree,
        By90AntiClockwiseDegree,
        By180Degree
    }

    public enum ResolutionTypes
    {
        Low,
        Middle,
        High,
        Original
    }

    /// <summary>
    /// Static helpers; each regex helper returns the first match, or an empty string when nothing
    /// matches.
    /// </summary>
    public class BrirarelCommon
    {
        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes as uppercase hex: 16 bytes give 32 characters,
        /// two per byte, so 0x0A becomes "0A". Null or empty input yields an empty string without
        /// hashing.
        /// </summary>
        public static string GetEncodedPassword(string Password)
        {
            if (!String.IsNullOrEmpty(Password))
            {
                StringBuilder rv = new StringBuilder(32);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

                byte[] dataHash = md5.ComputeHash(Encoding.UTF8.GetBytes(Password));
                foreach (byte b in dataHash)
                {
                    rv.Append(b.ToString("X2"));
                }

                return rv.ToString();
            }
            return "";
        }

        public static string GetTime(string s)
        {
            // Accepts one or two digits for day, month and time parts and four for the year,
            // joined by dots, a space and colons. Only the whole match is returned, not the inner
            // hour group.
            return Regex.Match(s, @"([0-9]{1,2}\.[0-9]{1,2}\.[0-9]{4} ([0-9]{1,2}):[0-9]{1,2}:[0-9]{1,2})").Value;
        }

        public static string GetGuid(string s)
        {
            // Matches the hyphenated 8-4-4-4-12 form in either letter case; the first GUID in the
            // line wins.
            return Regex.Match(s, @"[A-F0-9]{8}(?:-[A-F0-9]{4}){3}-[A-F0-9]{12}", RegexOptions.IgnoreCase).Value;
        }
        
        public static string GetStreamTypes(string s)
        {
            // Returns the letters directly followed by a quote and closing bracket. In
            // ["Video","Audio"] only Audio qualifies, and a line without a quote followed by "]"
            // gives an empty string.
            return Regex.Match(s, @"(?!\[\u0022)[a-zA-Z]+(?=\u0022\])").Value;
        }

        public static string GetPlatenumber(string s)
        {
            // These characters are removed anywhere in the line, including inside the plate value.
            List<char> badChars = new List<char>();
            badChars.Add('@');
            badChars.Add('_');
            badChars.Add(',');
            badChars.Add('.');
            badChars.Add('\\');
            badChars.Add('\"');
            var temp = s;
            foreach (char ch in badChars)
            {
                temp = temp.Replace(ch.ToString(), string.Empty);
            }
            // Skips the first colon and the one character after it. For "Numberplate": "A123BC",
            // the removal leaves Numberplate: A123BC; the colon sits at 11, the cut at 13, giving
            // A123BC. Without a colon, IndexOf gives -1 and the result starts at index 1.
            return temp.Substring(temp.IndexOf(":") + 2);
        }

        /// <summary>
        /// Consumes exactly five lines from the caller's reader, so later reads start after them,
        /// and judges only the third: it must be non-empty and contain Success after its first
        /// character.
        /// </summary>
        public static bool CheckProlog(StringReader stringReader)
        {
            try
            {
                //result?xml version="1.0" encoding="utf-8"?
                stringReader.ReadLine();
                //Wesp?Status="Begin">
                stringReader.ReadLine();
                //<Result Status="Success" ErrorCode="0" ErrorText="" />
                string s = stringReader.ReadLine();
                //<Result Thumbnail="
                stringReader.ReadLine();
                //<Result CameraSupportsCompression="true"
                stringReader.ReadLine();
                //что-то проверим в строке s и вернем true или false
                return s.Length > 0 && s.IndexOf("Success") > 0;
            }
            catch (Exception exc)
            {
                // A reply with fewer than three lines leaves s null; the resulting exception is
                // logged here and the method returns false.
                Logger.LogInfo(exc.Source, exc.Message);
            }
            return false;
        }
    }
}
