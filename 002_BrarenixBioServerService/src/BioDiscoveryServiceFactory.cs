/*
 * Turns a terminal family into a new discovery service instance for the matching SDK. Only
 * SDK8000, SDK9000 and HIKVISION are handled. Any other family, IDEMIA included, throws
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
    public class BioDiscoveryServiceFactory : IBioDiscoveryServiceFactory
    {
        public IBioDiscoveryService Create(TerminalFamily family)
        {
            switch (family)
            {
                case TerminalFamily.SDK8000:
                    return new Bio8000DiscoveryService();
                case TerminalFamily.SDK9000:
                    return new Bio9000DiscoveryService();
                case TerminalFamily.HIKVISION:
                    return new BioHikvisionDiscoveryService();
                default:
                    // The parameter name is given as a literal string, so it must be edited by
                    // hand if the parameter is renamed.
                    throw new ArgumentOutOfRangeException("family");
            }
        }
    }
}
