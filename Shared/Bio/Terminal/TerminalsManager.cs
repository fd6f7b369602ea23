/*
 * Tracks the bio terminals the server manages and keeps their online status in the data service.
 * TerminalsManager holds them in a concurrent dictionary keyed by terminal ID. Start loads the
 * settings and every terminal from IBioDBService, and each terminal added or updated is handed at
 * once to the ITerminalService resolved for its family. All four family services share
 * TerminalService.Manage, which reads the terminal clock through IBioTimeService and writes Online
 * or Offline to both the TerminalInfo and the database. Services are resolved from
 * BioServiceLocator on every use, so they must be registered before Start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Brarenix.Bio.Core;
using Brarenix.Bio.Data;
using Brarenix.Bio.Data.Enums;
using Brarenix.Bio.Service;

namespace Brarenix.Bio.Terminal
{
    /// <summary>
    /// Checks a managed terminal by reading its clock and records it Online or Offline.
    /// </summary>
    public interface ITerminalService
    {
        void Manage(TerminalInfo terminal);
    }

    /// <summary>
    /// These marker interfaces add no members. Each gives one family its own key for resolution in
    /// ServiceOf.
    /// </summary>
    public interface ITerminal8000Service : ITerminalService { }

    public interface ITerminal9000Service : ITerminalService { }

    public interface ITerminalHikvisionService : ITerminalService { }

    public interface ITerminalIdemiaService : ITerminalService { }

    public abstract class TerminalService : ITerminalService
    {
        /// <summary>
        /// A terminal that does not answer with its clock (DateTime.MinValue or an error) is Offline.
        /// </summary>
        public void Manage(TerminalInfo terminal)
        {
            // Starts as Offline so that both an exception and a MinValue reply end there; only a
            // real clock reading changes it to Online.
            var status = TerminalStatus.Offline;
            try
            {
                if (BioServiceLocator.Instance.Resolve<IBioTimeService>().GetTerminalTime(terminal) != DateTime.MinValue)
                    status = TerminalStatus.Online;
            }
            catch (Exception ex)
            {
                // If the locator gives no logger, the ?. skips logging instead of throwing from
                // inside the catch.
                BioServiceLocator.Instance.Resolve<IBioLogger>()?.Error(ex);
            }
            // The status goes to the passed object first, then to the database. The database call
            // sits outside the try, so its failure reaches the caller: AddTerminal, and from there
            // the catch in Start.
            terminal.Status = status;
            BioServiceLocator.Instance.Resolve<IBioDBService>().UpdateTerminalStatus(terminal.ID, status);
        }
    }

    public class Terminal8000Service : TerminalService, ITerminal8000Service { }

    public class Terminal9000Service : TerminalService, ITerminal9000Service { }

    public class TerminalHikvisionService : TerminalService, ITerminalHikvisionService { }

    public class TerminalIdemiaService : TerminalService, ITerminalIdemiaService { }

    /// <summary>
    /// Keeps the managed terminals, each handed to its family's terminal service when added or
    /// updated, and the bio authentication settings.
    /// </summary>
    public class TerminalsManager : ITerminalsManager
    {
        /// <summary>
        /// Keyed by terminal ID, so adding a terminal whose ID is already present replaces the
        /// stored object.
        /// </summary>
        private readonly ConcurrentDictionary<int, TerminalInfo> terminals = new ConcurrentDictionary<int, TerminalInfo>();

        public static TerminalsManager Instance { get; } = new TerminalsManager();

        /// <summary>
        /// ConcurrentDictionary.Values returns a fresh copy on each read, so iterating it is
        /// unaffected by later adds and removes.
        /// </summary>
        public ICollection<TerminalInfo> Terminals => terminals.Values;

        public BioSettingsInfo Settings { get; private set; }

        /// <summary>
        /// Resolved again on every access, not cached.
        /// </summary>
        private static IBioDBService DB => BioServiceLocator.Instance.Resolve<IBioDBService>();

        /// <summary>
        /// Reads the settings and every terminal; a data service that cannot be reached is logged
        /// and the manager starts with none.
        /// </summary>
        public void Start()
        {
            try
            {
                // Settings are read first and share one try with the terminal load, so an
                // exception while reading settings skips loading terminals altogether.
                SetBioAuthentication();
                // A null array counts as no terminals. Terminals are checked one by one; an
                // exception from any of them, such as an unknown family, ends the loop and keeps
                // the ones already added.
                foreach (var terminal in DB.GetTerminals() ?? new TerminalInfo[0])
                    AddTerminal(terminal);
                BioServiceLocator.Instance.Resolve<IBioLogger>()?.Debug($"Terminals manager started with {terminals.Count} terminals");
            }
            catch (Exception ex)
            {
                BioServiceLocator.Instance.Resolve<IBioLogger>()?.Error(ex);
            }
        }

        public void Stop()
        {
            // Only empties the in-memory set; statuses already written to the database stay as
            // they are.
            terminals.Clear();
        }

        public void AddTerminal(TerminalInfo terminal)
        {
            // The terminal is stored before the check, so it stays listed even if Manage then
            // throws.
            terminals[terminal.ID] = terminal;
            ServiceOf(terminal.Type).Manage(terminal);
        }

        public void UpdateTerminal(TerminalInfo terminal)
        {
            // Behaves exactly like adding: the entry is replaced and the status rechecked.
            AddTerminal(terminal);
        }

        public void DeleteTerminal(int terminalId, TerminalFamily family)
        {
            // Removing an ID that is absent does nothing.
            terminals.TryRemove(terminalId, out _);
        }

        public void SetBioAuthentication()
        {
            // A null from the data service is stored as is.
            Settings = DB.GetBioSettings();
        }

        /// <summary>
        /// Maps a family to its registered terminal service. Any family outside the four throws
        /// ArgumentOutOfRangeException, which AddTerminal passes on to its caller.
        /// </summary>
        private static ITerminalService ServiceOf(TerminalFamily family)
        {
            switch (family)
            {
                case TerminalFamily.SDK8000:
                    return BioServiceLocator.Instance.Resolve<ITerminal8000Service>();
                case TerminalFamily.SDK9000:
                    return BioServiceLocator.Instance.Resolve<ITerminal9000Service>();
                case TerminalFamily.HIKVISION:
                    return BioServiceLocator.Instance.Resolve<ITerminalHikvisionService>();
                case TerminalFamily.IDEMIA:
                    return BioServiceLocator.Instance.Resolve<ITerminalIdemiaService>();
                default:
                    throw new ArgumentOutOfRangeException(nameof(family));
            }
        }
    }
}
