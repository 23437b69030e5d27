/*
 * Represents one running SQL query sampled by the monitor, and turns it into text, a coloured
 * schedule bar and XML. The raw SqlQuery is formatted and tokenized lazily on first access and
 * then cached. The detail panes, the status summary and the colour logic all read the plain public
 * fields. PaintSchedule maps Start and End to pixels within the frame supplied by DrawingContext,
 * taking its colour from GetScheduleColor. SaveToXml and the XmlNode constructor mirror each
 * other: every attribute one writes the other reads back, and an optional caller-supplied map lets
 * a numeric id stand in for the query text.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Xml;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    /// <summary>
    /// Id, Start, End, Duration, RunStatus, Messages, the SSIS fields and ScheduleColorOverride
    /// come from Item; this class adds the per-session counters below.
    /// </summary>
    public class RunningQueryItem : Item
    {
        public string KeyStr;
        public string SqlQuery;
        public DateTime LastFlashDate;
        public string DatabaseName;
        public TimeSpan CpuTime;
        /// <summary>
        /// Sizes are whole megabytes; FormatInt groups their digits for display.
        /// </summary>
        public long ReadLogicalInMB;
        public long ReadPhysicalInMB;
        public long WriteInMB;
        public string NtUserName;
        public string HostName;
        public string ProgramName;
        public string ClientInterfaceName;
        public string ClientNetworkAddress;
        public string ClientNetworkPort;
        public int SessionId;
        public string WaitType;
        /// <summary>
        /// Null when nothing blocks the session; any value turns the bar red unless IsAggregated or
        /// an SSISDB database takes precedence in GetScheduleColor.
        /// </summary>
        public int? BlockingSessionId;
        /// <summary>
        /// When true, the bar is drawn as a black outline instead of being filled, and DetailsLeft
        /// leaves out the wait type and the blocking session.
        /// </summary>
        public bool IsAggregated;
        /// <summary>
        /// MemoryGrantDop also acts as the switch for the whole Memory Grant section of
        /// DetailsRight: when it is null, none of the other memory-grant fields are shown, even if
        /// they are set.
        /// </summary>
        public int? MemoryGrantDop;
        public DateTime? MemoryGrantRequestTime;
        public DateTime? MemoryGrantGrantTime;
        /// <summary>
        /// Each memory-grant field is optional; SaveToXml writes its attribute only when it has a
        /// value, and the XML constructor restores a missing attribute as null.
        /// </summary>
        public long? MemoryGrantRequestedMemoryInMB;
        public long? MemoryGrantGrantedMemoryInMB;
        public long? MemoryGrantRequireMemoryInMB;
        public long? MemoryGrantUsedMemoryInMB;
        public long? MemoryGrantMaxUsedMemoryInMB;
        public double? MemoryGrantQueryCost;
        public TimeSpan? MemoryGrantTimeout;
        public TimeSpan? MemoryGrantWaitTime;
        public long? MemoryGrantIdealMemoryInMB;
        public long? TempDbAllocationInMB;

        public RunningQueryItem PreviousRunningQueryItem;
        public RunningQueryItem NextRunningQueryItem;

        #region Details

        /// <summary>
        /// Cache for FormattedQuery; null means it has not been computed yet.
        /// </summary>
        private string _FormattedQuery;
        private IDictionary<int, SqlColorizer.Token> _Tokens;
        /// <summary>
        /// Parsed once from FormattedQuery rather than from SqlQuery, so the tokenizer sees the
        /// added header comment and the text without carriage returns.
        /// </summary>
        public IDictionary<int, SqlColorizer.Token> Tokens
        {
            get {
                if (_Tokens == null) {
                    _Tokens = new SqlColorizer().Parse(FormattedQuery);
                }
                return _Tokens;    
            }
        }
        /// <summary>
        /// Computed on first read and then kept, so later changes to SqlQuery are not reflected. A
        /// header comment line records whether SqlFormatter succeeded; if it throws, the exception
        /// message goes in the header and the unformatted query follows, so a formatting failure
        /// still yields the query text.
        /// </summary>
        public string FormattedQuery {
            get {
                if (_FormattedQuery == null) {
                    try {
                        _FormattedQuery = "/* Sql Query successfully formatted */" + Environment.NewLine + new SqlFormatter().Format(SqlQuery);
                    }
                    catch (Exception ex) {
                        _FormattedQuery = "/* Failed to format Sql Query : " + ex.Message + " */" + Environment.NewLine + SqlQuery;
                    }
                    // Strips every carriage return so line breaks are bare line feeds, whatever
                    // Environment.NewLine and the formatter produced.
                    _FormattedQuery = _FormattedQuery.Replace("\r", "");
                }
                return _FormattedQuery;
            }
        }

        /// <summary>
        /// Builds a text block with one label per line and values aligned by padding spaces, placed
        /// after the base details and a blank line.
        /// </summary>
        public override string DetailsLeft
        {
            get
            {
                // CPU share of elapsed time, computed only when Duration is at least one second so
                // that a zero or tiny span is never divided by. For example, 45 s of CPU over 90 s
                // gives "50" (the ##0 pattern drops decimals), and a run under one second gives
                // "-".
                var CpuPct = this.Duration.TotalSeconds >= 1 ? string.Format("{0:##0}", 100d * CpuTime.TotalSeconds / this.Duration.TotalSeconds) : "-";

                var Builder = new StringBuilder();
                Builder.AppendLine(base.DetailsLeft);
                Builder.AppendLine();
                // No culture is passed, so the / and : in the pattern are replaced by the current
                // culture's separators.
                Builder.AppendFormat("Last Flash:       {0:yyyy/MM/dd HH:mm:ss}", LastFlashDate);
                Builder.AppendLine();
                Builder.AppendFormat("Database:         {0}", DatabaseName);
                Builder.AppendLine();
                // The colons are escaped because TimeSpan custom formats reject an unescaped ':'.
                Builder.AppendFormat("Cpu Time:         {0:hh\\:mm\\:ss} ({1}%)", CpuTime, CpuPct);
                Builder.AppendLine();
                Builder.AppendFormat("Read Logical:     {0} MB", FormatInt(ReadLogicalInMB));
                Builder.AppendLine();
                Builder.AppendFormat("Read Physical:    {0} MB", FormatInt(ReadPhysicalInMB));
                Builder.AppendLine();
                Builder.AppendFormat("Write:            {0} MB", FormatInt(WriteInMB));
                Builder.AppendLine();
                Builder.AppendFormat("Nt User:          {0}", NtUserName);
                Builder.AppendLine();
                Builder.AppendFormat("Session Id:       {0}", SessionId);
                Builder.AppendLine();
                Builder.AppendFormat("Host Name:        {0}", HostName);
                Builder.AppendLine();
                Builder.AppendFormat("Program Name:     {0}", ProgramName);

                // Aggregated items end after Program Name; other items get a blank line and then
                // the wait type and the blocker, each shown as "none" when empty or null.
                if (!IsAggregated) {
                    Builder.AppendLine();
                    Builder.AppendLine();
                    Builder.AppendFormat("Wait Type:              {0}", string.IsNullOrEmpty(WaitType) ? "none" : WaitType);
                    Builder.AppendLine();
                    Builder.AppendFormat("Blocking Session Id:    {0}", BlockingSessionId.HasValue ? BlockingSessionId.Value.ToString() : "none");
                }

                return Builder.ToString();
            }
        }

        /// <summary>
        /// Groups digits in threes with spaces, using a custom pattern sized to the magnitude: 1234
        /// gives "1 234" and 1234567 gives "1 234 567". Values below 1000, including negatives, go
        /// through plain ToString. The space is a literal in the pattern, so the separator does not
        /// depend on the culture.
        /// </summary>
        private string FormatInt(long Value)
        {
            if (Value < 1000) {
                return Value.ToString();
            } else if (Value < 1000000) {
                return Value.ToString("# ###");
            } else if (Value < 1000000000) {
                return Value.ToString("# ### ###");
            } else if (Value < 1000000000000) {
                return Value.ToString("# ### ### ###");
            } else {
                return Value.ToString("# ### ### ### ###");
            }
        }

        /// <summary>
        /// Appends the Client Info block directly after the base text with no separator, then adds
        /// a Memory Grant block only when MemoryGrantDop has a value.
        /// </summary>
        public override string DetailsRight
        {
            get
            {
                StringBuilder Builder = new StringBuilder();
                Builder.Append(base.DetailsRight);
                Builder.Append("Client Info");
                Builder.AppendLine().Append("-----------");
                Builder.AppendLine().AppendFormat("Client Interface Name:  {0}", ClientInterfaceName);
                Builder.AppendLine().AppendFormat("Client Network Address: {0}", ClientNetworkAddress);
                Builder.AppendLine().AppendFormat("Client Network Port:    {0}", ClientNetworkPort);

                if (MemoryGrantDop != null) {

                    Builder.AppendLine();
                    Builder.AppendLine().Append("Memory Grant");
                    Builder.AppendLine().Append("------------");
                    Builder.AppendLine().AppendFormat("DOP:                 {0}", MemoryGrantDop.Value);
                    // Missing times print as empty text and missing sizes as "?".
                    Builder.AppendLine().AppendFormat("Memory Request Time: {0}", MemoryGrantRequestTime.HasValue ? MemoryGrantRequestTime.Value.ToString("yyyy/MM/dd HH:mm:ss") : string.Empty);
                    Builder.AppendLine().AppendFormat("Memory Grant Time:   {0}", MemoryGrantGrantTime.HasValue ? MemoryGrantGrantTime.Value.ToString("yyyy/MM/dd HH:mm:ss") : string.Empty);
                    Builder.AppendLine().AppendFormat("Requested Memory:    {0} MB", MemoryGrantRequestedMemoryInMB.HasValue ? FormatInt(MemoryGrantRequestedMemoryInMB.Value) : "?");
                    Builder.AppendLine().AppendFormat("Granted Memory:      {0} MB", MemoryGrantGrantedMemoryInMB.HasValue ? FormatInt(MemoryGrantGrantedMemoryInMB.Value) : "?");
                    Builder.AppendLine().AppendFormat("Required Memory:     {0} MB", MemoryGrantRequireMemoryInMB.HasValue ? FormatInt(MemoryGrantRequireMemoryInMB.Value) : "?");
                    Builder.AppendLine().AppendFormat("Used Memory:         {0} MB", MemoryGrantUsedMemoryInMB.HasValue ? FormatInt(MemoryGrantUsedMemoryInMB.Value) : "?");
                    Builder.AppendLine().AppendFormat("Max Used Memory:     {0} MB", MemoryGrantMaxUsedMemoryInMB.HasValue ? FormatInt(MemoryGrantMaxUsedMemoryInMB.Value) : "?");
                    Builder.AppendLine().AppendFormat("Ideal Memory:        {0} MB", MemoryGrantIdealMemoryInMB.HasValue ? FormatInt(MemoryGrantIdealMemoryInMB.Value) : "?");
                    // The cost is turned into a duration of that many seconds. Below one day
                    // (86400) it shows hh:mm:ss; from one day on, the pattern adds days, so 90061
                    // becomes "1 01:01:01".
                    Builder.AppendLine().AppendFormat("Query Cost:          {0}", MemoryGrantQueryCost.HasValue ? TimeSpan.FromSeconds(MemoryGrantQueryCost.Value).ToString(MemoryGrantQueryCost.Value < 86400 ? "hh\\:mm\\:ss" : @"d\ hh\:mm\:ss" ) : string.Empty);
                    Builder.AppendLine().AppendFormat("Timeout:             {0}", MemoryGrantTimeout.HasValue ? MemoryGrantTimeout.Value.ToString(@"hh\:mm\:ss") : string.Empty);
                    Builder.AppendLine().AppendFormat("Wait Time:           {0}", MemoryGrantWaitTime.HasValue ? MemoryGrantWaitTime.Value.ToString(@"hh\:mm\:ss") : string.Empty);
                    Builder.AppendLine().AppendFormat("TempDb Allocation:   {0} MB", TempDbAllocationInMB.HasValue ? FormatInt(TempDbAllocationInMB.Value) : "?");
                }

                return Builder.ToString();
            }
        }
        #endregion

        #region Rendering

        /// <summary>
        /// The raw, unformatted query text serves as the summary.
        /// </summary>
        public override string StatusSummary
        {
            get
            {
                return SqlQuery;
            }
        }

        public RunningQueryItem()
        {

        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: aggregated items are black, SSISDB
        /// is gray, any blocker is red, and then the wait type decides. With no wait type, the base
        /// colour applies. A blocked query in SSISDB therefore still shows gray.
        /// </summary>
        public override Color GetScheduleColor()
        {
            if (IsAggregated) {
                return Color.Black;
            } else if (DatabaseName == "SSISDB") {
                return Color.Gray;
            } else if (BlockingSessionId != null) {
                return Color.Red;
            } else if (!string.IsNullOrEmpty(WaitType)) {
                // Exact-match waits are tested before the LCK_ prefix; any other non-empty wait
                // falls through to chocolate.
                if (WaitType == "WAITFOR") {
                    return Color.Gray;
                } else if (WaitType == "CXPACKET" || WaitType == "EXECSYNC") {
                    return Color.Orange;
                } else if (WaitType == "ASYNC_NETWORK_IO") {
                    return Color.DeepSkyBlue;
                } else if (WaitType.StartsWith("LCK_")) {
                    return Color.Red;
                } else if (WaitType == "RESOURCE_SEMAPHORE") {
                    return Color.Yellow; // Better than Color.Gold which is too dark
                } else if (WaitType == "SLEEP_TASK") {
                    return Color.Fuchsia;
                } else {
                    return Color.Chocolate;
                }
            } else {
                return base.GetScheduleColor();
            }
        }

        public override void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, bool IsPaintingForParent)
        {
            long FrameTotalSeconds;
            DateTime FrameStartDate;
            DateTime FrameEndDate;
            DateTime StartDate;
            // History mode folds every item onto today: the frame is one day long and Start is
            // moved to today while keeping its time of day, so runs from different days share a
            // single 24-hour axis.
            if (DrawingContext.ScheduleType == ScheduleType.History) {
                FrameStartDate = DateTime.Today;
                FrameEndDate = FrameStartDate.AddDays(1);
                // The added millisecond makes the span 86400.001 s, which the cast truncates back
                // to 86400.
                FrameTotalSeconds =  (long)(FrameEndDate.AddMilliseconds(1) - FrameStartDate).TotalSeconds;
                // For example, a Start two days ago at 14:30 is shifted by 2 days, giving today at
                // 14:30.
                StartDate = this.Start.AddDays((DateTime.Today - this.Start.Date).Days);
            } else {
                // Live modes take the visible window and its length in seconds from
                // DrawingContext.
                FrameStartDate = DrawingContext.FrameStartDate;
                FrameEndDate = DrawingContext.FrameEndDate;
                FrameTotalSeconds = DrawingContext.FrameTotalSeconds;
                StartDate = this.Start;
            }

            // Pixels per second is the image width divided by FrameTotalSeconds; 14:30 in a
            // 1440-pixel history frame gives X = 52200 * 1440 / 86400 = 870.
            float X = (float)((StartDate - FrameStartDate).TotalSeconds * ReactiveImage.Width / FrameTotalSeconds);
            // The width uses End minus Start, which the history shift leaves unchanged, and is at
            // least one pixel so very short runs are still drawn and registered.
            float Width = (float)Math.Max(1, (this.End - this.Start).TotalSeconds * ReactiveImage.Width / FrameTotalSeconds);

            if (Width > 0) {
                // Aggregated items get an outline drawn with the schedule pen, the rest get a
                // filled bar drawn with the brush; the height stops one pixel short of the image.
                if (IsAggregated) {
                    ReactiveImage.Graphics.DrawRectangle(GetSchedulePen(), X, 0, Width, ReactiveImage.Height - 1);
                } else {
                    ReactiveImage.Graphics.FillRectangle(GetScheduleBrush(), X, 0, Width, ReactiveImage.Height - 1);
                }
            }

            // X and Width are truncated to whole pixels, and the extra pixel of width makes up for
            // the dropped fraction, so the registered area spans the drawn bar.
            ReactiveImage.ReactiveMap.Register((int)X, 0, (int)(Width + 1), ReactiveImage.Height, GetScheduleReactiveItem(DrawingContext));
        }
        #endregion

        #region Xml

        /// <summary>
        /// Passing no id map makes the query text be written inline.
        /// </summary>
        public override XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
        {
            return SaveToXml(Doc, ParentNode, null);
        }
        /// <summary>
        /// Appends a RunningQueryItem element to ParentNode and returns it. Optional values are
        /// written only when present, and the XML constructor reads each attribute under the same
        /// name.
        /// </summary>
        public XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode, IDictionary<string, int> SqlStatements)
        {
            XmlNode Node = Doc.CreateNode(XmlNodeType.Element, "RunningQueryItem", null);
            ParentNode.AppendChild(Node);

            Node.Attributes.Append(Doc.CreateAttribute("Id")).Value = this.Id.ToString();
            // The invariant culture keeps '/' and ':' literal here, and the constructor parses
            // dates with the same pattern and culture.
            Node.Attributes.Append(Doc.CreateAttribute("Start")).Value = this.Start.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            Node.Attributes.Append(Doc.CreateAttribute("End")).Value = this.End.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            Node.Attributes.Append(Doc.CreateAttribute("Duration")).Value = this.Duration.ToString();

            Node.Attributes.Append(Doc.CreateAttribute("RunStatus")).Value = this.RunStatus.ToString();

            // Null base fields and a Transparent colour override are left out; the constructor
            // reads their absence back as null and Transparent.
            if (this.SubSystem != null) Node.Attributes.Append(Doc.CreateAttribute("SubSystem")).Value = this.SubSystem;
            if (this.Command != null) Node.Attributes.Append(Doc.CreateAttribute("Command")).Value = this.Command;
            if (this.SsisFolder != null) Node.Attributes.Append(Doc.CreateAttribute("SsisFolder")).Value = this.SsisFolder;
            if (this.SsisProject != null) Node.Attributes.Append(Doc.CreateAttribute("SsisProject")).Value = this.SsisProject;
            if (this.SsisPackage != null) Node.Attributes.Append(Doc.CreateAttribute("SsisPackage")).Value = this.SsisPackage;
            if (this.SsisServer != null) Node.Attributes.Append(Doc.CreateAttribute("SsisServer")).Value = this.SsisServer;
            if (this.ScheduleColorOverride != Color.Transparent) Node.Attributes.Append(Doc.CreateAttribute("ScheduleColorOverride")).Value = ColorTranslator.ToHtml(this.ScheduleColorOverride);

            // A Messages child element is created only when there is at least one message, so an
            // empty list is not saved.
            if (this.Messages != null && this.Messages.Count > 0) {
                XmlNode MessagesNode = Doc.CreateNode(XmlNodeType.Element, "Messages", null);
                Node.AppendChild(MessagesNode);

                foreach (Message Message in this.Messages) {
                    Message.SaveToXml(Doc, MessagesNode);
                }

            }
            Node.Attributes.Append(Doc.CreateAttribute("SessionId")).Value = this.SessionId.ToString();
            Node.Attributes.Append(Doc.CreateAttribute("KeyStr")).Value = this.KeyStr;
            int SqlQueryId;
            // When the caller's map holds this exact query text, only its number is stored as
            // SqlQueryId; otherwise the full text goes into SqlQueryText. Exactly one of the two
            // is written, and the constructor checks SqlQueryId first.
            if (SqlStatements != null && SqlStatements.TryGetValue(this.SqlQuery, out SqlQueryId)) {
                Node.Attributes.Append(Doc.CreateAttribute("SqlQueryId")).Value = SqlQueryId.ToString();
            } else {
                Node.Attributes.Append(Doc.CreateAttribute("SqlQueryText")).Value = this.SqlQuery;
            }
            Node.Attributes.Append(Doc.CreateAttribute("LastFlashDate")).Value = this.LastFlashDate.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            Node.Attributes.Append(Doc.CreateAttribute("DatabaseName")).Value = this.DatabaseName;
            // CPU time is stored as total milliseconds and restored with
            // TimeSpan.FromMilliseconds.
            Node.Attributes.Append(Doc.CreateAttribute("CpuTime")).Value = this.CpuTime.TotalMilliseconds.ToString();
            Node.Attributes.Append(Doc.CreateAttribute("ReadLogicalInMB")).Value = this.ReadLogicalInMB.ToString();
            Node.Attributes.Append(Doc.CreateAttribute("ReadPhysicalInMB")).Value = this.ReadPhysicalInMB.ToString();
            Node.Attributes.Append(Doc.CreateAttribute("WriteInMB")).Value = this.WriteInMB.ToString();
            Node.Attributes.Append(Doc.CreateAttribute("NtUserName")).Value = this.NtUserName;
            Node.Attributes.Append(Doc.CreateAttribute("HostName")).Value = this.HostName;
            Node.Attributes.Append(Doc.CreateAttribute("ProgramName")).Value = this.ProgramName;
            Node.Attributes.Append(Doc.CreateAttribute("ClientInterfaceName")).Value = this.ClientInterfaceName;
            Node.Attributes.Append(Doc.CreateAttribute("ClientNetworkAddress")).Value = this.ClientNetworkAddress;
            Node.Attributes.Append(Doc.CreateAttribute("ClientNetworkPort")).Value = this.ClientNetworkPort;
            Node.Attributes.Append(Doc.CreateAttribute("WaitType")).Value = this.WaitType;
            // An absent attribute means no blocker.
            if (this.BlockingSessionId.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("BlockingSessionId")).Value = this.BlockingSessionId.Value.ToString();
            }
            // Stored as True or False, which bool.Parse reads back.
            Node.Attributes.Append(Doc.CreateAttribute("IsAggregated")).Value = this.IsAggregated.ToString();
            if (MemoryGrantDop.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantDop")).Value = MemoryGrantDop.Value.ToString();
            }
            if (MemoryGrantRequestTime.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantRequestTime")).Value = MemoryGrantRequestTime.Value.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            if (MemoryGrantGrantTime.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantGrantTime")).Value = MemoryGrantGrantTime.Value.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            if (MemoryGrantRequestedMemoryInMB.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantRequestedMemoryInMB")).Value = MemoryGrantRequestedMemoryInMB.Value.ToString();
            }
            if (MemoryGrantGrantedMemoryInMB.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantGrantedMemoryInMB")).Value = MemoryGrantGrantedMemoryInMB.Value.ToString();
            }
            if (MemoryGrantRequireMemoryInMB.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantRequireMemoryInMB")).Value = MemoryGrantRequireMemoryInMB.Value.ToString();
            }
            if (MemoryGrantUsedMemoryInMB.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantUsedMemoryInMB")).Value = MemoryGrantUsedMemoryInMB.Value.ToString();
            }
            if (MemoryGrantMaxUsedMemoryInMB.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantMaxUsedMemoryInMB")).Value = MemoryGrantMaxUsedMemoryInMB.Value.ToString();
            }
            if (MemoryGrantQueryCost.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantQueryCost")).Value = MemoryGrantQueryCost.Value.ToString();
            }
            if (MemoryGrantTimeout.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantTimeout")).Value = MemoryGrantTimeout.Value.ToString();
            }
            if (MemoryGrantWaitTime.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantWaitTime")).Value = MemoryGrantWaitTime.Value.ToString();
            }
            if (MemoryGrantIdealMemoryInMB.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("MemoryGrantIdealMemoryInMB")).Value = MemoryGrantIdealMemoryInMB.Value.ToString();
            }
            if (TempDbAllocationInMB.HasValue) {
                Node.Attributes.Append(Doc.CreateAttribute("TempDbAllocationInMB")).Value = TempDbAllocationInMB.Value.ToString();
            }
            return Node;
        }

        /// <summary>
        /// Rebuilds an item from an element written by SaveToXml, and rejects an element of any
        /// other name with XmlException. Attributes read without a null check must be present. A
        /// SqlQueryId must be a key of SqlStatements, which is the reverse of the text-to-id map
        /// used when saving.
        /// </summary>
        public RunningQueryItem(XmlNode Node, IDictionary<int, string> SqlStatements)
        {
            if (Node.Name != "RunningQueryItem") {
                throw new XmlException(string.Format("Expected RunningQueryItem, read {0}", Node.Name));
            }
            this.Id = long.Parse(Node.Attributes["Id"].Value);
            this.Start = DateTime.ParseExact(Node.Attributes["Start"].Value, "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            this.End = DateTime.ParseExact(Node.Attributes["End"].Value, "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            // Duration round-trips through TimeSpan's default string form.
            this.Duration = TimeSpan.Parse(Node.Attributes["Duration"].Value);
            // RunStatus is stored by member name, so renaming an enum member stops files saved
            // before the rename from loading.
            this.RunStatus = (RunStatus)Enum.Parse(typeof(RunStatus), Node.Attributes["RunStatus"].Value);
            this.SubSystem = Node.Attributes["SubSystem"] != null ? Node.Attributes["SubSystem"].Value : null;
            this.Command = Node.Attributes["Command"] != null ? Node.Attributes["Command"].Value : null;
            this.SsisFolder = Node.Attributes["SsisFolder"] != null ? Node.Attributes["SsisFolder"].Value : null;
            this.SsisProject = Node.Attributes["SsisProject"] != null ? Node.Attributes["SsisProject"].Value : null;
            this.SsisPackage = Node.Attributes["SsisPackage"] != null ? Node.Attributes["SsisPackage"].Value : null;
            this.SsisServer = Node.Attributes["SsisServer"] != null ? Node.Attributes["SsisServer"].Value : null;
            this.ScheduleColorOverride = Node.Attributes["ScheduleColorOverride"] != null ? ColorTranslator.FromHtml(Node.Attributes["ScheduleColorOverride"].Value) : Color.Transparent;
            this.SessionId = int.Parse(Node.Attributes["SessionId"].Value);
            this.KeyStr = Node.Attributes["KeyStr"].Value;
            this.SqlQuery = Node.Attributes["SqlQueryId"] != null ? SqlStatements[int.Parse(Node.Attributes["SqlQueryId"].Value)] : Node.Attributes["SqlQueryText"].Value;
            this.LastFlashDate = DateTime.ParseExact(Node.Attributes["LastFlashDate"].Value, "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            this.DatabaseName = Node.Attributes["DatabaseName"].Value;
            this.CpuTime = TimeSpan.FromMilliseconds(double.Parse(Node.Attributes["CpuTime"].Value));
            this.ReadLogicalInMB = long.Parse(Node.Attributes["ReadLogicalInMB"].Value);
            this.ReadPhysicalInMB = long.Parse(Node.Attributes["ReadPhysicalInMB"].Value);
            this.WriteInMB = long.Parse(Node.Attributes["WriteInMB"].Value);
            this.NtUserName = Node.Attributes["NtUserName"].Value;
            this.HostName = Node.Attributes["HostName"].Value;
            this.ProgramName = Node.Attributes["ProgramName"].Value;
            this.ClientInterfaceName = Node.Attributes["ClientInterfaceName"].Value;
            this.ClientNetworkAddress = Node.Attributes["ClientNetworkAddress"].Value;
            this.ClientNetworkPort = Node.Attributes["ClientNetworkPort"].Value;
            this.WaitType = Node.Attributes["WaitType"].Value;
            this.BlockingSessionId = Node.Attributes["BlockingSessionId"] != null ? int.Parse(Node.Attributes["BlockingSessionId"].Value) : (int?)null;
            this.IsAggregated = bool.Parse(Node.Attributes["IsAggregated"].Value);
            this.MemoryGrantDop = Node.Attributes["MemoryGrantDop"] != null ? int.Parse(Node.Attributes["MemoryGrantDop"].Value) : (int?)null;
            this.MemoryGrantRequestTime = Node.Attributes["MemoryGrantRequestTime"] != null ? DateTime.ParseExact(Node.Attributes["MemoryGrantRequestTime"].Value, "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : (DateTime?)null;
            this.MemoryGrantGrantTime = Node.Attributes["MemoryGrantGrantTime"] != null ? DateTime.ParseExact(Node.Attributes["MemoryGrantGrantTime"].Value, "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture) : (DateTime?)null;
            this.MemoryGrantRequestedMemoryInMB = Node.Attributes["MemoryGrantRequestedMemoryInMB"] != null ? long.Parse(Node.Attributes["MemoryGrantRequestedMemoryInMB"].Value) : (long?)null;
            this.MemoryGrantGrantedMemoryInMB = Node.Attributes["MemoryGrantGrantedMemoryInMB"] != null ? long.Parse(Node.Attributes["MemoryGrantGrantedMemoryInMB"].Value) : (long?)null;
            this.MemoryGrantRequireMemoryInMB = Node.Attributes["MemoryGrantRequireMemoryInMB"] != null ? long.Parse(Node.Attributes["MemoryGrantRequireMemoryInMB"].Value) : (long?)null;
            this.MemoryGrantUsedMemoryInMB = Node.Attributes["MemoryGrantUsedMemoryInMB"] != null ? long.Parse(Node.Attributes["MemoryGrantUsedMemoryInMB"].Value) : (long?)null;
            this.MemoryGrantMaxUsedMemoryInMB = Node.Attributes["MemoryGrantMaxUsedMemoryInMB"] != null ? long.Parse(Node.Attributes["MemoryGrantMaxUsedMemoryInMB"].Value) : (long?)null;
            this.MemoryGrantQueryCost = Node.Attributes["MemoryGrantQueryCost"] != null ? double.Parse(Node.Attributes["MemoryGrantQueryCost"].Value) : (double?)null;
            this.MemoryGrantTimeout = Node.Attributes["MemoryGrantTimeout"] != null ? TimeSpan.Parse(Node.Attributes["MemoryGrantTimeout"].Value) : (TimeSpan?)null;
            this.MemoryGrantWaitTime = Node.Attributes["MemoryGrantWaitTime"] != null ? TimeSpan.Parse(Node.Attributes["MemoryGrantWaitTime"].Value) : (TimeSpan?)null;
            this.MemoryGrantIdealMemoryInMB = Node.Attributes["MemoryGrantIdealMemoryInMB"] != null ? long.Parse(Node.Attributes["MemoryGrantIdealMemoryInMB"].Value) : (long?)null;
            this.TempDbAllocationInMB = Node.Attributes["TempDbAllocationInMB"] != null ? long.Parse(Node.Attributes["TempDbAllocationInMB"].Value) : (long?)null;

            // Only a Messages child is accepted, and under it only Message elements; anything else
            // throws XmlException. Each Messages element starts a fresh list.
            foreach (XmlNode ChildNode in Node.ChildNodes) {
                if (ChildNode.Name == "Messages") {
                    this.Messages = new List<Message>();
                    foreach (XmlNode DateTimeNode in ChildNode.ChildNodes) {
                        if (DateTimeNode.Name == "Message") {
                            this.Messages.Add(new Message(DateTimeNode));
                        } else {
                            throw new XmlException(string.Format("Did not expect {0} under Messages", DateTimeNode.Name));
                        }
                    }
                } else {
                    throw new XmlException(string.Format("Did not expect {0} under RunningQueryItem", ChildNode.Name));
                }
            }
        }
        #endregion

    }
}
