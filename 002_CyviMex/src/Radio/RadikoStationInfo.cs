/*
 * Groups one area code and one service string with five string arrays in a value type, so struct
 * copies share the same array instances.
 */
using System.Web;
using System.Windows.Forms;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using CyviMex.Common;
using WebSocket4Net;

namespace CyviMex.Radio
{
	#region RadikoStationInfo

	internal struct RadikoStationInfo
	{
		public string AriaCode;
		public string[] Name;
		public string[] ID;
		public string[] Image;
		public string[] AreaFree;
		public string[] TimeFree;
		public string Service;
	}

	#endregion
}
