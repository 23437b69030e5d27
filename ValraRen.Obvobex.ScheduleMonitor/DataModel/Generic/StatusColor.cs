/*
 * Maps each run status to a fixed drawing colour. Item.GetScheduleColor uses it when no override
 * colour is set, so bars and outlines follow the status.
 */
using System.Drawing;

using Colors = System.Drawing.Color;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic {
    public static class StatusColor {
        public static System.Drawing.Color GetColor(RunStatus Status) {
            switch (Status) {
                case RunStatus.Failure:
                    return Colors.Red;
                case RunStatus.Warning:
                    return Colors.Coral;
                case RunStatus.Success:
                    return Colors.Green;
                case RunStatus.Running:
                    return Colors.Purple;
                case RunStatus.Retry:
                    return Colors.OrangeRed;
                case RunStatus.Canceled:
                    return Colors.Gray;
                case RunStatus.Created:
                    return Colors.DarkTurquoise;
                case RunStatus.Pending:
                    return Colors.Blue;
                // Warning, Retry and EndedUnexpectedly each use a different orange tone, which
                // keeps them apart from the red of Failure.
                case RunStatus.EndedUnexpectedly:
                    return Colors.DarkOrange;
                case RunStatus.Stopping:
                    return Colors.Brown;
                case RunStatus.Completed:
                    return Colors.Chocolate;
                // Any status not listed above is drawn in black.
                default:
                    return Colors.Black;
            }
        }
    }
}
