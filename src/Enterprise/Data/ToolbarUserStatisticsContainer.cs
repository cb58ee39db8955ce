/*
 * Holds processed, blocked and ignored counters at global, user and community level, two community
 * factors and a community base timestamp, all with plain get and set.
 */
using System;
using System.Runtime.InteropServices;

namespace PellaLor.Enterprise.Data
{
    [ComVisibleAttribute(false)]
    public sealed class ToolbarUserStatisticsContainer : PellaLor.Common.ICloneable<ToolbarUserStatisticsContainer>
    {
        public ulong GlobalProcessed { get; set; } = 0;
        public ulong GlobalBlocked { get; set; } = 0;
        public ulong GlobalIgnored { get; set; } = 0;
        public ulong UserProcessed { get; set; } = 0;
        public ulong UserBlocked { get; set; } = 0;
        public ulong UserIgnored { get; set; } = 0;
        public ulong CommunityProcessed { get; set; } = 0;
        public ulong CommunityBlocked { get; set; } = 0;
        public float CommunityProcessedFactor { get; set; } = 0F;
        public float CommunityBlockedFactor { get; set; } = 0F;
        /// <summary>
        /// The default is a fixed time marked as UTC.
        /// </summary>
        public DateTime CommunityBaseValueTimestamp { get; set; } = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }
}
