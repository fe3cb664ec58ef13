/*
 * Pairs one area code with two string arrays, and copying the struct shares those arrays rather
 * than duplicating them.
 */
using System.Xml.XPath;
using System.Windows.Forms;
using System.Management;
using Microsoft.Win32.TaskScheduler;
using System.Web.Script.Serialization;

namespace CyviMex.RecRadio
{
	#region RadikoAreaInfo

	internal struct RadikoAreaInfo
	{
		public string AriaCode;
		public string[] Name;
		public string[] ID;
	}

	#endregion
}
