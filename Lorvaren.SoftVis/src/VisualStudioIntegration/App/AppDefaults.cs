/*
 * Holds application-wide defaults: the command timeout, diagram display settings, and a zoom range
 * from 0.1 to 10 starting at 1.
 */
using System;
using Lorvaren.SoftVis.App;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App
{
    public static class AppDefaults
    {
        public static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Created once when the class is initialized, so every reader shares the same id.
        /// </summary>
        public static readonly DiagramId DiagramId = DiagramId.Create();
        public const bool ExcludeTrivialTypes = true;
        public const bool NodeDescriptionsVisibleByDefault = true;
        public const double MinZoom = 0.1;
        public const double MaxZoom = 10;
        public const double InitialZoom = 1;
        public const double ZoomIncrement = 1;
    }
}
