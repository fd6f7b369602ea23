/*
 * Maps a terminal family to a new enrollment service for the matching SDK. All four families are
 * handled: SDK8000, SDK9000, HIKVISION and IDEMIA. Each call creates a fresh instance, so callers
 * own it. Any other enum value throws ArgumentOutOfRangeException.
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
    public class BioEnrollmentServiceFactory : IBioEnrollmentServiceFactory
    {
        public IBioEnrollmentService Create(TerminalFamily family)
        {
            switch (family)
            {
                case TerminalFamily.SDK8000:
                    return new Bio8000EnrollmentService();
                case TerminalFamily.SDK9000:
                    return new Bio9000EnrollmentService();
                case TerminalFamily.HIKVISION:
                    return new BioHikvisionEnrollmentService();
                case TerminalFamily.IDEMIA:
                    return new BioIdemiaEnrollmentService();
                default:
                    throw new ArgumentOutOfRangeException("family");
            }
        }
    }
}
