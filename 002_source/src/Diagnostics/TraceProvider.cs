/*
 * Lazily creates one diagnostics service registered with the local farm, declares a single area
 * with one category, and exposes static helpers that write messages to the trace log through that
 * instance. Each helper builds its own category object with the same category name instead of
 * reusing the one declared in ProvideAreas. Two helpers always log at Unexpected severity, while
 * the third lets the caller choose the severity. Every helper goes through Current, so the first
 * log call creates the instance.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace BraleTo.SharePoint.Diagnostics
{
    /// <summary>
    /// Provides access to SPDiagnosticsService.
    /// </summary>
    public class TraceProvider : SPDiagnosticsServiceBase
    {

        public static TraceProvider Current
        {
            get
            {
                // Created on first access, after which every call returns the same instance.
                if (_Current == null)
                {
                    _Current = new TraceProvider();
                }
                return _Current;
            }
        }
        private static TraceProvider _Current;

        /// <summary>
        /// Used as the area name in ProvideAreas, so changing it changes the area the platform
        /// shows for this service.
        /// </summary>
        public static string ZaltatroDiagnosticAreaName = "Zaltatro";

        /// <summary>
        /// Private, so instances come only from Current; the base registers the named service
        /// against the local farm.
        /// </summary>
        private TraceProvider()
            : base("Zaltatro Logging Service", SPFarm.Local)
        {
        }

        /// <summary>
        /// The platform lists this area and category for the service; the category defaults to
        /// Unexpected trace severity and Error event severity.
        /// </summary>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            List<SPDiagnosticsArea> areas =
                new List<SPDiagnosticsArea>
                {
                    new SPDiagnosticsArea(
                        TraceProvider.ZaltatroDiagnosticAreaName,
                        new List<SPDiagnosticsCategory>
                        {
                            new SPDiagnosticsCategory(
                                "VelnoVo_Log",
                                TraceSeverity.Unexpected,
                                EventSeverity.Error)
                        })
                };

            return areas;
        }

        /// <summary>
        /// Writes an error message to the trace log
        /// </summary>
        /// <param name="categoryName"></param>
        /// <param name="errorMessage"></param>
        public static void WriteTrace(string categoryName, string errorMessage)
        {
            SPDiagnosticsCategory logCategory =
                new SPDiagnosticsCategory(
                    "VelnoVo_Log",
                    TraceSeverity.Unexpected,
                    EventSeverity.Error);

            // Uses event id 0 and Unexpected severity, so every message written here is logged at
            // that level whatever the caller intends.
            Current.WriteTrace(
                0,
                logCategory,
                TraceSeverity.Unexpected,
                errorMessage);
        }

        public static void WriteTrace(Exception ex, Type t)
        {
            SPDiagnosticsCategory logCategory =
                new SPDiagnosticsCategory(
                    "VelnoVo_Log",
                    TraceSeverity.Unexpected,
                    EventSeverity.Error);

            // Logs ex.ToString(), which holds the exception type, message, stack trace and any
            // inner exceptions.
            Current.WriteTrace(
                0,
                logCategory,
                TraceSeverity.Unexpected,
                ex.ToString());
        }

        /// <summary>
        /// Writes a message with the given severity to the trace log
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <param name="t"></param>
        public static void WriteTrace(TraceSeverity level, string message, Type t)
        {
            // Unlike the other overloads, the trace severity comes from the caller and the
            // category's event severity is Verbose.
            SPDiagnosticsCategory logCategory =
                new SPDiagnosticsCategory(
                    "VelnoVo_Log",
                    level,
                    EventSeverity.Verbose);

            Current.WriteTrace(
                0,
                logCategory,
                level,
                message);
        }
    }
}
