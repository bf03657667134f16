/*
 * Estimates the used space and count of fixed, ready drives, then recommends a simple scan when
 * either is large.
 */
using System;
using System.IO;
using System.Linq;

namespace Lanteno.Utils.SimpleFiles
{
    public static class PreIndexDataVolumeChecks
    {
        public static void CalculateSizeOfAllDisksSpaceToBeScannedAndNumDrives(out long appoxSizeOfDskTobeScanned, out int numberOfDrives)
        {
            appoxSizeOfDskTobeScanned = 0;
            // Only fixed drives that report ready are counted, so removable, network and unmounted
            // drives add nothing.
            DriveInfo[] readyDrives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).ToArray();
            numberOfDrives = readyDrives.Count();
            foreach (DriveInfo readyDrive in readyDrives)
            {
                // Adds used space, which is total size minus free space.
                appoxSizeOfDskTobeScanned += readyDrive.TotalSize - readyDrive.TotalFreeSpace;
            }
        }

        public static bool ShouldMachineRecomendSimpleScan()
        {
            long appoxSizeOfDskTobeScanned;
            int numberOfDrives;

            CalculateSizeOfAllDisksSpaceToBeScannedAndNumDrives(out appoxSizeOfDskTobeScanned,out numberOfDrives);
            // Integer division truncates, so 400,999,999,999 bytes gives 400 and does not pass the
            // 400 GB limit.
            var sizeOfDskTobeScannedInGB = appoxSizeOfDskTobeScanned / 1000000000;

            if ((numberOfDrives > 3) || (sizeOfDskTobeScannedInGB > 400)) return true;
            return false;
        }
    }
}
