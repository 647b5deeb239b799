/*
 * Describes one drive: its name, volume label, file system format, total size and available free
 * space. The empty constructor leaves the strings null and both sizes zero.
 */
namespace SystemInformation
{
    public class IDrive
    {
        public string Name { get; set; }
        public string VolumeLabel { get; set; }
        public string DriveFormat { get; set; }
        public long TotalSize { get; set; }
        public long AvailableFreeSpace { get; set; }

        public IDrive()
        {
        }

        /// <summary>
        /// Sets all five properties in one call, in the same order as they are declared.
        /// </summary>
        public IDrive(string name, string volumeLabel, string driveFormat, long totalSize, long availableFreeSpace)
        {
            Name = name;
            VolumeLabel = volumeLabel;
            DriveFormat = driveFormat;
            TotalSize = totalSize;
            AvailableFreeSpace = availableFreeSpace;
        }
    }
}
