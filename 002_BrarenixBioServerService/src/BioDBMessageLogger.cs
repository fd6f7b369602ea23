/*
 * Writes an audit message pair, in the local language and in English, to the pooled message
 * service. It replaces a missing date with the local time of the call. Any exception from the
 * service is written to the debug error log and never reaches the caller.
 */
using System;
using Brarenix.Bio.Core;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;
using ServiceConsumptionObject;


namespace Brarenix.Bio.ServerService
{
    public class BioDBMessageLogger : IBioDBMessageLogger
    {
        private IMessage Service => PoolingServiceHandling.Instance._service;

        public void LogDBMessage(string operation, string operationEng,
               string entity, string entityEng,
               string description, string descriptionEng,
               string details = "", string detailsEng = "",
               int terminalId = 0, string location = "",
               string operatorName = "", int operatorId = 1, DateTime? date = null)
        {
            try
            {
                // The service takes the arguments in a different order from this method: terminal
                // and operator come before location and details. Keep the mapping aligned when
                // editing.
                Service.InsertMessageFormWithDate(operation, operationEng,
                    entity, entityEng,
                    description, descriptionEng,
                    terminalId, operatorName, operatorId,
                    location, details, detailsEng, date.HasValue ? date.Value : DateTime.Now);
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so callers cannot tell whether the message
                // was stored.
                RILCommonDebug.ErrorLog(ex);
            }
        }
    }
}
