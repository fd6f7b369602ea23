/*
 * Declares the two logging seams of the bio code. IBioLogger covers debug lines, errors, database
 * messages and scoped tracking ids. IBioDBMessageLogger covers database messages alone and adds an
 * operatorId that defaults to 1.
 */
using System;

namespace Brarenix.Bio.Core
{
    public interface IBioLogger
    {
        void Debug(string msg);

        void Error(Exception ex);

        void ReportDBMessage(string operation, string operationEng, string entity, string entityEng, string description, string descriptionEng = "", string details = "", string detailsEng = "", int terminalId = 0, string location = "", string operatorName = "", DateTime? date = null);

        IDisposable SetTrackingId(string trackingId = null);
    }

    public interface IBioDBMessageLogger
    {
        void LogDBMessage(string operation, string operationEng, string entity, string entityEng, string description, string descriptionEng,
            string details = "", string detailsEng = "", int terminalId = 0, string location = "", string operatorName = "", int operatorId = 1, DateTime? date = null);
    }
}
