/*
 * Plain value record of machine details: OS, CPU, memory, disks, motherboard, graphics, sound
 * device and a physical address. Every field is a string except HDDs.
 */
using System.Collections;

namespace CyviMex.Common
{
    public struct PCInfos
    {
        public string OSName;
        public string OSVersion;
        public string OSLanguage;
        public string SystemDrive;
        public string OSBit;
        public string CSDVersion;
        public string CPUName;
        public string MemoryVisibleSize;
        public string MemoryVirtualSize;
        public string MemoryType;
        /// <summary>
        /// An untyped ArrayList whose element type the struct doesn't fix; because it is a
        /// reference, copies of a PCInfos share one list.
        /// </summary>
        public ArrayList HDDs;
        public string MBManufacturer;
        public string MBProduct;
        public string GPUName;
        public string GPUDriverVersion;
        public string GPURam;
        public string SoundManufacturer;
        public string SoundProductName;
        public string PhysicalAddress;
    }
}
