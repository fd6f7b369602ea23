/*
 * Adapts the bio logging interface to the shared RILCommonDebug facility and the pooled message
 * service. Debug text, exceptions and tracking IDs are forwarded unchanged. ReportDBMessage stores
 * an audit message with a fixed operator ID and the local time when no date is given.
 */
using Brarenix.Bio.Core;
using ServiceConsumptionObject;
using System;
using Brarenix.Musketeer.Shared.ACCSInterface;
using Brarenix.Musketeer.Shared.RILShared;

namespace Brarenix.Bio.ServerService
{
    public class BioLogger : IBioLogger
    {        
        public void Debug(string msg)
        {
            RILCommonDebug.DBG(msg);
        }

        public void Error(Exception ex)
        {
            RILCommonDebug.ErrorLog(ex);
        }
        public void ReportDBMessage(string operation, string operationEng, string entity, string entityEng, string description, string descriptionEng = "", string details = "", string detailsEng = "", int terminalId = 0, string location = "", string operatorName = "", DateTime? date = null)
        {
            // Unlike BioDBMessageLogger, this call has no try/catch, so service failures reach the
            // caller. The operator ID is always passed as -1.
            PoolingServiceHandling.Instance._service.InsertMessageFormWithDate(operation, operationEng, entity, entityEng, description, descriptionEng, terminalId, operatorName, -1, location, details, detailsEng, date.HasValue ? date.Value : DateTime.Now);
        }

        /// <summary>
        /// The IDisposable is returned exactly as RILCommonDebug creates it, so its scope behaviour
        /// is defined there.
        /// </summary>
        public IDisposable SetTrackingId(string trackingId = null)
        {
            return RILCommonDebug.SetTrackingId(trackingId);
        }
    }
}
