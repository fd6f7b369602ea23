/*
 * Creates connect services. Only IDEMIA is supported, and every other family throws
 * ArgumentOutOfRangeException naming the family parameter.
 */
using System;
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Service;
using Brarenix.Bio.SDKIdemia.Network.Services;

namespace Brarenix.Bio.ServerService.Services
{
    public class BioConnectServiceFactory : IBioConnectServiceFactory
    {
        public IBioConnectService Create(TerminalFamily family)
        {
            switch (family)
            {
                case TerminalFamily.IDEMIA:
                    return new BioIdemiaConnectService();

                default:
                    throw new ArgumentOutOfRangeException(nameof(family));
            }
        }
    }
}
