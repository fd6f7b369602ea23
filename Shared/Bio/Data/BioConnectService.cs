using Brarenix.Bio.Data.Idemia;
using Brarenix.Bio.Data.Service;
using Brarenix.Bio.Service;

namespace Brarenix.Bio.Data
{
    /// <summary>
    /// Calls the connect service of the terminal's family, resolved through the locator's factory.
    /// </summary>
    public class BioConnectService : IBioConnectService
    {
        public ConnectBioTerminalResponse Connect(BioConnectArgs args)
        {
            return BioServiceLocator.Instance.Resolve<IBioConnectServiceFactory>().Create(args.Terminal.Type).Connect(args);
        }
    }
}
