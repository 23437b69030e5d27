/*
 * Builds the disk-usage part of the monitor's row tree from snapshot rows in the monitoring
 * database's monitor.DiskUsage table whose FlashDate falls inside a date range. Load first checks
 * that the table can be queried, then reads each snapshot row once and places it under one header
 * row in two trees. One tree runs by database, file type and file. The other runs by drive, file
 * type, database and file, and is only built when the row carries drive totals; its rows hold
 * stacked-area values summed per snapshot time. After reading, Load chains each collected row's
 * items end to start, and then uses FillSubItems and GetWorstItem to give the upper by-database
 * rows the most-filled file of each snapshot. Progress is reported to the optional ExpectedTasks
 * as Running, then as Done, Aborted or Error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.DiskUsage
{
    /// <summary>
    /// Loader for the DiskUsageLoad task. Load returns the tree through its result and also keeps
    /// the header and both group rows in public properties, so the caller can reach them after a
    /// load.
    /// </summary>
    public class DiskUsageLoader : AbstractLoader
    {
        #region Private stuff

        /// <summary>
        /// The following fields are set at the top of each Load call and read by the loop and the
        /// helpers. The values are replaced on every call, so two loads running at the same time on
        /// one instance would share them.
        /// </summary>
        private DatabaseConnection _DbConnection = null;
        /// <summary>
        /// Source of the Expanded flag for every row built here. Each new row takes the value
        /// returned when its key is added with false.
        /// </summary>
        private ExpandedMemory _ExpandedMemory = null;
        private DateTime _StartDate;
        private DateTime _EndDate;
        /// <summary>
        /// May be null; every status update checks for that first.
        /// </summary>
        private ExpectedTasks _ExpectedTasks = null;
        /// <summary>
        /// Multiplier applied to the DisplayHeight of the database, file-type, file and by-drive
        /// group rows. Drive-tree rows below the group use a fixed 6 instead.
        /// </summary>
        private int _HeightFactor;

        #endregion

        #region Props

        /// <summary>
        /// Root of the returned tree. It stays null when the probe fails or the query returns no
        /// rows, and in both cases Load returns null.
        /// </summary>
        public Row HeaderRow { get; private set; }

        /// <summary>
        /// Group row holding one child per database name. It is created together with the header on
        /// the first row read.
        /// </summary>
        public Row ByDatabaseRow { get; private set; }
        /// <summary>
        /// Group row for the drive tree. It is created only when some row has both drive columns
        /// non-null, so it can be null while HeaderRow is set.
        /// </summary>
        public Row ByDriveRow { get; private set; }

        #endregion

        #region Construction stuff

        /// <summary>
        /// Registers the task definition with the base class, which supplies Task and Timeout used
        /// during Load.
        /// </summary>
        public DiskUsageLoader()
            : base(TaskDefinition.DiskUsageLoad)
        {
            // With 4, a row whose default DisplayHeight is h is drawn at 4h, which leaves room for
            // the per-file graphs.
            this._HeightFactor = 4;
        }

        #endregion

        #region Loading datas
        /// <summary>
        /// The following images are read once, when the class is initialized, and are shared by
        /// every row built by every instance.
        /// </summary>
        private static System.Drawing.Image _ImageDiskSpace = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.DiskSpace;
        private static System.Drawing.Image _ImageDiskSpaceDatabase = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.DiskSpaceDatabase;
        private static System.Drawing.Image _ImageDiskSpaceDataFile = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.DiskSpaceDataFile;
        private static System.Drawing.Image _ImageDiskSpaceLogFile = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.DiskSpaceLogFile;

        /// <summary>
        /// Rebuilds the whole tree from scratch on each call. It returns a one-entry dictionary
        /// keyed by the header key, or null when the table is unavailable or no row matches the
        /// range. Any other exception is recorded as Error and rethrown. StartDate and EndDate are
        /// bound as query parameters, and BETWEEN includes both ends.
        /// </summary>
        public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
        {
            this._DbConnection = DbConnection;
            this._ExpandedMemory = ExpandedMemory;
            this._ExpectedTasks = ExpectedTasks;
            this._StartDate = StartDate;
            this._EndDate = EndDate;

            // Clears the previous load's rows so a failed or empty load does not leave an older
            // tree visible through the properties.
            this.ByDriveRow = this.ByDatabaseRow = this.HeaderRow = null;

            // Collects the rows whose items are chained end to start after reading. These are the
            // file rows of the database tree and every drive-tree row, but not the header, the
            // group rows, the database rows or the file-type rows.
            List<Row> LastRows = new List<Row>();
            // Every DiskUsageItem grouped by snapshot time. Because it is a SortedList,
            // FillSubItems walks the times in ascending order.
            IDictionary<DateTime, IList<DiskUsageItem>> ItemsByFlashDate = new SortedList<DateTime, IList<DiskUsageItem>>();

            #region Var

            // Keys built once per call and shared by the rows that use them as Key or ParentKey.
            DiskUsageHeaderKey oHeaderKey = new DiskUsageHeaderKey();
            DiskUsageGroupKey ByDatabaseGroupKey = new DiskUsageGroupKey("By Database");
            DiskUsageGroupKey ByDriveGroupKey = new DiskUsageGroupKey("By Drive");

            #endregion

            #region Initialize state

            // Marks the task as running before any database work, so a failure below always moves
            // it on from Running.
            if (this._ExpectedTasks != null)
                this._ExpectedTasks.Add(this.Task, ValraRen.Obvobex.ScheduleMonitor.ExpectedTasks.Status.Running);
            #endregion

            try
            {
                // The connection is disposed when the reading block ends. The post-processing
                // after it works only on the in-memory rows.
                using (IDbConnection oConnection = this._DbConnection.GetConnection())
                    {
                    // Probes the table before the real query. If no monitoring database is
                    // configured, or the probe reports failure, the task is marked Aborted and
                    // null is returned without building anything. A ']' in the database name is
                    // doubled so the name stays inside the bracketed T-SQL identifier.
                    if (this.GetMonitoringDatabase(DbConnection) == null
                        || !Connection.Helper.TryExecuteNonQuery(oConnection, string.Format("SELECT TOP 1 1 FROM [{0}].monitor.DiskUsage", this.GetMonitoringDatabase(DbConnection).Replace("]", "]]")), 0))
                        {
                        if (this._ExpectedTasks != null)
                            this._ExpectedTasks.SetStatus(this.Task, ValraRen.Obvobex.ScheduleMonitor.ExpectedTasks.Status.Aborted);
                        return null;
                        }
                    #region Load Datas

                    using (IDbCommand oCommand = oConnection.CreateCommand())
                        {
                        // Timeout comes from the base class and applies to this query only.
                        oCommand.CommandTimeout = this.Timeout;

                        // Casting FlashDate to smalldatetime rounds it to the minute in SQL
                        // Server. Rows of one snapshot therefore share the same FlashDate and the
                        // same string key below. NULLIF turns a '0Mb' growth setting into NULL.
                        oCommand.CommandText =
                            string.Format(@"
SELECT
	CAST(du.FlashDate AS smalldatetime) AS FlashDate,
	du.DatabaseName,
	du.FileName,
	du.FileType,
	du.DriveName,
	du.TotalSizeInMB,
	du.AvailableSpaceInMB,
	du.PhysicalName,
	NULLIF(du.GrowthUnits, '0Mb'),
	du.MaxFileSizeInMB,
	du.DriveAvailableSpaceInMB,
	du.DriveTotalSpaceInMB
FROM [{0}].monitor.DiskUsage du
WHERE 1 = 1
AND du.FlashDate BETWEEN @StartDate AND @EndDate
"
, this.GetMonitoringDatabase(DbConnection).Replace("]", "]]"));
                        Connection.Helper.AddParameter(oCommand, "StartDate", this._StartDate);
                        Connection.Helper.AddParameter(oCommand, "EndDate", this._EndDate);

                        // The reader yields rows in no stated order, since the query has no ORDER
                        // BY. Each tree node is created by the first row that needs it.
                        using (IDataReader oReader = oCommand.ExecuteReader())
                            {
                            // Zero-based index of the source row. It is used as the Id of every
                            // item built from that row.
                            int i = 0;
                            while (oReader.Read())
                                {
                                #region Load Data
                                // FlashDate, TotalSizeInMB and AvailableSpaceInMB must be
                                // non-null: Convert throws on DBNull, and the exception ends the
                                // load with Error status.
                                DateTime FlashDate = Convert.ToDateTime(oReader[0]);
                                string DatabaseName = Convert.ToString(oReader[1]) ?? "???";
                                string FileName = Convert.ToString(oReader[2]) ?? "???";
                                string FileType = Convert.ToString(oReader[3]) ?? "???";
                                string DriveName = Convert.ToString(oReader[4]) ?? "???";
                                long TotalSizeInMB = Convert.ToInt64(oReader[5]);
                                long AvailableSpaceInMB = Convert.ToInt64(oReader[6]);
                                string PhysicalName = Convert.ToString(oReader[7]) ?? "???";
                                // A '0Mb' growth value arrives here as NULL because of the NULLIF
                                // in the query.
                                string GrowthUnits = Convert.ToString(oReader[8]) ?? string.Empty;
                                // The max-size and drive columns may be NULL and stay null here.
                                // When either drive column is null, the row is skipped in the
                                // drive tree.
                                long? MaxFileSizeInMB = Convert.IsDBNull(oReader[9]) ? null as long? : Convert.ToInt64(oReader[9]);
                                long? DriveAvailableSpaceInMB = Convert.IsDBNull(oReader[10]) ? null as long? : Convert.ToInt64(oReader[10]);
                                long? DriveTotalSpaceInMB = Convert.IsDBNull(oReader[11]) ? null as long? : Convert.ToInt64(oReader[11]);
                                // String key used in every row's Items dictionary. FillSubItems
                                // builds the same format, so items for one snapshot time match
                                // across rows.
                                string FlashDateString = FlashDate.ToString("yyyy/MM/dd HH:mm:ss");
                                #endregion

                                #region Header Row
                                // The header is created on the first row read, so an empty result
                                // leaves it null and makes Load return null.
                                if (this.HeaderRow == null)
                                    {
                                    this.HeaderRow = new Row()
                                        {
                                        DbConnection = this._DbConnection,
                                        Key = oHeaderKey,
                                        RowType = oHeaderKey.RowType,
                                        Name = "Disk Usage",
                                        PaintSubItems = false,
                                        Expanded = this._ExpandedMemory.Add(oHeaderKey, false),
                                        Parent = null,
                                        ParentKey = null,
                                        Enabled = true,
                                        IconImage = _ImageDiskSpace,
                                        };
                                    }
                                #endregion

                                #region Database Node
                                // The by-database group is created right after the header and
                                // added as its first child. Unlike the rows below it, its height
                                // is not scaled.
                                if (this.ByDatabaseRow == null)
                                    {
                                    this.ByDatabaseRow = new Row()
                                        {
                                        DbConnection = this._DbConnection,
                                        Key = ByDatabaseGroupKey,
                                        RowType = ByDatabaseGroupKey.RowType,
                                        Name = ByDatabaseGroupKey.GroupName,
                                        PaintSubItems = false,
                                        Expanded = this._ExpandedMemory.Add(ByDatabaseGroupKey, false),
                                        Parent = this.HeaderRow,
                                        ParentKey = oHeaderKey,
                                        Enabled = true,
                                        IconImage = _ImageDiskSpace,
                                        };
                                    this.HeaderRow.Children.Add(ByDatabaseGroupKey, this.ByDatabaseRow);
                                    }
                                // Database rows are found by a key made from the database name
                                // alone, so every file of a database shares one node.
                                DiskUsageDbKey DatabaseKey = new DiskUsageDbKey(DatabaseName);
                                Row DatabaseRow;
                                if (!this.ByDatabaseRow.Children.TryGetValue(DatabaseKey, out DatabaseRow))
                                    {
                                    DatabaseRow = new Row()
                                        {
                                        DbConnection = this._DbConnection,
                                        Enabled = true,
                                        Key = DatabaseKey,
                                        Name = DatabaseName,
                                        PaintSubItems = false,
                                        Parent = this.ByDatabaseRow,
                                        ParentKey = ByDatabaseGroupKey,
                                        RowType = DatabaseKey.RowType,
                                        Expanded = this._ExpandedMemory.Add(DatabaseKey, false),
                                        IconImage = _ImageDiskSpaceDatabase,
                                        };
                                    // Scaled only when the row is first created, so repeated rows
                                    // for the same database do not multiply the height again.
                                    DatabaseRow.DisplayHeight *= this._HeightFactor;
                                    this.ByDatabaseRow.Children.Add(DatabaseKey, DatabaseRow);
                                    }
                                #endregion

                                #region FileType Node
                                // The key includes the database name, so the same file type under
                                // two databases gives two separate nodes.
                                DiskUsageFileTypeKey FileTypeKey = new DiskUsageFileTypeKey(DatabaseName, FileType);
                                Row FileTypeRow;
                                if (!DatabaseRow.Children.TryGetValue(FileTypeKey, out FileTypeRow))
                                    {
                                    // The icon test upper-cases the file type. Any value other
                                    // than DATA, in any case, gets the log-file icon.
                                    FileTypeRow = new Row()
                                        {
                                        DbConnection = this._DbConnection,
                                        Enabled = true,
                                        Key = FileTypeKey,
                                        Name = FileType,
                                        PaintSubItems = false,
                                        Parent = DatabaseRow,
                                        ParentKey = DatabaseKey,
                                        RowType = FileTypeKey.RowType,
                                        Expanded = this._ExpandedMemory.Add(FileTypeKey, false),
                                        IconImage = FileType.ToUpper() == "DATA" ? _ImageDiskSpaceDataFile : _ImageDiskSpaceLogFile,
                                        };
                                    FileTypeRow.DisplayHeight *= this._HeightFactor;
                                    DatabaseRow.Children.Add(FileTypeKey, FileTypeRow);
                                    }
                                #endregion

                                #region FileName Node
                                // The file node is keyed by database, file type and file name, and
                                // holds one item per snapshot time.
                                DiskUsageDbFileKey FileNameKey = new DiskUsageDbFileKey(DatabaseName, FileType, FileName);
                                Row FileNameRow;
                                if (!FileTypeRow.Children.TryGetValue(FileNameKey, out FileNameRow))
                                    {
                                    FileNameRow = new Row()
                                        {
                                        DbConnection = this._DbConnection,
                                        Enabled = true,
                                        Key = FileNameKey,
                                        Name = FileName,
                                        PaintSubItems = false,
                                        Parent = FileTypeRow,
                                        ParentKey = FileTypeKey,
                                        RowType = FileNameKey.RowType,
                                        Expanded = this._ExpandedMemory.Add(FileNameKey, false),
                                        IconImage = FileType.ToUpper() == "DATA" ? _ImageDiskSpaceDataFile : _ImageDiskSpaceLogFile,
                                        };
                                    FileNameRow.DisplayHeight *= this._HeightFactor;
                                    FileTypeRow.Children.Add(FileNameKey, FileNameRow);
                                    // File rows are listed for end-to-start chaining after
                                    // reading.
                                    LastRows.Add(FileNameRow);
                                    }
                                #endregion

                                #region Item

                                // Start and End both equal the snapshot time at first. The
                                // chaining step later stretches End to the next snapshot of the
                                // same row.
                                DiskUsageItem FileItem = new DiskUsageItem()
                                {
                                    DbConnection = this._DbConnection,
                                    Start = FlashDate,
                                    End = FlashDate,
                                    DatabaseName = DatabaseName,
                                    FileType = FileType,
                                    FileName = FileName,
                                    FlashDate = FlashDate,
                                    DiskName = DriveName,
                                    PhysicalName = PhysicalName,
                                    AvailableSpaceInMB = AvailableSpaceInMB,
                                    MaxFileSizeInMB = MaxFileSizeInMB,
                                    TotalSizeInMB = TotalSizeInMB,
                                    DiskAvailableInMB = DriveAvailableSpaceInMB,
                                    GrowthUnits = GrowthUnits,
                                    Row = FileNameRow,
                                    RunStatus = RunStatus.Success,
                                    Id = i,
                                };

                                // If two source rows give the same file and minute, only the first
                                // becomes the row's item.
                                if (!FileNameRow.Items.ContainsKey(FlashDateString))
                                    FileNameRow.Items.Add(FlashDateString, FileItem);

                                // Unlike the row items, every item is kept here, duplicates
                                // included, so GetWorstItem sees all of them.
                                if (!ItemsByFlashDate.ContainsKey(FlashDate))
                                    ItemsByFlashDate.Add(FlashDate, new List<DiskUsageItem>());
                                ItemsByFlashDate[FlashDate].Add(FileItem);
                                #endregion
                                
                                // Builds the drive tree only when both drive totals are known,
                                // because the drive chart needs the total for its scale and the
                                // used value is total minus available.
                                if (DriveAvailableSpaceInMB != null && DriveTotalSpaceInMB != null)
                                {
                                    #region Drive by time
                                    #region Drive Row

                                    // The by-drive group is added to the header after the
                                    // by-database group, so it comes second in the header's
                                    // children.
                                    if (this.ByDriveRow == null)
                                    {
                                        this.ByDriveRow = new Row()
                                        {
                                            DbConnection = this._DbConnection,
                                            Key = ByDriveGroupKey,
                                            RowType = ByDriveGroupKey.RowType,
                                            Name = ByDriveGroupKey.GroupName,
                                            PaintSubItems = false,
                                            Expanded = this._ExpandedMemory.Add(ByDriveGroupKey, false),
                                            Parent = this.HeaderRow,
                                            ParentKey = oHeaderKey,
                                            Enabled = true,
                                            IconImage = _ImageDiskSpace,
                                        };
                                        this.ByDriveRow.DisplayHeight *= this._HeightFactor;
                                        this.HeaderRow.Children.Add(ByDriveGroupKey, this.ByDriveRow);
                                    }

                                    DiskUsageDriveKey DriveKey = new DiskUsageDriveKey(DriveName);
                                    Row DriveRow;
                                    // One drive row per drive name, whichever database the file
                                    // belongs to.
                                    if (!this.ByDriveRow.Children.TryGetValue(DriveKey, out DriveRow))
                                    {
                                        // The legend scale runs from 0 to the total space of the
                                        // first row seen for this drive. With a total of 500000
                                        // MB, the Used gradient added below turns from green at
                                        // 400000 to orange at 450000 and to red at 500000.
                                        DriveRow = new StackedAreaRow()
                                        {
                                            DbConnection = this._DbConnection,
                                            Key = DriveKey,
                                            RowType = DriveKey.RowType,
                                            Name = DriveKey.DriveName,
                                            PaintSubItems = false,
                                            Expanded = this._ExpandedMemory.Add(DriveKey, false),
                                            Parent = this.ByDriveRow,
                                            ParentKey = ByDriveGroupKey,
                                            Enabled = true,
                                            IconImage = _ImageDiskSpace,
                                            Legend = new Legend("Disk Usage", false, "MB", 0, (double)DriveTotalSpaceInMB.Value)
                                        };
                                        // Drive-tree rows use a fixed factor of 6 instead of
                                        // _HeightFactor.
                                        DriveRow.DisplayHeight *= 6;
                                        this.ByDriveRow.Children.Add(DriveKey, DriveRow);
                                        LastRows.Add(DriveRow);

                                        (DriveRow as StackedAreaRow).Legend.AddNewSeries("Used", new LegendSeriesGradientColor(new Tuple<double, System.Drawing.Color>[]
                                        {
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value * 0.8, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Green)),
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value * 0.9, System.Drawing.Color.FromArgb(192, 245, 172, 27)),
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Red)),
                                        }));
                                    }
                                    else
                                    {
                                        DriveRow = DriveRow as StackedAreaRow;
                                    }
                                    #endregion
                                    #region Drive Item

                                    Item itemDrive;
                                    // Drive space is a per-drive figure, so only the first file
                                    // row read for a drive and minute sets Used. Later rows for
                                    // the same drive and minute leave it unchanged. For example, a
                                    // total of 500000 MB and available space of 120000 MB give
                                    // Used = 380000.
                                    if (!(DriveRow as StackedAreaRow).Items.TryGetValue(FlashDateString, out itemDrive))
                                    {
                                        StackedAreaItem StackedAreaItemDisk;

                                        itemDrive = StackedAreaItemDisk = new StackedAreaItem()
                                        {
                                            DbConnection = this._DbConnection,
                                            Start = FlashDate,
                                            End = FlashDate,
                                            Row = (DriveRow as StackedAreaRow),
                                            RunStatus = RunStatus.Success,
                                            Id = i,
                                            Legend = (DriveRow as StackedAreaRow).Legend,
                                        };

                                        (DriveRow as StackedAreaRow).Items.Add(FlashDateString, StackedAreaItemDisk);
                                        StackedAreaItemDisk.Values.Add("Used", DriveTotalSpaceInMB.Value - DriveAvailableSpaceInMB.Value);
                                    }
                                    #endregion

                                    #region Drive / FileType Row

                                    // One row per file type under each drive. Its items sum the
                                    // sizes of all files of that type on the drive at each
                                    // snapshot time.
                                    DiskUsageDriveFileTypeKey DriveFileTypeKey = new DiskUsageDriveFileTypeKey(DriveName, FileType);
                                    Row DriveFileTypeRow;
                                    if (!(DriveRow as StackedAreaRow).Children.TryGetValue(DriveFileTypeKey, out DriveFileTypeRow))
                                    {
                                        // Both Used and Unused are stacked on one scale up to the
                                        // drive total. Used uses the same 80% and 90% colour steps
                                        // as the drive row, and Unused is half-transparent grey.
                                        DriveFileTypeRow = new StackedAreaRow()
                                        {
                                            DbConnection = this._DbConnection,
                                            Key = DriveFileTypeKey,
                                            RowType = DriveFileTypeKey.RowType,
                                            Name = DriveFileTypeKey.FileType,
                                            PaintSubItems = false,
                                            Expanded = this._ExpandedMemory.Add(DriveFileTypeKey, false),
                                            Parent = DriveRow,
                                            ParentKey = DriveRow.Key,
                                            Enabled = true,
                                            IconImage = _ImageDiskSpace,
                                            Legend = new Legend("Files Size", false, "MB", 0, (double)DriveTotalSpaceInMB.Value)
                                        };
                                        DriveFileTypeRow.DisplayHeight *= 6;
                                        DriveRow.Children.Add(DriveFileTypeKey, DriveFileTypeRow);
                                        LastRows.Add(DriveFileTypeRow);

                                        (DriveFileTypeRow as StackedAreaRow).Legend.AddNewSeries("1. Used", new LegendSeriesGradientColor(new Tuple<double, System.Drawing.Color>[]
                                        {
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value * 0.8, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Green)),
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value * 0.9, System.Drawing.Color.FromArgb(192, 245, 172, 27)),
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Red)),
                                        }));
                                        (DriveFileTypeRow as StackedAreaRow).Legend.AddNewSeries("2. Unused", System.Drawing.Color.FromArgb(128, System.Drawing.Color.Gray));
                                    }
                                    else
                                    {
                                        DriveFileTypeRow = DriveFileTypeRow as StackedAreaRow;
                                    }
                                    #endregion
                                    #region DriveFileType Item

                                    Item itemFileType;
                                    StackedAreaItem itemFileTypeInner;
                                    if (!(DriveFileTypeRow as StackedAreaRow).Items.TryGetValue(FlashDateString, out itemFileType))
                                    {
                                        // The first file of this drive, type and minute starts the
                                        // sums, with Used as file size minus free space inside the
                                        // file and Unused as the free space.
                                        itemFileType = itemFileTypeInner = new StackedAreaItem()
                                        {
                                            DbConnection = this._DbConnection,
                                            Start = FlashDate,
                                            End = FlashDate,
                                            Row = (DriveFileTypeRow as StackedAreaRow),
                                            RunStatus = RunStatus.Success,
                                            Id = i,
                                            Legend = (DriveFileTypeRow as StackedAreaRow).Legend,
                                        };

                                        (DriveFileTypeRow as StackedAreaRow).Items.Add(FlashDateString, itemFileTypeInner);
                                        itemFileTypeInner.Values.Add("1. Used", TotalSizeInMB - AvailableSpaceInMB);
                                        itemFileTypeInner.Values.Add("2. Unused", AvailableSpaceInMB);
                                    }
                                    else
                                    {
                                        // Later files at the same minute add to the sums. For
                                        // example, files of 1000 MB with 200 free and 500 MB with
                                        // 100 free give Used 800 + 400 = 1200 and Unused 200 + 100
                                        // = 300.
                                        itemFileTypeInner = itemFileType as StackedAreaItem;
                                        itemFileTypeInner.Values["1. Used"] += TotalSizeInMB - AvailableSpaceInMB;
                                        itemFileTypeInner.Values["2. Unused"] += AvailableSpaceInMB;
                                    }
                                    #endregion

                                    #region Drive / Database Row

                                    // The same key type as the by-database tree, but it is looked
                                    // up in this file-type row's own Children, so the two trees do
                                    // not share nodes.
                                    DiskUsageDbKey DriveDbKey = new DiskUsageDbKey(DatabaseName);
                                    Row DriveDbRow;
                                    if (!(DriveFileTypeRow as StackedAreaRow).Children.TryGetValue(DriveDbKey, out DriveDbRow))
                                    {
                                        // The database row sits under the drive and file-type row,
                                        // and sums only that database's files of this type on this
                                        // drive.
                                        DriveDbRow = new StackedAreaRow()
                                        {
                                            DbConnection = this._DbConnection,
                                            Key = DriveDbKey,
                                            RowType = DriveDbKey.RowType,
                                            Name = DriveDbKey.DatabaseName,
                                            PaintSubItems = false,
                                            Expanded = this._ExpandedMemory.Add(DriveDbKey, false),
                                            Parent = DriveFileTypeRow,
                                            ParentKey = DriveFileTypeRow.Key,
                                            Enabled = true,
                                            IconImage = _ImageDiskSpace,
                                            Legend = new Legend("Files Size", false, "MB", 0, (double)DriveTotalSpaceInMB.Value)
                                        };
                                        DriveDbRow.DisplayHeight *= 6;
                                        DriveFileTypeRow.Children.Add(DriveDbKey, DriveDbRow);
                                        LastRows.Add(DriveDbRow);

                                        (DriveDbRow as StackedAreaRow).Legend.AddNewSeries("1. Used", new LegendSeriesGradientColor(new Tuple<double, System.Drawing.Color>[]
                                        {
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value * 0.8, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Green)),
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value * 0.9, System.Drawing.Color.FromArgb(192, 245, 172, 27)),
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Red)),
                                        }));
                                        (DriveDbRow as StackedAreaRow).Legend.AddNewSeries("2. Unused", System.Drawing.Color.FromArgb(128, System.Drawing.Color.Gray));
                                    }
                                    else
                                    {
                                        DriveDbRow = DriveDbRow as StackedAreaRow;
                                    }
                                    #endregion
                                    #region DriveDb Item

                                    Item itemDb;
                                    StackedAreaItem itemDbInner;
                                    // Built the same way as the file-type item above, but limited
                                    // to one database. The first file at a minute sets the values
                                    // and later files add to them.
                                    if (!(DriveDbRow as StackedAreaRow).Items.TryGetValue(FlashDateString, out itemDb))
                                    {
                                        itemDb = itemDbInner = new StackedAreaItem()
                                        {
                                            DbConnection = this._DbConnection,
                                            Start = FlashDate,
                                            End = FlashDate,
                                            Row = (DriveDbRow as StackedAreaRow),
                                            RunStatus = RunStatus.Success,
                                            Id = i,
                                            Legend = (DriveDbRow as StackedAreaRow).Legend,
                                        };

                                        (DriveDbRow as StackedAreaRow).Items.Add(FlashDateString, itemDbInner);
                                        itemDbInner.Values.Add("1. Used", TotalSizeInMB - AvailableSpaceInMB);
                                        itemDbInner.Values.Add("2. Unused", AvailableSpaceInMB);
                                    }
                                    else
                                    {
                                        itemDbInner = itemDb as StackedAreaItem;
                                        itemDbInner.Values["1. Used"] += TotalSizeInMB - AvailableSpaceInMB;
                                        itemDbInner.Values["2. Unused"] += AvailableSpaceInMB;
                                    }
                                    #endregion

                                    #region Drive / Database / File Row

                                    // Within the database row, the file node is keyed by drive
                                    // name, file type and file name.
                                    DiskUsageDbFileKey DriveFileNameKey = new DiskUsageDbFileKey(DriveName, FileType, FileName);
                                    Row DriveFileNameRow;
                                    if (!(DriveDbRow as StackedAreaRow).Children.TryGetValue(DriveFileNameKey, out DriveFileNameRow))
                                    {
                                        // The leaf row of the drive tree. Its legend still uses
                                        // the drive total as its upper bound, so one file's bar is
                                        // read against the whole drive.
                                        DriveFileNameRow = new StackedAreaRow()
                                        {
                                            DbConnection = this._DbConnection,
                                            Key = DriveFileNameKey,
                                            RowType = DriveFileNameKey.RowType,
                                            Name = DriveFileNameKey.FileName,
                                            PaintSubItems = false,
                                            Expanded = this._ExpandedMemory.Add(DriveFileNameKey, false),
                                            Parent = DriveDbRow,
                                            ParentKey = DriveDbRow.Key,
                                            Enabled = true,
                                            IconImage = _ImageDiskSpace, 
                                            Legend = new Legend("File Size", false, "MB", 0, (double)DriveTotalSpaceInMB.Value)
                                        };
                                        DriveFileNameRow.DisplayHeight *= 6;
                                        DriveDbRow.Children.Add(DriveFileNameKey, DriveFileNameRow);
                                        LastRows.Add(DriveFileNameRow);

                                        (DriveFileNameRow as StackedAreaRow).Legend.AddNewSeries("1. Used", new LegendSeriesGradientColor(new Tuple<double, System.Drawing.Color>[]
                                        {
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value * 0.8, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Green)),
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value * 0.9, System.Drawing.Color.FromArgb(192, 245, 172, 27)),
                                            new Tuple<double, System.Drawing.Color>(DriveTotalSpaceInMB.Value, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Red)),
                                        }));
                                        (DriveFileNameRow as StackedAreaRow).Legend.AddNewSeries("2. Unused", System.Drawing.Color.FromArgb(128, System.Drawing.Color.Gray));
                                    }
                                    else
                                    {
                                        DriveFileNameRow = DriveFileNameRow as StackedAreaRow;
                                    }
                                    #endregion
                                    #region DriveDbFile Item

                                    Item itemFile;
                                    StackedAreaItem itemFileInner;
                                    // One source row per file and minute normally makes one item.
                                    // A repeated row for the same file and minute adds its sizes
                                    // to the existing values instead of replacing them.
                                    if (!(DriveFileNameRow as StackedAreaRow).Items.TryGetValue(FlashDateString, out itemFile))
                                    {
                                        itemFile = itemFileInner = new StackedAreaItem()
                                        {
                                            DbConnection = this._DbConnection,
                                            Start = FlashDate,
                                            End = FlashDate,
                                            Row = (DriveFileNameRow as StackedAreaRow),
                                            RunStatus = RunStatus.Success,
                                            Id = i,
                                            Legend = (DriveFileNameRow as StackedAreaRow).Legend,
                                        };

                                        (DriveFileNameRow as StackedAreaRow).Items.Add(FlashDateString, itemFileInner);
                                        itemFileInner.Values.Add("1. Used", TotalSizeInMB - AvailableSpaceInMB);
                                        itemFileInner.Values.Add("2. Unused", AvailableSpaceInMB);
                                    }
                                    else
                                    {
                                        itemFileInner = itemFile as StackedAreaItem;
                                        itemFileInner.Values["1. Used"] += TotalSizeInMB - AvailableSpaceInMB;
                                        itemFileInner.Values["2. Unused"] += AvailableSpaceInMB;
                                    }
                                    #endregion
                                    #endregion
                                }

                                // Advanced for every source row, including rows skipped by the
                                // drive tree, so Ids follow reader order.
                                ++i;
                                }
                            }
                        }
                    #endregion
                    }

                #region Create Items of upper levels

                // Makes each item in a collected row last until the next item of that row, in the
                // order the row's Items enumerates them. Given items at 10:00, 10:15 and 10:30,
                // the first two get End 10:15 and 10:30 and durations of 15 minutes each. The last
                // keeps End equal to Start.
                IDictionary<string, Item> tmpItems;
                Item LastItem;
                foreach (Row r in LastRows)
                    {
                    tmpItems = r.Items;
                    LastItem = null;
                    foreach (KeyValuePair<string, Item> oitem in tmpItems)
                        {
                        Item i = oitem.Value;
                        if (LastItem != null)
                            {
                            LastItem.End = i.Start;
                            LastItem.Duration = LastItem.End - LastItem.Start;
                            }
                        LastItem = i;
                        }
                    }

                // The group row is null only when no row was read. The database rows and file-type
                // rows get their items here from the collected snapshots rather than from the
                // reader.
                if (this.ByDatabaseRow != null)
                    {
                    #region Fill Statuses of upper levels

                    // With both filters null, each snapshot time of the group row shows the
                    // most-filled file across all databases.
                    this.FillSubItems(ItemsByFlashDate, this.ByDatabaseRow, null, null);
                    foreach (Row DatabaseRow in this.ByDatabaseRow.Children.Values)
                        {
                        // Filtered by database name only, so the row shows the most-filled file of
                        // that database at each time.
                        this.FillSubItems(ItemsByFlashDate, DatabaseRow, DatabaseRow.Name, null);
                        foreach (Row FileTypeRow in DatabaseRow.Children.Values)
                            {
                            // Filtered by both database and file type, matching the keys the
                            // file-type row was built from.
                            this.FillSubItems(ItemsByFlashDate, FileTypeRow, DatabaseRow.Name, FileTypeRow.Name);
                            }
                        }
                    #endregion
                    }
                #endregion

                #region Finallize state
                // Set even when no row was read. In that case Load still returns null below.
                if (this._ExpectedTasks != null)
                    this._ExpectedTasks.SetStatus(this.Task, ValraRen.Obvobex.ScheduleMonitor.ExpectedTasks.Status.Done);
                #endregion
                }
            catch (ThreadAbortException)
                {
                // There is no rethrow here. An abort leaves the status as Aborted and does not
                // mark it as Error.
                if (this._ExpectedTasks != null)
                    this._ExpectedTasks.SetStatus(this.Task, ValraRen.Obvobex.ScheduleMonitor.ExpectedTasks.Status.Aborted);
                }
            catch (Exception)
                {
                // Every other failure, including an invalid cast from a NULL size column, is
                // recorded as Error and rethrown with its original stack.
                if (this._ExpectedTasks != null)
                    this._ExpectedTasks.SetStatus(this.Task, ValraRen.Obvobex.ScheduleMonitor.ExpectedTasks.Status.Error);
                throw;
                }

            // True only when HeaderRow is null, that is, when no row was read.
            if (!(HeaderRow is Row))
                return null;

            return new Dictionary<AbstractKey, Row>() { {this.HeaderRow.Key, this.HeaderRow} };
        }

        /// <summary>
        /// Gives a row one item per snapshot time. Each item is the result of Clone(Row) on the
        /// most-filled matching item of that time. A null DatabaseName or FileType means no filter
        /// on that field. Times with no matching item get no entry.
        /// </summary>
        private void FillSubItems(
            IDictionary<DateTime, IList<DiskUsageItem>> ItemsByFlashDate,
            Row Row,
            string DatabaseName,
            string FileType)
            {
            // The keys come from a SortedList, so the items are added in ascending time order.
            foreach (DateTime FlashDate in ItemsByFlashDate.Keys)
                {
                DiskUsageItem WorstFileInSubRow = this.GetWorstItem(ItemsByFlashDate[FlashDate], DatabaseName, FileType);
                if (WorstFileInSubRow is DiskUsageItem)
                    {
                    // Uses the same string format as the reading loop, so an existing entry for
                    // that minute is kept rather than duplicated.
                    if (!Row.Items.ContainsKey(FlashDate.ToString("yyyy/MM/dd HH:mm:ss")))
                        Row.Items.Add(FlashDate.ToString("yyyy/MM/dd HH:mm:ss"), WorstFileInSubRow.Clone(Row));
                    }
                }
            }

        /// <summary>
        /// Returns the item with the highest used-to-maximum ratio among those that pass the
        /// filters, or null when none has a ratio above 0. On a tie the first item found wins,
        /// because the comparison is strict.
        /// </summary>
        private DiskUsageItem GetWorstItem(
            IList<DiskUsageItem> Items,
            string DatabaseName,
            string FileType)
            {
            // Starting at 0 means an item must have some used space to be picked. Items whose used
            // space is zero or negative are never returned.
            double MaxUsed = 0d;
            DiskUsageItem res = null;

            foreach (DiskUsageItem i in Items)
                {
                // A null filter matches every item. A non-null filter must equal the item's value
                // exactly, so case matters.
                if (DatabaseName != null && i.DatabaseName != DatabaseName)
                    continue;
                if (FileType != null && i.FileType != FileType)
                    continue;
                // Skips items with no positive maximum, which also avoids dividing by zero.
                if (i.ActualMaxSizeInMB <= 0)
                    continue;

                // For example, a total of 1000 MB with 250 MB free and an ActualMaxSizeInMB of
                // 2000 gives 750 / 2000 = 0.375.
                double CurrentUsed = (double)(i.TotalSizeInMB - i.AvailableSpaceInMB) / (double)i.ActualMaxSizeInMB;
                if (MaxUsed < CurrentUsed)
                    {
                    MaxUsed = CurrentUsed;
                    res = i;
                    }
                }

            return res;
            }
        #endregion
        }
    }
