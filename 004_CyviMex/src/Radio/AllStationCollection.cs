using System.Threading.Tasks;

namespace CyviMex.Radio
{
    /// <summary>
    /// radiko の全国の放送局（局の検索用）。接続元のエリアの局は AreaFree を "1"（聴ける）にする。
    /// </summary>
    public class AllStationCollection : StationCollection
    {
        /// <summary>
        /// どのエリアから見た一覧か
        /// </summary>
        public string AreaId { get; private set; }

        /// <summary>
        /// エリアが同じで中身があれば今の一覧をそのまま返し、そうでなければ取り直す。
        /// </summary>
        public static async Task<AllStationCollection> Refresh(AllStationCollection current, string areaId)
        {
            if (current != null && current.AreaId == areaId && current.Count > 0)
            {
                return current;
            }
            RadikoInfo radiko = new RadikoInfo();
            AllStationCollection all = new AllStationCollection();
            all.AreaId = areaId;
            foreach (RadioStation station in await radiko.getRadikoAllStationInfo())
            {
                if (station.Area != null && station.Area.Id == areaId)
                {
                    station.AreaFree = "1";
                }
                all.Add(station);
            }
            return all;
        }
    }
}
