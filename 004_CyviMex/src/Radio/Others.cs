/*
 * Supplies fixed RadioStation descriptions for stations that have no channel list of their own.
 * Each factory method builds a new RadioStation with one key string in Id, Ch and Service, a
 * display name, an image URL read from a static field of the matching station class, and an area
 * whose Id and Name are empty. GetStationCollection gathers eight of these factories into a list.
 */
using System.Collections.Generic;

using CyviMex.Radio;

namespace CyviMex.Radio
{
    class Others
    {
        /// <summary>
        /// Holds eight stations, in the order listed; every call builds new objects, so callers can
        /// change them freely.
        /// </summary>
        public static List<RadioStation> GetStationCollection()
        {
            return new List<RadioStation>
            {
                GetAGStation(),
                GetOnsenStation(),
                GetShoutcastStation(),
                GetBackstageCafeStation(),
                GetWREPStation(),
                GetShibuyacrossfmStation(),
                GetAmebaRadioStation(),
                GetNonstopCasiopeaStation()
            };
        }

        /// <summary>
        /// Id, Ch and Service share the key "ag"; the image comes from Ag.agImageUrl.
        /// </summary>
        public static RadioStation GetAGStation()
        {
            RadioStation s = new RadioStation();
            RadioStationArea a = new RadioStationArea();
            s.Id = "ag";
            s.Ch = "ag";
            s.Service = "ag";
            s.Name = "超！A&G＋";
            s.Image = Ag.agImageUrl;
            a.Id = "";
            a.Name = "";
            s.Area = a;

            return s;
        }

        /// <summary>
        /// Same pattern with the key "ottava" and Ottava.imageUrl.
        /// </summary>
        public static RadioStation GetOttavaStation()
        {
            RadioStation s = new RadioStation();
            RadioStationArea a = new RadioStationArea();
            s.Id = "ottava";
            s.Ch = "ottava";
            s.Service = "ottava";
            s.Name = "OTTAVA(オッターヴァ)";
            s.Image = Ottava.imageUrl;
            a.Id = "";
            a.Name = "";
            s.Area = a;

            return s;
        }

        /// <summary>
        /// The key "Onsen" starts with a capital letter, written the same way in all three fields.
        /// </summary>
        public static RadioStation GetOnsenStation()
        {
            RadioStation s = new RadioStation();
            RadioStationArea a = new RadioStationArea();
            s.Id = "Onsen";
            s.Ch = "Onsen";
            s.Service = "Onsen";
            s.Name = "音泉";
            s.Image = Onsen.imageUrl;
            a.Id = "";
            a.Name = "";
            s.Area = a;

            return s;
        }

        /// <summary>
        /// The key and the display name are the same text.
        /// </summary>
        public static RadioStation GetShoutcastStation()
        {
            RadioStation s = new RadioStation();
            RadioStationArea a = new RadioStationArea();
            s.Id = "Shoutcast";
            s.Ch = "Shoutcast";
            s.Service = "Shoutcast";
            s.Name = "Shoutcast";
            s.Image = Shoutcast.imageUrl;
            a.Id = "";
            a.Name = "";
            s.Area = a;

            return s;
        }

        /// <summary>
        /// The key uses a lower-case first letter, "backstageCafe"; the image comes from
        /// BackstageCafe.imageUrl.
        /// </summary>
        public static RadioStation GetBackstageCafeStation()
        {
            RadioStation s = new RadioStation();
            RadioStationArea a = new RadioStationArea();
            s.Id = "backstageCafe";
            s.Ch = "backstageCafe";
            s.Service = "backstageCafe";
            s.Name = "Backstage Café";
            s.Image = BackstageCafe.imageUrl;
            a.Id = "";
            a.Name = "";
            s.Area = a;

            return s;
        }

        /// <summary>
        /// The key and the display name are both "WREP"; the image comes from Wrep.imageUrl.
        /// </summary>
        public static RadioStation GetWREPStation()
        {
            RadioStation s = new RadioStation();
            RadioStationArea a = new RadioStationArea();
            s.Id = "WREP";
            s.Ch = "WREP";
            s.Service = "WREP";
            s.Name = "WREP";
            s.Image = Wrep.imageUrl;
            a.Id = "";
            a.Name = "";
            s.Area = a;

            return s;
        }

        /// <summary>
        /// Same pattern with the key "FmSetagaya" and FmSetagaya.imageUrl.
        /// </summary>
        public static RadioStation GetFmSetagayaStation()
        {
            RadioStation s = new RadioStation();
            RadioStationArea a = new RadioStationArea();
            s.Id = "FmSetagaya";
            s.Ch = "FmSetagaya";
            s.Service = "FmSetagaya";
            s.Name = "エフエム世田谷";
            s.Image = FmSetagaya.imageUrl;
            a.Id = "";
            a.Name = "";
            s.Area = a;

            return s;
        }

        /// <summary>
        /// The key is "ShibuyaCrossFM", while the method name writes it as Shibuyacrossfm.
        /// </summary>
        public static RadioStation GetShibuyacrossfmStation()
        {
            RadioStation s = new RadioStation();
            RadioStationArea a = new RadioStationArea();
            s.Id = "ShibuyaCrossFM";
            s.Ch = "ShibuyaCrossFM";
            s.Service = "ShibuyaCrossFM";
            s.Name = "渋谷クロスFM";
            s.Image = ShibuyaCrossFM.imageUrl;
            a.Id = "";
            a.Name = "";
            s.Area = a;

            return s;
        }

        /// <summary>
        /// The key "AmebaRadio" differs from the display name; the image comes from
        /// Abema.imageUrlRadio.
        /// </summary>
        public static RadioStation GetAmebaRadioStation()
        {
            RadioStation s = new RadioStation();
            RadioStationArea a = new RadioStationArea();
            s.Id = "AmebaRadio";
            s.Ch = "AmebaRadio";
            s.Service = "AmebaRadio";
            s.Name = "ABEMA RADIOチャンネル";
            s.Image = Abema.imageUrlRadio;
            a.Id = "";
            a.Name = "";
            s.Area = a;

            return s;
        }

        /// <summary>
        /// The key is the lower-case "nonstopcasiopea"; the image comes from
        /// NonstopCasiopea.imageUrl.
        /// </summary>
        public static RadioStation GetNonstopCasiopeaStation()
        {
            RadioStation s = new RadioStation();
            RadioStationArea a = new RadioStationArea();
            s.Id = "nonstopcasiopea";
            s.Ch = "nonstopcasiopea";
            s.Service = "nonstopcasiopea";
            s.Name = "Nonstop Casiopea";
            s.Image = NonstopCasiopea.imageUrl;
            a.Id = "";
            a.Name = "";
            s.Area = a;

            return s;
        }
    }
}
