/*
 * Holds one machine's operating system, processor, memory, disk, mainboard, graphics, sound and
 * physical-address details, nearly all as strings, in a mutable value type.
 */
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
        /// An untyped ArrayList whose element type is not fixed here; copying the struct copies
        /// only the reference, so copies share one list.
        /// </summary>
        public System.Collections.ArrayList HDDs;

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
