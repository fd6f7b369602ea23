/*
 * Maps a terminal family to a new firmware update service. SDK8000 returns null instead of
 * throwing, so callers must check for null before use. IDEMIA and any other family throw
 * ArgumentOutOfRangeException.
 */
using System;
using Brarenix.Bio.Data;
using Brarenix.Bio.Service;
using Brarenix.Bio.SDK9000.Network;
using Brarenix.Bio.SDK8000.Network;
using Brarenix.Bio.SDKHikvision.Network;

namespace Brarenix.Bio.ServerService
{
    public class BioFirmwareUpdateServiceFactory : IBioFirmwareUpdateServiceFactory
    {
        public IBioFirmwareUpdateService Create(TerminalFamily family)
        {
            switch (family)
            {
                case TerminalFamily.SDK8000:
                    return null;
                case TerminalFamily.SDK9000:
                    return new Bio9000FirmwareUpdateService();
                case TerminalFamily.HIKVISION:
                    return new BioHikvisionFirmwareUpdateService();
                default:
                   throw new ArgumentOutOfRangeException("family");
            }
        }
    }
}
