/*
 * Builds a plain-text system report from WMI queries, environment APIs and network interfaces, for
 * display or attachment. GetPCInfoString resets the shared pcinfo object, runs GetInfos to fill it
 * through the get* methods in a fixed order, replaces missing values with fallback text in
 * ChkPCInfos, and then formats each line, converting memory and video RAM figures into GB and MB.
 * GetInfosAsync runs the same collection on a worker thread. The static GetPhysicalAddressString
 * works on its own and always returns a twelve-character string.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace CyviMex.Common
{
    // PC情報の取得クラス
    class PCInfomation
    {
        /// <summary>
        /// Shared result object that every get* method writes into. GetInfos replaces it with a new
        /// instance before collecting, so a caller holding an older reference keeps the old values.
        /// </summary>
        public PCInfos pcinfo = new PCInfos();
        #region PCInfos
        /// <summary>
        /// Fields shown as names get the "not available" text, while versions, sizes and types get
        /// empty strings so the report simply leaves them blank.
        /// </summary>
        private void IniPCInfos()
        {
            string notgetString = "情報が取得できませんでした";
            this.pcinfo.OSName = notgetString;
            this.pcinfo.OSVersion = "";
            this.pcinfo.OSLanguage = notgetString;
            this.pcinfo.SystemDrive = notgetString;
            this.pcinfo.OSBit = "";
            this.pcinfo.CSDVersion = "";
            this.pcinfo.CPUName = notgetString;
            this.pcinfo.MemoryVisibleSize = "";
            this.pcinfo.MemoryVirtualSize = "";
            this.pcinfo.MemoryType = "";
            this.pcinfo.HDDs = new ArrayList();
            this.pcinfo.MBManufacturer = "";
            this.pcinfo.MBProduct = notgetString;
            this.pcinfo.GPUName = notgetString;
            this.pcinfo.GPUDriverVersion = "";
            this.pcinfo.GPURam = "";
            this.pcinfo.SoundManufacturer = "";
            this.pcinfo.SoundProductName = notgetString;
            this.pcinfo.PhysicalAddress = "";
        }
        /// <summary>
        /// Runs after GetInfos, which starts from a new PCInfos, so this is where unread values get
        /// their fallback. Name fields are replaced when null or empty, and the rest only when
        /// null; CPUName is the one non-name field that falls back to the text. The later checks
        /// read the pcinfo field rather than pi, and in GetPCInfoString pi is that same object.
        /// </summary>
        private PCInfos ChkPCInfos(PCInfos pi)
        {
            string notgetString = "情報が取得できませんでした";
            if (pi.OSName == null || pi.OSName.Equals("")) pi.OSName = notgetString;
            if (pi.OSLanguage == null || pi.OSLanguage.Equals("")) pi.OSLanguage = notgetString;
            if (pi.SystemDrive == null || pi.SystemDrive.Equals("")) pi.SystemDrive = notgetString;
            if (pi.MBProduct == null || pi.MBProduct.Equals("")) pi.MBProduct = notgetString;
            if (pi.SoundProductName == null || pi.SoundProductName.Equals("")) pi.SoundProductName = notgetString;
            if (pcinfo.PhysicalAddress == null) pcinfo.PhysicalAddress = "";
            if (pcinfo.OSVersion == null) pcinfo.OSVersion = "";
            if (pcinfo.OSBit == null) pcinfo.OSBit = "";
            if (pcinfo.CSDVersion == null) pcinfo.CSDVersion = "";
            if (pcinfo.CPUName == null) pcinfo.CPUName = notgetString;
            if (pcinfo.MemoryVisibleSize == null) pcinfo.MemoryVisibleSize = "";
            if (pcinfo.MemoryVirtualSize == null) pcinfo.MemoryVirtualSize = "";
            if (pcinfo.MemoryType == null) pcinfo.MemoryType = "";
            if (pcinfo.MBManufacturer == null) pcinfo.MBManufacturer = "";
            if (pcinfo.GPUDriverVersion == null) pcinfo.GPUDriverVersion = "";
            if (pcinfo.GPURam == null) pcinfo.GPURam = "";
            if (pcinfo.SoundManufacturer == null) pcinfo.SoundManufacturer = "";
            return pi;
        }
        // PC情報をテキストで取得
        public string GetPCInfoString()
        {
            StringBuilder pcinfostr = new StringBuilder();
            // The order matters: defaults, then collection, then gap filling, and only then
            // formatting, so every field read below is non-null.
            this.IniPCInfos();
            this.GetInfos();
            PCInfos pci = this.ChkPCInfos(this.pcinfo);
            pcinfostr.Append(Environment.NewLine + Environment.NewLine + "[ システム環境 ]" + Environment.NewLine);
            pcinfostr.Append("==========================================" + Environment.NewLine);
            pcinfostr.Append("・ OS - " + pci.OSName + " " + pci.OSBit + " " + pci.CSDVersion + " (" + pci.OSVersion + ")" + Environment.NewLine);
            pcinfostr.Append("・ OS言語コード - " + pci.OSLanguage + Environment.NewLine);
            // The first value is the CLR version the assembly was built against, and the second is
            // the CLR that is actually running.
            pcinfostr.Append("・ .NetFrameWork - ビルド時(" + Assembly.GetExecutingAssembly().ImageRuntimeVersion + ") 実行時(" + RuntimeEnvironment.GetSystemVersion() + ")" + Environment.NewLine);
            pcinfostr.Append("・ CPU - " + pci.CPUName + Environment.NewLine);
            // TotalVisibleMemorySize is in kilobytes, so dividing twice by 1024 gives GB. For
            // example, 16777216 KB becomes 16.0, printed as "16.0 GB". A value that is empty or
            // not numeric prints the fallback text with the memory type appended.
            if (pci.MemoryVisibleSize != null && !pci.MemoryVisibleSize.Equals(""))
            {
                UInt64 mvs;
                if (UInt64.TryParse(pci.MemoryVisibleSize, out mvs))
                {
                    pcinfostr.Append("・ 物理メモリ - " + ((float)mvs / 1024f / 1024f).ToString("#.0") + " GB " + pci.MemoryType + Environment.NewLine);
                }
                else
                {
                    pcinfostr.Append("・ 物理メモリ - 情報が取得できませんでした" + pci.MemoryType + Environment.NewLine);
                }
            }
            else
            {
                pcinfostr.Append("・ 物理メモリ - 情報が取得できませんでした" + pci.MemoryType + Environment.NewLine);
            }
            if (pci.GPURam != null && !pci.GPURam.Equals(""))
            {
                // The value is trimmed before TryParse, and the trimmed value is written back into
                // pci. AdapterRAM is in bytes, so 2147483648 divided twice by 1024 gives 2048,
                // shown as "(2048 MB)". A value that cannot be parsed prints the GPU name alone.
                pci.GPURam = pci.GPURam.Trim();
                UInt64 gpuram;
                if (UInt64.TryParse(pci.GPURam, out gpuram))
                {
                    pcinfostr.Append("・ GPU - " + pci.GPUName + " (" + ((float)gpuram / 1024f / 1024f).ToString("#") + " MB)" + Environment.NewLine);
                }
                else
                {
                    pcinfostr.Append("・ GPU - " + pci.GPUName + Environment.NewLine);
                }
            }
            else
            {
                pcinfostr.Append("・ GPU - " + pci.GPUName + Environment.NewLine);
            }
            pcinfostr.Append("・ サウンドカード - " + pci.SoundProductName + Environment.NewLine);
            pcinfostr.Append("・ PhysicalAddress - " + pci.PhysicalAddress + Environment.NewLine);
            // Reads the product version from the file resource of the running assembly, not from
            // the assembly version attribute.
            pcinfostr.Append("・ らじれこ Version - " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion + Environment.NewLine);
            pcinfostr.Append("==========================================");
            return pcinfostr.ToString();
        }
        // PC情報を取得
        public Task GetInfosAsync()
        {
            // Runs on the thread pool and replaces pcinfo there. Reading pcinfo before the task
            // completes can show a partly filled object.
            return Task.Run(() => this.GetInfos());
        }
        private void GetInfos()
        {
            // There is one try around every step, so an exception in one step skips all later
            // steps. For example, a GPU query failure leaves the sound and MAC fields unset, while
            // values collected earlier are kept.
            this.pcinfo = new PCInfos();
            try
            {
                this.getOSInfos();
                this.getCPUInfos();
                this.getMemoryInfos();
                this.getGPUInfos();
                this.getSoundInfos();
                this.GetPhysicalAddress();
            }
            catch (Exception e)
            {
                // Errors go only to the console, and the caller is not told that collection
                // stopped early.
                Console.WriteLine(e.ToString());
            }
        }
        // WMIで情報を引っ張ってくる共通処理
        public ArrayList getWMI(string wmiType)
        {
            // Property names come from the class definition, and each instance becomes one string
            // dictionary. Properties whose value is null are left out, so the keys can differ from
            // one instance to the next.
            ManagementClass cla = new ManagementClass(wmiType);
            ManagementObjectCollection moc = cla.GetInstances();
            PropertyDataCollection pdc = cla.Properties;

            ArrayList result = new ArrayList();
            foreach (ManagementObject mo in moc)
            {
                var dic = new Dictionary<string, string>();
                foreach (PropertyData pd in pdc)
                {
                    if (pd.Name != null && mo[pd.Name] != null)
                    {
                        dic.Add(pd.Name, mo[pd.Name].ToString());
                    }
                }
                // Each instance is disposed once its values have been copied into strings, so the
                // dictionaries hold no WMI references.
                mo.Dispose();
                result.Add(dic);
            }
            return result;
        }
        // OS情報
        public void getOSInfos()
        {
            ManagementClass cla = new ManagementClass("Win32_OperatingSystem");
            ManagementObjectCollection moc = cla.GetInstances();
            // Each instance overwrites the fields, so if several are returned, the last one's
            // values remain.
            foreach (ManagementObject mo in moc)
            {
                if (mo["Caption"] != null)
                {
                    this.pcinfo.OSName = mo["Caption"].ToString();
                }
                if (mo["Version"] != null)
                {
                    this.pcinfo.OSVersion = mo["Version"].ToString();
                }
                if (mo["OSLanguage"] != null)
                {
                    // WMI reports OSLanguage as a numeric language code, such as 1041, and not as
                    // a name.
                    this.pcinfo.OSLanguage = mo["OSLanguage"].ToString();
                }
                if (mo["SystemDrive"] != null)
                {
                    this.pcinfo.SystemDrive = mo["SystemDrive"].ToString();
                }
                if (mo["CSDVersion"] != null)
                {
                    this.pcinfo.CSDVersion = mo["CSDVersion"].ToString();
                }
                mo.Dispose();
            }
            moc.Dispose();
            cla.Dispose();
            // This reflects the operating system, not the current process, so a 32-bit process on
            // 64-bit Windows still reports "64bit".
            if (Environment.Is64BitOperatingSystem)
            {
                this.pcinfo.OSBit = "64bit";
            }
            else
            {
                this.pcinfo.OSBit = "32bit";
            }
        }

        // CPU情報
        public void getCPUInfos()
        {
            ManagementClass cla = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc = cla.GetInstances();
            // On machines with several processor sockets, each instance overwrites CPUName, and
            // the last one is kept.
            foreach (ManagementObject mo in moc)
            {
                if (mo["Name"] != null)
                {
                    this.pcinfo.CPUName = mo["Name"].ToString();
                }
                mo.Dispose();
            }
            moc.Dispose();
            cla.Dispose();
        }

        // メモリ情報
        public void getMemoryInfos()
        {
            ManagementClass cla = new ManagementClass("Win32_OperatingSystem");
            ManagementObjectCollection moc = cla.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                // Stored as the raw kilobyte string; GetPCInfoString does the conversion to GB.
                if (mo["TotalVisibleMemorySize"] != null)
                {
                    this.pcinfo.MemoryVisibleSize = mo["TotalVisibleMemorySize"].ToString();
                }
                if (mo["TotalVirtualMemorySize"] != null)
                {
                    this.pcinfo.MemoryVirtualSize = mo["TotalVirtualMemorySize"].ToString();
                }
                mo.Dispose();
            }
            moc.Dispose();
            cla.Dispose();
        }

        // HDD情報
        public void getHDDInfos()
        {
            // The list is rebuilt on every call, so entries never pile up across calls, and only
            // fixed drives are added.
            this.pcinfo.HDDs = new ArrayList();
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                // Compares the enum's name as text, which is the same as checking for
                // DriveType.Fixed.
                if (drive.DriveType.ToString() == "Fixed")
                {
                    StringBuilder hddinfo = new StringBuilder();
                    hddinfo.Append("\t- ドライブ名：" + drive.Name + Environment.NewLine);
                    // Format and size properties cannot be read from a drive that is not ready, so
                    // such a drive is listed by name only.
                    if (drive.IsReady)
                    {
                        hddinfo.Append("\t- フォーマット：" + drive.DriveFormat + Environment.NewLine);
                        // Sizes are in bytes, and three divisions by 1024 give GB. For example,
                        // 512110190592 bytes becomes about 476.9 GB.
                        hddinfo.Append("\t- 全容量：" + ((float)drive.TotalSize / 1024f / 1024f / 1024f).ToString("#.0") + " GB" + Environment.NewLine);
                        hddinfo.Append("\t- 空き量量：" + ((float)drive.AvailableFreeSpace / 1024f / 1024f / 1024f).ToString("#.0") + " GB");
                    }
                    this.pcinfo.HDDs.Add(hddinfo.ToString());
                }
            }
        }

        // マザーボード情報
        public void getMBInfos()
        {
            ManagementClass cla = new ManagementClass("Win32_BaseBoard");
            ManagementObjectCollection moc = cla.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (mo["Manufacturer"] != null)
                {
                    this.pcinfo.MBManufacturer = mo["Manufacturer"].ToString();
                }
                if (mo["Product"] != null)
                {
                    this.pcinfo.MBProduct = mo["Product"].ToString();
                }
                mo.Dispose();
            }
            moc.Dispose();
            cla.Dispose();
        }


        // VideoController情報
        public void getGPUInfos()
        {
            ManagementClass cla = new ManagementClass("Win32_VideoController");
            ManagementObjectCollection moc = cla.GetInstances();
            // With several video adapters, the name and RAM of the last one returned are kept. If
            // that adapter has no AdapterRAM, the RAM value of an earlier adapter can remain,
            // paired with the later name.
            foreach (ManagementObject mo in moc)
            {
                if (mo["Name"] != null)
                {
                    this.pcinfo.GPUName = mo["Name"].ToString();
                }
                if (mo["AdapterRAM"] != null)
                {
                    // AdapterRAM is in bytes and is stored as raw text; GetPCInfoString converts
                    // it to MB.
                    this.pcinfo.GPURam = mo["AdapterRAM"].ToString();
                }
                mo.Dispose();
            }
            moc.Dispose();
            cla.Dispose();
        }


        // サウンドカード情報
        public void getSoundInfos()
        {
            ManagementClass cla = new ManagementClass("Win32_SoundDevice");
            ManagementObjectCollection moc = cla.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if (mo["Manufacturer"] != null)
                {
                    this.pcinfo.SoundManufacturer = mo["Manufacturer"].ToString();
                }
                if (mo["ProductName"] != null)
                {
                    this.pcinfo.SoundProductName = mo["ProductName"].ToString();
                }
                mo.Dispose();
            }
            moc.Dispose();
            cla.Dispose();
        }

        // MACアドレス
        public void GetPhysicalAddress()
        {
            NetworkInterface[] Interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface inter in Interfaces)
            {
                // Takes the first interface that is up, whatever its address, and stops there. If
                // no interface is up, the field keeps its previous value.
                if (inter.OperationalStatus == OperationalStatus.Up)
                {
                    this.pcinfo.PhysicalAddress = inter.GetPhysicalAddress().ToString();
                    break;
                }
            }
        }
        // MACアドレス
        public static string GetPhysicalAddressString()
        {
            // Unlike GetPhysicalAddress, this method keeps scanning and ends with the last
            // interface that is up and has a non-empty address. Any exception during enumeration
            // is swallowed and leads to the fallback below.
            string retMacAdd = "";
            try
            {
                NetworkInterface[] Interfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface inter in Interfaces)
                {
                    if (inter.OperationalStatus == OperationalStatus.Up)
                    {
                        if (!string.IsNullOrEmpty(inter.GetPhysicalAddress().ToString()))
                            retMacAdd = inter.GetPhysicalAddress().ToString();
                    }

                }
            }
            catch { }
            // With no usable address, the method returns the first 12 hex digits of a new GUID.
            // This matches the length of an address string without separators, but the value
            // changes on every call.
            if (string.IsNullOrEmpty(retMacAdd)) retMacAdd = Guid.NewGuid().ToString("N").Substring(0, 12);
            return retMacAdd;
        }
        #endregion
    }
}
