/*
 * Small value types and lookup tables that turn the area and station choices of the NHK radio
 * source into the strings the fetching code needs. Each list item class carries an id and a
 * display name, and its ToString returns the name, so a control that shows items by ToString shows
 * the name. Station ids have the form area_channel, such as "osaka_fm". RadiruAreaKey maps the
 * area part to a key string, RadiruChannel maps the channel part to a channel code, and
 * GetMediaCodeFromId maps some of those codes further.
 */
using CyviMex.Common;
using System;


namespace CyviMex.Radio
{
    #region エリアSelect取得用

    /// <summary>
    /// Both values are set once in the constructor and exposed read-only.
    /// </summary>
    public class ListRadioServiceItem
    {
        private string m_id = "";
        private string m_name = "";

        public ListRadioServiceItem(string id, string name)
        {
            m_id = id;
            m_name = name;
        }

        public string Id
        {
            get
            {
                return m_id;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public override string ToString()
        {
            return m_name;
        }
    }

    #endregion

    #region 放送局Select取得用

    public class ListStationItem
    {
        private string m_id = "";
        private string m_ch = "";
        private string m_name = "";
        private string m_service = "";

        /// <summary>
        /// ch is optional and defaults to an empty string; the arguments come in the order service,
        /// id, name, ch, which is not the order the fields are declared.
        /// </summary>
        public ListStationItem(string service, string id, string name,string ch="")
        {
            m_service = service;
            m_id = id;
            m_ch = ch;
            m_name = name;
        }

        public string Id
        {
            get
            {
                return m_id;
            }
        }
        public string Ch
        {
            get
            {
                return m_ch;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public string Service
        {
            get
            {
                return m_service;
            }
        }

        public override string ToString()
        {
            return m_name;
        }
    }
    #endregion

    #region エリアSelect取得用

    /// <summary>
    /// Unlike the other item classes, its fields are public, so Id and Name can change after
    /// construction through m_id and m_name.
    /// </summary>
    public class ListAreaInfo
    {
        public string m_name;
        public string m_id;

        public ListAreaInfo(string id, string name)
        {
            m_id = id;
            m_name = name;
        }

        public string Id
        {
            get
            {
                return m_id;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }
        public override string ToString()
        {
            return m_name;
        }
    }
    #endregion

    class RadiruStasionInfo
    {
        public string Name;
        public string ID;
        /// <summary>
        /// Every instance starts with this service name unless the field is reassigned.
        /// </summary>
        public string Service = "nhknetradio";

        public RadiruStasionInfo(string id, string name)
        {
            ID = id;
            Name = name;
        }
    }

    static class RadiruAreaKey
    {
        /// <summary>
        /// An id not in the list, including null, falls through to default and gets the same key as
        /// "tokyo".
        /// </summary>
        public static string GetKeyFromId(string id)
        {
            string key = "";
            switch (id)
            {
                case "tokyo":
                    key = "130";
                    break;
                case "sapporo":
                    key = "010";
                    break;
                case "sendai":
                    key = "040";
                    break;
                case "nagoya":
                    key = "230";
                    break;
                case "osaka":
                    key = "270";
                    break;
                case "hiroshima":
                    key = "340";
                    break;
                case "matsuyama":
                    key = "380";
                    break;
                case "fukuoka":
                    key = "400";
                    break;
                default:
                    key = "130";
                    break;
            }

            return key;
        }
    }

    static class RadiruChannel
    {
        /// <summary>
        /// The switches below compare against these values, so each constant must stay distinct.
        /// </summary>
        public const string NHK1 = "n1";
        public const string NHK2 = "n2";
        public const string NHKFM = "n3";
        public const string NHKOnDemand = "ondemand";
        public const string NHKGogaku = "gogaku";
        public const string NHK1OnDemand = "n1ondemand";
        public const string NHK2OnDemand = "n2ondemand";
        public const string NHKFMOnDemand = "n3ondemand";
        public const string NHKGogakuOnDemand = "gogakuondemand";

        /// <summary>
        /// Takes the text after the first underscore: "tokyo_r1" gives "r1", which maps to "n1". An
        /// id with no underscore makes ids[1] throw IndexOutOfRangeException, and an unmatched
        /// suffix keeps the NHK1 value.
        /// </summary>
        public static string GetChannelFromId(string id)
        {

            string channel = NHK1;
            string[] ids = id.Split('_');
            switch (ids[1])
            {
                case "r1":
                    channel = NHK1;
                    break;
                case "r2":
                    channel = NHK2;
                    break;
                case "fm":
                    channel = NHKFM;
                    break;
                case ("ondemand"):
                    channel = NHKOnDemand;
                    break;
                case ("gogaku"):
                    channel = NHKGogaku;
                    break;
                case "r1ondemand":
                    channel = NHK1OnDemand;
                    break;
                case "r2ondemand":
                    channel = NHK2OnDemand;
                    break;
                case "fmondemand":
                    channel = NHKFMOnDemand;
                    break;
                case ("gogakuondemand"):
                    channel = NHKGogakuOnDemand;
                    break;
            }


            return channel;
        }
        /// <summary>
        /// Expects a channel code from GetChannelFromId, not a station id: "n2" gives "06", and any
        /// other code, the ondemand ones included, falls back to "05".
        /// </summary>
        public static string GetMediaCodeFromId(string id)
        {

            string mediaCode = "05";
            switch (id)
            {
                case NHK1:
                    mediaCode = "05";
                    break;
                case NHK2:
                    mediaCode = "06";
                    break;
                case NHKFM:
                    mediaCode = "07";
                    break;
            }


            return mediaCode;
        }
    }
    /// <summary>
    /// Uses the same area_channel parsing as RadiruChannel, but knows only r1, r2 and fm and
    /// returns the net-prefixed codes; any other suffix yields "netr1".
    /// </summary>
    static class RadiruChannelOld
    {
        public const string NHK1 = "netr1";
        public const string NHK2 = "netr2";
        public const string NHKFM = "netfm";

        public static string GetChannelFromId(string id)
        {
            string channel = NHK1;
            string[] ids = id.Split('_');
            switch (ids[1])
            {
                case "r1":
                    channel = NHK1;
                    break;
                case "r2":
                    channel = NHK2;
                    break;
                case "fm":
                    channel = NHKFM;
                    break;
            }
            return channel;
        }
    }
}
