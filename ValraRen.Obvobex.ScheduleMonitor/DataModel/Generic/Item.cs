/*
 * Describes one run of a scheduled job on a row: its times, status, messages and command or SSIS
 * package details. PaintSchedule turns the times into a bar on a ReactiveImage, using the frame
 * from a DrawingContext. It colours the bar through GetScheduleColor, which takes the override
 * colour or a StatusColor colour, and registers the bar as a clickable region whose left click
 * opens a RunReportForm. The text properties give details and summaries for display, SaveToXml
 * writes the run and its messages as XML, and Clone copies the run under a new row.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using System.Windows.Forms; // For Cursor.

using System.Drawing;

using Color = System.Drawing.Color;

// for save/load
using System.IO.Compression;

using ValraRen.Obvobex.Connection;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic {
    [DebuggerDisplay("{ToString()}")]
    public class Item : IXml {
        public DatabaseConnection DbConnection { get; set; }
        public Row Row { get; set; }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public TimeSpan Duration { get; set; }
        public RunStatus RunStatus { get; set; }
        public IList<Message> Messages { get; set; }

        public String SubSystem { get; set; }
        public String Command { get; set; }

        public String SsisFolder { get; set; }
        public String SsisProject { get; set; }
        public String SsisPackage { get; set; }
        public String SsisServer { get; set; }

        public String UserName { get; set; }
        public String ServerName { get; set; }

        /// <summary>
        /// Transparent means no override: GetScheduleColor then falls back to the status colour,
        /// and SaveToXml leaves the attribute out.
        /// </summary>
        public Color ScheduleColorOverride { get; set; } = Color.Transparent;

        #region ToString: Details Left / Right
        public override string ToString() {
            return String.Format("{0} ({1:HH:mm:ss} - {2:HH:mm:ss})", RunStatus, Start, End);
        }

        /// <summary>
        /// Builds multi-line text: the row name and type when a row is set, then the times,
        /// duration and status, then each message, then only those optional fields that are neither
        /// null nor empty. Each field line starts with its own line break, so the text has no
        /// trailing newline unless the message block comes last.
        /// </summary>
        public virtual String DetailsLeft {
            get {
                StringBuilder SB = new StringBuilder();

                if (Row != null)
                    SB.AppendFormat("{0} [{1}]", Row.Name, Row.RowType).AppendLine();

                SB.AppendLine().AppendFormat("Start time:     {0:yyyy/MM/dd HH:mm:ss}", Start);
                SB.AppendLine().AppendFormat("End time:       {0:yyyy/MM/dd HH:mm:ss}", End);
                SB.AppendLine().AppendFormat("Duration:       {0}", Duration);
                SB.AppendLine().AppendFormat("Status:         {0}", RunStatus);

                if (Messages != null && Messages.Count > 0) {
                    SB.AppendLine().AppendLine().AppendLine("Messages:");
                    foreach (Message m in Messages)
                        SB.AppendLine(m.ToString());
                }

                if (!String.IsNullOrEmpty(SubSystem))
                    SB.AppendLine().AppendFormat("SubSystem:      {0}", SubSystem);

                if (!String.IsNullOrEmpty(SsisPackage))
                    SB.AppendLine().AppendFormat("SSIS Package:   {0} / {1} / {2}", SsisFolder, SsisProject, SsisPackage);

                if (!String.IsNullOrEmpty(Command))
                    SB.AppendLine().AppendFormat("Command:        {0}", Command);

                if (!String.IsNullOrEmpty(UserName))
                    SB.AppendLine().AppendFormat("UserName:       {0}", UserName);
                if (!String.IsNullOrEmpty(ServerName))
                    SB.AppendLine().AppendFormat("ServerName:     {0}", ServerName);

                return SB.ToString();
            }
        }
        /// <summary>
        /// Empty in this class; it is virtual so a derived item can supply right-hand text.
        /// </summary>
        public virtual String DetailsRight {
            get {
                return String.Empty;
            }
        }
        #endregion

        public virtual String ShortStatus {
            get {
                return RunStatus.ToString();
            }
        }

        /// <summary>
        /// Gives the row name, or the Id when no row is set. When the list has a non-null first
        /// entry, that message's text follows on a second line; later messages are not shown.
        /// </summary>
        public virtual String StatusSummary
        {
            get
            {
                if (this.Messages != null && Messages.Count > 0 && Messages[0] != null)
                {
                    return (this.Row != null ? this.Row.Name : Id.ToString()) + Environment.NewLine + Messages[0].MessageText;
                }
                else
                {
                    if (this.Row != null)
                        return Row.Name;
                    else
                        return Id.ToString();
                }
            }
        }
        public long Id { get; set; }

        #region Get RTF Details.
        /// <summary>
        /// Return the Rtf Layout Details of the Item.
        /// </summary>
        /// <returns>The RTF details of the Item</returns>
        public virtual String RtfDetails {
            get {
                return GetRtfDetails(null);
            }
        }

        /// <summary>
        /// Returns null here, so RtfDetails is null unless a derived class overrides this method.
        /// </summary>
        public virtual String GetRtfDetails(String GetRtfDetails) {
            return null;
        }
        #endregion

        #region Paint Schedule
        /// <summary>
        /// X is the seconds from the frame start, times the image width, over the frame seconds.
        /// With an 864-pixel image and an 86400-second frame, a start at 14:30 (52200 s) gives X =
        /// 522, and a one-hour run gives w = 36. The width comes from End minus Start, not from
        /// Duration, and never drops below one pixel. A start before the frame gives a negative X.
        /// A zero FrameTotalSeconds makes the double division give infinite or NaN coordinates
        /// rather than an exception.
        /// </summary>
        public virtual void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, Boolean IsPaintingForParent) {
            long FrameTotalSeconds;
            DateTime FrameStartDate, FrameEndDate, ItemStartDate;

            ScheduleType ScheduleType = DrawingContext.ScheduleType;

            switch (ScheduleType) {
                // For History, we don't care about other dates but today in terms of location in the frame. Only the whole duration.
                case ScheduleType.History:
                    // History folds every run onto one day: the frame runs from today's midnight
                    // to the next midnight plus one millisecond, and the long cast makes that
                    // 86400 seconds.
                    FrameStartDate = DateTime.Today;
                    FrameEndDate = DateTime.Today.AddDays(1).AddMilliseconds(1);
                    FrameTotalSeconds = (long)(FrameEndDate - FrameStartDate).TotalSeconds;

                    // Compute location.
                    ItemStartDate = Start.AddDays((DateTime.Today - Start.Date).Days);
                    break;

                // For Normal, we consider dates in the year and hours in the day.
                case ScheduleType.Normal:
                // Normal, and any other type, use the frame held in the drawing context.
                default:
                    FrameStartDate = DrawingContext.FrameStartDate;
                    FrameEndDate = DrawingContext.FrameEndDate;
                    FrameTotalSeconds = DrawingContext.FrameTotalSeconds;

                    ItemStartDate = Start;
                    break;
            }

            float X = (float)((ItemStartDate - FrameStartDate).TotalSeconds * ReactiveImage.Width / FrameTotalSeconds);
            // The clickable region registered below uses this same X and w cut to whole pixels,
            // over the full image height.
            float w = Math.Max(1f, (float)((End - Start).TotalSeconds * ReactiveImage.Width / FrameTotalSeconds));

            // Draw a Rectangle around the whole item.
            // A transparent colour skips the outline, and a 1-pixel bar gets no fill, so only its
            // outline marks it.
            using (Pen SchedulePen = GetSchedulePen())
                if (SchedulePen.Color != Color.Transparent)
                    ReactiveImage.Graphics.DrawRectangle(SchedulePen, X, 0, w, ReactiveImage.Height - 1);

            // Draw Item Inside.
            if (w > 1f)
                using (Brush ScheduleBrush = GetScheduleBrush())
                    ReactiveImage.Graphics.FillRectangle(ScheduleBrush, X, 1, w, ReactiveImage.Height - 2);

            // Register the Reactive Brush.
            ReactiveImage.ReactiveMap.Register((int)X, 0, (int)w, ReactiveImage.Height, GetScheduleReactiveItem(DrawingContext));
        }

        /// <summary>
        /// The override wins whenever it is not Transparent; otherwise the colour comes from the
        /// run status through StatusColor.
        /// </summary>
        public virtual Color GetScheduleColor() {
            if (ScheduleColorOverride != Color.Transparent)
                return ScheduleColorOverride;
            return StatusColor.GetColor(RunStatus);
        }

        public virtual Pen GetSchedulePen() {
            // A new Pen and Brush are made on each call; the caller disposes them.
            return new Pen(GetScheduleColor());
        }

        /// <summary>
        /// Keeps the colour but sets its alpha to 128, so the fill is half transparent while the
        /// outline from GetSchedulePen stays opaque; any alpha in an override colour is replaced.
        /// </summary>
        public virtual Brush GetScheduleBrush() {
            return new SolidBrush(Color.FromArgb(128, GetScheduleColor()));
        }

        /// <summary>
        /// Opens a new modeless RunReportForm for the item carried in the event args, which need
        /// not be this instance. Each click opens another window, and nothing opens when the args
        /// carry no item.
        /// </summary>
        public void ShowRunReport(Object Sender, ReactiveItemEventArgs Args) {
            if (Args.ReactiveItem.Item != null) {
                RunReportForm RunReport = new RunReportForm(Args.ReactiveItem.Item);
                RunReport.Show();
            }
        }

        /// <summary>
        /// Starts from the row's reactive item, so Row must be set or this throws. The result then
        /// carries this run, shows a hand cursor and opens the run report on left click.
        /// </summary>
        public virtual ReactiveItem GetScheduleReactiveItem(DrawingContext DrawingContext) {
            ReactiveItem Result = Row.GetScheduleReactiveItem(DrawingContext);
            Result.Item = this;
            Result.Cursor = Cursors.Hand;
            Result.LeftClick = ShowRunReport;
            return Result;
        }
        #endregion

        #region IXml
        /// <summary>
        /// Writes an Item element under ParentNode. The times use a fixed millisecond format in the
        /// invariant culture, and Duration uses TimeSpan's default text. Each string attribute is
        /// written only when its value is not null, so an empty string is kept but a null one is
        /// left out.
        /// </summary>
        public virtual XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode) {
            XmlNode Node = Doc.CreateNode(XmlNodeType.Element, "Item", null);
            ParentNode.AppendChild(Node);

            XmlAttribute IdAttrib = Doc.CreateAttribute("Id"); Node.Attributes.Append(IdAttrib);
            IdAttrib.Value = Id.ToString();

            XmlAttribute StartTimeAttrib = Doc.CreateAttribute("Start"); Node.Attributes.Append(StartTimeAttrib);
            // Fixed format with milliseconds in the invariant culture, so values round-trip
            // exactly.
            StartTimeAttrib.Value = Start.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            XmlAttribute EndTimeAttrib = Doc.CreateAttribute("End"); Node.Attributes.Append(EndTimeAttrib);
            EndTimeAttrib.Value = End.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            XmlAttribute DurationAttrib = Doc.CreateAttribute("Duration"); Node.Attributes.Append(DurationAttrib);
            DurationAttrib.Value = Duration.ToString();

            XmlAttribute RunStatusAttrib = Doc.CreateAttribute("RunStatus"); Node.Attributes.Append(RunStatusAttrib);
            RunStatusAttrib.Value = RunStatus.ToString();

            if (SubSystem != null) {
                XmlAttribute SubSystemAttrib = Doc.CreateAttribute("SubSystem"); Node.Attributes.Append(SubSystemAttrib);
                SubSystemAttrib.Value = SubSystem;
            }

            if (Command != null) {
                XmlAttribute CommandAttrib = Doc.CreateAttribute("Command"); Node.Attributes.Append(CommandAttrib);
                CommandAttrib.Value = Command;
            }

            if (SsisFolder != null) {
                XmlAttribute SsisFolderAttrib = Doc.CreateAttribute("SsisFolder"); Node.Attributes.Append(SsisFolderAttrib);
                SsisFolderAttrib.Value = SsisFolder;
            }

            if (SsisProject != null) {
                XmlAttribute SsisProjectAttrib = Doc.CreateAttribute("SsisProject"); Node.Attributes.Append(SsisProjectAttrib);
                SsisProjectAttrib.Value = SsisProject;
            }

            if (SsisPackage != null) {
                XmlAttribute SsisPackageAttrib = Doc.CreateAttribute("SsisPackage"); Node.Attributes.Append(SsisPackageAttrib);
                SsisPackageAttrib.Value = SsisPackage;
            }

            if (SsisServer != null) {
                XmlAttribute SsisServerAttrib = Doc.CreateAttribute("SsisServer"); Node.Attributes.Append(SsisServerAttrib);
                SsisServerAttrib.Value = SsisServer;
            }

            if (ScheduleColorOverride != Color.Transparent) {
                XmlAttribute ScheduleColorOverrideAttrib = Doc.CreateAttribute("ScheduleColorOverride"); Node.Attributes.Append(ScheduleColorOverrideAttrib);
                // ColorTranslator.ToHtml gives a known colour's name or a #RRGGBB value, so any
                // alpha in the override is not written.
                ScheduleColorOverrideAttrib.Value = ColorTranslator.ToHtml(ScheduleColorOverride);
            }

            // A non-null list writes a Messages element even when it is empty, with one child
            // element per message in list order.
            if (Messages != null) {
                XmlNode MessagesNode = Doc.CreateNode(XmlNodeType.Element, "Messages", null);
                Node.AppendChild(MessagesNode);

                foreach (Message M in Messages)
                    M.SaveToXml(Doc, MessagesNode);
            }

            return Node;
        }

        #endregion

        #region Clone
        /// <summary>
        /// Shallow copy: the Messages list and DbConnection are shared with the original.
        /// </summary>
        public virtual Item Clone(Row NewParent) {
            // Copies every property listed here but attaches the copy to NewParent, so the clone
            // belongs to another row; this base method always returns a plain Item.
            return new Item() {
                DbConnection = DbConnection,
                Start = Start,
                End = End,
                Duration = Duration,
                Command = Command,
                Messages = Messages,
                SsisFolder = SsisFolder,
                SsisPackage = SsisPackage,
                SsisProject = SsisProject,
                SsisServer = SsisServer,
                SubSystem = SubSystem,
                Row = NewParent,
                RunStatus = RunStatus,
                Id = Id,
                UserName = UserName,
                ServerName = ServerName,
                ScheduleColorOverride = ScheduleColorOverride,
            };
        }
        #endregion
    }
}
