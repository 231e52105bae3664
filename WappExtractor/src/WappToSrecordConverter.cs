using System;
using System.IO;
using LorlaVex.InteropWrappers.CSAEWin;
using Obtanix.DataAccess;
using Obtanix.Firmware;

namespace Obtanix
{
    public partial class WappToSrecordConverter : IFirmwareLoader, IDisposable
    {
        /// <summary>
        /// Passed to every image insert as a byte, so it must stay within 0..255.
        /// </summary>
        private const int pageSizeDefault = 64;
        private IntPtr hdlCSAESoftboot = IntPtr.Zero;
        private IntPtr hdlCSAEApplication = IntPtr.Zero;
        private WAppDocument wappFile;

        /// <summary>
        /// Each handle is reset to zero after closing, so calling Dispose twice closes nothing
        /// twice.
        /// </summary>
        public void Dispose()
        {
            if (hdlCSAESoftboot != IntPtr.Zero)
            {
                CSAEWinInteropWrapper.CSAEClose(hdlCSAESoftboot);
                hdlCSAESoftboot = IntPtr.Zero;
            }

            if (hdlCSAEApplication != IntPtr.Zero)
            {
                CSAEWinInteropWrapper.CSAEClose(hdlCSAEApplication);
                hdlCSAEApplication = IntPtr.Zero;
            }
        }

        public void Convert(string wappPath)
        {
            // Load the WApp file
            wappFile = WAppDocument.Open(wappPath);

            // Load firmware from WApp through our custom loader
            wappFile.Firmware.Load(this);
            // Convert only loads into this object; nothing is written to disk until SaveFiles is
            // called.
            wappFile.Firmware.PrepareFinished();
            wappFile.Firmware.SoftbootStarted();
        }

        /// <summary>
        /// A region that never received a write has no handle and produces no file, so either path
        /// may end up unused.
        /// </summary>
        public void SaveFiles(string applicationPath, string softBootPath)
        {
            // Save Softboot file if we have one
            if (hdlCSAESoftboot != IntPtr.Zero)
            {
                string extension = Path.GetExtension(softBootPath).ToLower();
                // The extension check is case-insensitive: ".SRZ" also selects compressed output,
                // and any other extension, including none, gives plain S-records.
                string prefix = extension == ".srz" ? "srz://" : "sr://";
                int retVal = CSAEWinInteropWrapper.CSAEWrite(hdlCSAESoftboot, prefix + softBootPath);
                if (retVal != 0)
                {
                    throw new ApplicationException($"Saving Softboot srecord file failed with error code 0x{retVal:X8}");
                }
            }

            // Save Application file if we have one
            if (hdlCSAEApplication != IntPtr.Zero)
            {
                string extension = Path.GetExtension(applicationPath).ToLower();
                string prefix = extension == ".srz" ? "srz://" : "sr://";
                int retVal = CSAEWinInteropWrapper.CSAEWrite(hdlCSAEApplication, prefix + applicationPath);
                if (retVal != 0)
                {
                    throw new ApplicationException($"Saving Application srecord file failed with error code 0x{retVal:X8}");
                }
            }
        }

        // IFirmwareLoader interface implementation
        public void FinishLoad() 
        { 
            // No additional actions needed
        }

        public void PrepareForLoading(uint beginAddress, uint endAddress) 
        { 
            // No preparation needed for file-only mode
        }

        public void StartLoading(Action<string> firmwareLoadingStateChange, Action<byte[], ISession> requestSecurityLogInCredentials, Action<byte[], ISession> securityLoginFailed, Action<int> firmwareWrite, Action clearCachedDeviceNetworkId) 
        { 
            // No loading actions needed
        }

        public void StartSoftBoot() 
        { 
            // No softboot actions needed
        }

        /// <summary>
        /// Called back by the firmware package during Load; the first call opens the application
        /// handle, later calls add more images to it, and each ends by reporting WriteFinished so
        /// the package can continue.
        /// </summary>
        public void Write(uint address, byte[] data, int byteCount)
        {
            // Ensure we have an application CSAE handle
            if (hdlCSAEApplication == IntPtr.Zero)
            {
                // The random name only gives the in-memory image a scheme and name; the real
                // output path is chosen later in SaveFiles.
                hdlCSAEApplication = CSAEWinInteropWrapper.CSAENew("sr://" + Path.GetRandomFileName());
            }

            // Insert flat binary data into CSAE as an S-record
            int retVal = CSAEWinInteropWrapper.CSAEInsertFlatBinaryImage(hdlCSAEApplication, address, (byte)pageSizeDefault, data, (uint)byteCount);
            if (retVal != 0)
            {
                throw new ApplicationException("Application region: failed to convert binary to srecord");
            }

            // Mark write as finished
            wappFile.Firmware.WriteFinished();
        }

        /// <summary>
        /// Same pattern as Write, but for the boot loader region, kept in its own handle so each
        /// region is saved to a separate file.
        /// </summary>
        public void WriteSoftBoot(uint address, byte[] data, int byteCount)
        {
            // Ensure we have a softboot CSAE handle
            if (hdlCSAESoftboot == IntPtr.Zero)
            {
                hdlCSAESoftboot = CSAEWinInteropWrapper.CSAENew("sr://" + Path.GetRandomFileName());
            }

            // Insert flat binary data into CSAE as an S-record
            int retVal = CSAEWinInteropWrapper.CSAEInsertFlatBinaryImage(hdlCSAESoftboot, address, (byte)pageSizeDefault, data, (uint)byteCount);
            if (retVal != 0)
            {
                throw new ApplicationException("Softboot region: failed to convert binary to srecord");
            }

            // Mark write as finished
            wappFile.Firmware.WriteFinished();
        }
    }
}
