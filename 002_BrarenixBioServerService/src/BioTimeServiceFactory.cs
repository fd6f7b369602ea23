/*
 * Maps a terminal family to a new time service for the matching SDK. It covers SDK8000, SDK9000,
 * HIKVISION and IDEMIA, creating a fresh instance per call. Any other enum value throws
 * ArgumentOutOfRangeException.
 */
using System;
using Brarenix.Bio.Data;
using Brarenix.Bio.Service;
using Brarenix.Bio.SDK9000.Network;
using Brarenix.Bio.SDK8000.Network;
using Brarenix.Bio.SDKHikvision.Network;
using Brarenix.Bio.SDKIdemia.Network.Services;

namespace Brarenix.Bio.ServerService
{
    public class BioTimeServiceFactory : IBioTimeServiceFactory
    {
        public IBioTimeService Create(TerminalFamily family)
        {
            switch (family)
            {
                case TerminalFamily.SDK8000:
                    return new Bio8000TimeService();
                case TerminalFamily.SDK9000:
                    return new Bio9000TimeService();
                case TerminalFamily.HIKVISION:
                    return new BioHikvisionTimeService();
                case TerminalFamily.IDEMIA:
                    return new BioIdemiaTimeService();
                default:
                    throw new ArgumentOutOfRangeException("family");
            }
        }
    }
}
