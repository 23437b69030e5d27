/*
 * Reads per-file read/write volume and stall history for a date range from a monitoring database
 * and builds a four-level tree of mirrored stacked-area rows: a header, then lanes per database,
 * per file type within it, and per file. Load does this in one pass over the results, which are
 * ordered by flash date. It creates each row the first time its key appears and adds or merges one
 * item per flash date at every level. Each row's two legends go into shared lists, so that after
 * the pass every legend gets the same maximum. The other private helpers pick and copy the fullest
 * disk-usage item per date and register legend series and colours.
 */
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.IO
{
    /// <summary>
    /// Each Load call overwrites the parameter fields and HeaderRow, so both reflect only the most
    /// recent call.
    /// </summary>
    public class IoLoader : AbstractLoader
    {
        #region Constructors

        /// <summary>
        /// Registers this loader as the SQL IO load task. Every row it creates has its
        /// DisplayHeight multiplied by 16, once, right after creation.
        /// </summary>
        public IoLoader() : base(TaskDefinition.SqlIoLoad)
        {
            //
            // Final multiplication
            //
            _HeightFactor = 16;
        }

        #endregion

        #region Rows

        /// <summary>
        /// Root of the tree built by Load. It is reset to null at the start of each call and
        /// created when the first result row is read, so it stays null when the check fails or the
        /// query returns nothing.
        /// </summary>
        public MirrorStackedAreaRow HeaderRow { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a dictionary holding only the header row under its own key. It returns null when
        /// the monitoring database is missing, when the history table cannot be read, or when the
        /// range yields no rows. The task status goes to Running, then to Done, Aborted or Error;
        /// failures other than a thread abort are rethrown after the status is set.
        /// </summary>
        public override IDictionary<AbstractKey, Row> Load(ValraRen.Obvobex.Connection.DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
        {
            //
            // Initialisation des paramètres
            //
            _DbConnection = DbConnection;
            _ExpandedMemory = ExpandedMemory;
            _ExpectedTasks = ExpectedTasks;
            _StartDate = StartDate;
            _EndDate = EndDate;
            HeaderRow = null;
            // Every legend created during the pass is added to one of these lists, so the final
            // loops can give all of them the same MaxValue.
            var AllLegendsOverWater = new List<Legend>();
            var AllLegendsUnderWater = new List<Legend>();
            // These are running maxima of the header items' dynamic maxima and start at 0.
            var MaxOverWater = 0D;
            var MaxUnderWater = 0D;

            //
            // Chargement SQL
            //
            _ExpectedTasks?.Add(Task, ExpectedTasks.Status.Running);
            // Every path through this try ends by setting a final task status, after the Running
            // status added just above.
            try
            {
                //
                // Chargement SQL
                //
                using (var Cnx = _DbConnection.GetConnection())
                {
                    //
                    // Vérification que la base existe et que nous possédons les droits en lecture
                    //
                    if ((GetMonitoringDatabase(DbConnection) == null) || !Helper.TryExecuteNonQuery(Cnx, String.Format(@"SELECT TOP 1 1 FROM [{0}].monitor.IoVirtualFileHistory", GetMonitoringDatabase(DbConnection).Replace("]", "]]")), 0))
                    {
                        // The task is marked aborted and null is returned before any row is built
                        // in either case: there is no monitoring database name, or a probe select
                        // of one row from the history table fails.
                        _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
                        return null;
                    }
                    //
                    // Lancement de la requête
                    //
                    using (IDbCommand Cmd = Cnx.CreateCommand())
                    {
                        //
                        // Paramétrage de la command
                        //
                        Cmd.CommandTimeout = Timeout;
                        // The database name goes inside a bracketed identifier, with each ]
                        // doubled as T-SQL requires inside brackets; the dates go in as
                        // parameters. BETWEEN includes both bounds. ORDER BY 1, 2 sorts by flash
                        // date and then by database name, so items are created in date order.
                        Cmd.CommandText = String.Format(@"
SELECT
	v.FlashDate,
	v.DatabaseName,
	v.FileName,
	v.FilePath,
	v.FileType,
	v.LastFlashDate,
	v.ReadInBytes / (1024 * 1024),
	v.ReadNumber,
	v.ReadStallInMs,
	v.ReadStallQueuedInMs,
	v.WriteInBytes / (1024 * 1024),
	v.WriteNumber,
	v.WriteStallInMs,
	v.WriteStallQueuedInMs
FROM [{0}].monitor.IoVirtualFileHistory v
WHERE v.FlashDate BETWEEN @StartDate AND @EndDate
ORDER BY 1, 2
", GetMonitoringDatabase(DbConnection).Replace("]", "]]"));
                        Helper.AddParameter(Cmd, "StartDate", _StartDate);
                        Helper.AddParameter(Cmd, "EndDate", _EndDate);
                        //
                        // Lecture des résultats
                        //
                        using (IDataReader Rdr = Cmd.ExecuteReader())
                        {
                            // Counts result rows. Each item created from a row takes the current
                            // value as its Id, so the items of all four levels created from one
                            // row share that Id.
                            var RowId = 0;
                            while (Rdr.Read())
                            {
                                //
                                // Récupération des informations
                                //
                                var FlashDate = Convert.ToDateTime(Rdr[0]);
                                // Convert.ToString turns a database null into an empty string, so
                                // a missing name becomes an empty lane name rather than the
                                // fallback text.
                                var DatabaseName = Convert.ToString(Rdr[1]) ?? "???";
                                var FileName = Convert.ToString(Rdr[2]) ?? "???";
                                var FilePath = Convert.ToString(Rdr[3]) ?? "???";
                                var FileType = Convert.ToString(Rdr[4]) ?? "???";
                                // The sixth column (LastFlashDate) is the start of the measured
                                // interval. Every duration and rate below runs from it to
                                // FlashDate.
                                var FileCreationTime = Convert.ToDateTime(Rdr[5]);
                                // The query has already divided byte counts by 1,048,576, so these
                                // values are in megabytes.
                                var ReadInMB = Convert.ToInt64(Rdr[6]);
                                var ReadNumber = Convert.ToInt64(Rdr[7]);
                                var ReadStallInMs = Convert.ToInt64(Rdr[8]);
                                var ReadStallQueuedInMs = Convert.ToInt64(Rdr[9]);
                                var WriteInMB = Convert.ToInt64(Rdr[10]);
                                var WriteNumber = Convert.ToInt64(Rdr[11]);
                                var WriteStallInMs = Convert.ToInt64(Rdr[12]);
                                var WriteStallQueuedInMs = Convert.ToInt64(Rdr[13]);

                                //
                                // Calcul des statistiques
                                //
                                var FlashDateString = FlashDate.ToString("yyyy/MM/dd HH:mm:ss");
                                // For example, a flash date 30 minutes after the interval start
                                // gives 1800 seconds, and 3600 MB read from a ROWS file then
                                // yields 2 MB/s in Read ROWS and 0 in Read LOG.
                                var DurationInSeconds = (FlashDate - FileCreationTime).TotalSeconds;
                                // Each rate is non-zero only for its own file type and only when
                                // the duration is positive, so a zero or negative interval gives 0
                                // rather than an infinite or negative rate. Matching is exact and
                                // case-sensitive, so any other type string adds 0 to all four
                                // series.
                                var ReadInMBBySecondRows = FileType == "ROWS" && DurationInSeconds > 0 ? ReadInMB / DurationInSeconds : 0D;
                                var ReadInMBBySecondLog = FileType == "LOG" && DurationInSeconds > 0 ? ReadInMB / DurationInSeconds : 0D;
                                var WriteInMBBySecondRows = FileType == "ROWS" && DurationInSeconds > 0 ? WriteInMB / DurationInSeconds : 0D;
                                var WriteInMBBySecondLog = FileType == "LOG" && DurationInSeconds > 0 ? WriteInMB / DurationInSeconds : 0D;
                                // Computed as a double, as IoItem does, so 1999 ms over 1000 reads
                                // gives 1.999 ms. With no reads the average is 0.
                                var AvgReadStallInMs = ReadNumber > 0 ? (Double)ReadStallInMs / ReadNumber : 0;
                                var AvgWriteStallInMs = WriteNumber > 0 ? (Double)WriteStallInMs / WriteNumber : 0;

                                //
                                // Lecture globale serveur
                                //
                                var HeaderRowItemKey = new IoHeaderKey();
                                // The header row is built once, on the first result row, and holds
                                // every database lane as a child.
                                if (HeaderRow == null)
                                {
                                    //
                                    // Pointe virtuelle
                                    //
                                    HeaderRow = new MirrorStackedAreaRow()
                                    {
                                        DbConnection = _DbConnection,
                                        Key = HeaderRowItemKey,
                                        RowType = HeaderRowItemKey.RowType,
                                        Name = "IO Speed & Stall",
                                        PaintSubItems = false,
                                        Expanded = _ExpandedMemory.Add(HeaderRowItemKey, false),
                                        Parent = null,
                                        ParentKey = null,
                                        Enabled = true,
                                        IconImage = _ImageIo,
                                        LegendOverWater = new Legend("IO Speed", false, "MB/s", 0, 0),
                                        LegendUnderWater = new Legend("IO Stall", false, "ms  ", 0, 100)
                                    };
                                    RegisterLegends(HeaderRow, AllLegendsOverWater, AllLegendsUnderWater);
                                    // Height scaling happens only here, when the row is created,
                                    // so an existing row is never scaled twice.
                                    HeaderRow.DisplayHeight *= _HeightFactor;
                                }

                                //
                                // Pointe de l'item
                                //
                                MirrorStackedAreaItem HeaderRowItem;
                                // A header item combines all files that share a flash date: rates
                                // are summed and the average stalls keep the largest value. For
                                // example, two data files at one date reading 2 and 3 MB/s, with
                                // average read stalls of 4 and 9 ms, give Read ROWS 5 and Avg Read
                                // Stall 9.
                                if (!HeaderRow.Items.TryGetValue(FlashDateString, out Item BaseHeaderRowItem))
                                {
                                    // The first file at a date sets Start, End and Duration. Files
                                    // merged into the same item later leave these unchanged, even
                                    // when their interval start differs.
                                    HeaderRowItem = new MirrorStackedAreaItem()
                                    {
                                        DbConnection = _DbConnection,
                                        Start = FileCreationTime,
                                        End = FlashDate,
                                        Duration = FlashDate - FileCreationTime,
                                        Row = HeaderRow,
                                        RunStatus = RunStatus.Success,
                                        Id = RowId,
                                        LegendOverWater = HeaderRow.LegendOverWater,
                                        LegendUnderWater = HeaderRow.LegendUnderWater
                                    };
                                    HeaderRowItem.ValuesOverWater.Add("Read ROWS", ReadInMBBySecondRows);
                                    HeaderRowItem.ValuesOverWater.Add("Read LOG", ReadInMBBySecondLog);
                                    HeaderRowItem.ValuesOverWater.Add("Write ROWS", WriteInMBBySecondRows);
                                    HeaderRowItem.ValuesOverWater.Add("Write LOG", WriteInMBBySecondLog);
                                    HeaderRowItem.ValuesUnderWater.Add("Avg Read Stall", AvgReadStallInMs);
                                    HeaderRowItem.ValuesUnderWater.Add("Avg Write Stall", AvgWriteStallInMs);
                                    HeaderRow.Items.Add(FlashDateString, HeaderRowItem);
                                }
                                else
                                {
                                    // The merge indexers below rely on the six keys that were
                                    // added when this item was created in the branch above.
                                    HeaderRowItem = BaseHeaderRowItem as MirrorStackedAreaItem;
                                    HeaderRowItem.ValuesOverWater["Read ROWS"] += ReadInMBBySecondRows;
                                    HeaderRowItem.ValuesOverWater["Read LOG"] += ReadInMBBySecondLog;
                                    HeaderRowItem.ValuesOverWater["Write ROWS"] += WriteInMBBySecondRows;
                                    HeaderRowItem.ValuesOverWater["Write LOG"] += WriteInMBBySecondLog;
                                    HeaderRowItem.ValuesUnderWater["Avg Read Stall"] = Math.Max(HeaderRowItem.ValuesUnderWater["Avg Read Stall"], AvgReadStallInMs);
                                    HeaderRowItem.ValuesUnderWater["Avg Write Stall"] = Math.Max(HeaderRowItem.ValuesUnderWater["Avg Write Stall"], AvgWriteStallInMs);
                                }
                                // The legend maxima come only from header items, which hold the
                                // per-date rate totals and the largest stalls. The final loops
                                // apply these maxima to the legends of every lane.
                                MaxOverWater = Math.Max(MaxOverWater, HeaderRowItem.DynamicMaxValueOverWater);
                                MaxUnderWater = Math.Max(MaxUnderWater, HeaderRowItem.DynamicMaxValueUnderWater);

                                //
                                // Définition de la lane pour la BDD
                                //
                                var DatabaseRowItemKey = new IoDbKey(DatabaseName);
                                MirrorStackedAreaRow DatabaseRow;
                                // Database lanes are looked up among the header's children by an
                                // IoDbKey built from the database name alone.
                                if (!HeaderRow.Children.TryGetValue(DatabaseRowItemKey, out Row BaseDatabaseRow))
                                {
                                    // A new lane gets its own legend objects, which are registered
                                    // in the shared lists, and is attached under the header with
                                    // ParentKey set to the header's key.
                                    DatabaseRow = new MirrorStackedAreaRow()
                                    {
                                        DbConnection = _DbConnection,
                                        Enabled = true,
                                        Key = DatabaseRowItemKey,
                                        Name = DatabaseName,
                                        PaintSubItems = false,
                                        Parent = HeaderRow,
                                        ParentKey = HeaderRowItemKey,
                                        RowType = DatabaseRowItemKey.RowType,
                                        Expanded = _ExpandedMemory.Add(DatabaseRowItemKey, false),
                                        IconImage = _ImageDiskSpaceDatabase,
                                        LegendOverWater = new Legend("IO Speed", false, "MB/s", 0, 0),
                                        LegendUnderWater = new Legend("IO Stall", false, "ms  ", 0, 0)
                                    };
                                    RegisterLegends(DatabaseRow, AllLegendsOverWater, AllLegendsUnderWater);
                                    DatabaseRow.DisplayHeight *= _HeightFactor;
                                    //
                                    // Ajout au warehouse
                                    //
                                    HeaderRow.Children.Add(DatabaseRowItemKey, DatabaseRow);
                                }
                                else
                                {
                                    // As with header items, the cast relies on the children
                                    // holding only MirrorStackedAreaRow values, which this method
                                    // adds.
                                    DatabaseRow = BaseDatabaseRow as MirrorStackedAreaRow;
                                }

                                //
                                // Ajout de la pointe de item
                                //
                                MirrorStackedAreaItem item;
                                // Database items merge the same way as header items, but only over
                                // the files of this database at this date.
                                if (!DatabaseRow.Items.TryGetValue(FlashDateString, out Item BaseItem))
                                {
                                    item = new MirrorStackedAreaItem()
                                    {
                                        DbConnection = _DbConnection,
                                        Start = FileCreationTime,
                                        End = FlashDate,
                                        Duration = FlashDate - FileCreationTime,
                                        Row = DatabaseRow,
                                        RunStatus = RunStatus.Success,
                                        Id = RowId,
                                        LegendOverWater = DatabaseRow.LegendOverWater,
                                        LegendUnderWater = DatabaseRow.LegendUnderWater
                                    };
                                    item.ValuesOverWater.Add("Read ROWS", ReadInMBBySecondRows);
                                    item.ValuesOverWater.Add("Read LOG", ReadInMBBySecondLog);
                                    item.ValuesOverWater.Add("Write ROWS", WriteInMBBySecondRows);
                                    item.ValuesOverWater.Add("Write LOG", WriteInMBBySecondLog);
                                    item.ValuesUnderWater.Add("Avg Read Stall", AvgReadStallInMs);
                                    item.ValuesUnderWater.Add("Avg Write Stall", AvgWriteStallInMs);
                                    DatabaseRow.Items.Add(FlashDateString, item);
                                }
                                else
                                {
                                    item = BaseItem as MirrorStackedAreaItem;
                                    item.ValuesOverWater["Read ROWS"] += ReadInMBBySecondRows;
                                    item.ValuesOverWater["Read LOG"] += ReadInMBBySecondLog;
                                    item.ValuesOverWater["Write ROWS"] += WriteInMBBySecondRows;
                                    item.ValuesOverWater["Write LOG"] += WriteInMBBySecondLog;
                                    item.ValuesUnderWater["Avg Read Stall"] = Math.Max(item.ValuesUnderWater["Avg Read Stall"], AvgReadStallInMs);
                                    item.ValuesUnderWater["Avg Write Stall"] = Math.Max(item.ValuesUnderWater["Avg Write Stall"], AvgWriteStallInMs);
                                }

                                //
                                // Définition de la lane pour le type
                                //
                                var FileTypeRowItemKey = new IoFileTypeKey(DatabaseName, FileType);
                                MirrorStackedAreaRow FileTypeRow;
                                // File-type lanes are keyed on database and type together, so the
                                // same type in two databases gives two separate lanes.
                                if (!DatabaseRow.Children.TryGetValue(FileTypeRowItemKey, out Row BaseFileTypeRow))
                                {
                                    // The icon is the data-file image when the type reads ROWS in
                                    // any letter case, and the log-file image otherwise.
                                    FileTypeRow = new MirrorStackedAreaRow()
                                    {
                                        DbConnection = _DbConnection,
                                        Enabled = true,
                                        Key = FileTypeRowItemKey,
                                        Name = FileType,
                                        PaintSubItems = false,
                                        Parent = DatabaseRow,
                                        ParentKey = DatabaseRowItemKey,
                                        RowType = FileTypeRowItemKey.RowType,
                                        Expanded = _ExpandedMemory.Add(FileTypeRowItemKey, false),
                                        IconImage = (FileType.ToUpper() == "ROWS" ? _ImageDiskSpaceDataFile : _ImageDiskSpaceLogFile),
                                        LegendOverWater = new Legend("IO Speed", false, "MB/s", 0, 0),
                                        LegendUnderWater = new Legend("IO Stall", false, "ms  ", 0, 0)
                                    };
                                    RegisterLegends(FileTypeRow, AllLegendsOverWater, AllLegendsUnderWater);
                                    FileTypeRow.DisplayHeight *= _HeightFactor;
                                    //
                                    // Ajout au warehouse
                                    //
                                    DatabaseRow.Children.Add(FileTypeRowItemKey, FileTypeRow);
                                }
                                else
                                {
                                    FileTypeRow = BaseFileTypeRow as MirrorStackedAreaRow;
                                }

                                //
                                // Ajout de la pointe de item
                                //
                                MirrorStackedAreaItem fileTypeItem;
                                // A file-type lane covers a single type, so at most two of the
                                // four over-water series can be non-zero in its items.
                                if (!FileTypeRow.Items.TryGetValue(FlashDateString, out Item BaseFileTypeItem))
                                {
                                    fileTypeItem = new MirrorStackedAreaItem()
                                    {
                                        DbConnection = _DbConnection,
                                        Start = FileCreationTime,
                                        End = FlashDate,
                                        Duration = FlashDate - FileCreationTime,
                                        Row = FileTypeRow,
                                        RunStatus = RunStatus.Success,
                                        Id = RowId,
                                        LegendOverWater = FileTypeRow.LegendOverWater,
                                        LegendUnderWater = FileTypeRow.LegendUnderWater
                                    };
                                    fileTypeItem.ValuesOverWater.Add("Read ROWS", ReadInMBBySecondRows);
                                    fileTypeItem.ValuesOverWater.Add("Read LOG", ReadInMBBySecondLog);
                                    fileTypeItem.ValuesOverWater.Add("Write ROWS", WriteInMBBySecondRows);
                                    fileTypeItem.ValuesOverWater.Add("Write LOG", WriteInMBBySecondLog);
                                    fileTypeItem.ValuesUnderWater.Add("Avg Read Stall", AvgReadStallInMs);
                                    fileTypeItem.ValuesUnderWater.Add("Avg Write Stall", AvgWriteStallInMs);
                                    FileTypeRow.Items.Add(FlashDateString, fileTypeItem);
                                }
                                else
                                {
                                    fileTypeItem = BaseFileTypeItem as MirrorStackedAreaItem;
                                    fileTypeItem.ValuesOverWater["Read ROWS"] += ReadInMBBySecondRows;
                                    fileTypeItem.ValuesOverWater["Read LOG"] += ReadInMBBySecondLog;
                                    fileTypeItem.ValuesOverWater["Write ROWS"] += WriteInMBBySecondRows;
                                    fileTypeItem.ValuesOverWater["Write LOG"] += WriteInMBBySecondLog;
                                    fileTypeItem.ValuesUnderWater["Avg Read Stall"] = Math.Max(fileTypeItem.ValuesUnderWater["Avg Read Stall"], AvgReadStallInMs);
                                    fileTypeItem.ValuesUnderWater["Avg Write Stall"] = Math.Max(fileTypeItem.ValuesUnderWater["Avg Write Stall"], AvgWriteStallInMs);
                                }

                                //
                                // Définition de la lane pour le fichier
                                //
                                var DatabaseFileRowItemKey = new IoDbFileKey(DatabaseName, FileType, FileName);
                                MirrorStackedAreaRow DatabaseFileRow;
                                // File lanes are keyed on database, type and file name. A file
                                // seen again at a later date reuses its lane.
                                if (!FileTypeRow.Children.TryGetValue(DatabaseFileRowItemKey, out Row BaseDatabaseFileRow))
                                {
                                    DatabaseFileRow = new MirrorStackedAreaRow()
                                    {
                                        DbConnection = _DbConnection,
                                        Enabled = true,
                                        Key = DatabaseFileRowItemKey,
                                        Name = FileName,
                                        PaintSubItems = false,
                                        Parent = FileTypeRow,
                                        ParentKey = FileTypeRowItemKey,
                                        RowType = DatabaseFileRowItemKey.RowType,
                                        Expanded = _ExpandedMemory.Add(DatabaseFileRowItemKey, false),
                                        IconImage = (FileType.ToUpper() == "ROWS" ? _ImageDiskSpaceDataFile : _ImageDiskSpaceLogFile),
                                        LegendOverWater = new Legend("IO Speed", false, "MB/s", 0, 0),
                                        LegendUnderWater = new Legend("IO Stall", false, "ms  ", 0, 0)
                                    };
                                    RegisterLegends(DatabaseFileRow, AllLegendsOverWater, AllLegendsUnderWater);
                                    DatabaseFileRow.DisplayHeight *= _HeightFactor;
                                    //
                                    // Ajout au warehouse
                                    //
                                    FileTypeRow.Children.Add(DatabaseFileRowItemKey, DatabaseFileRow);
                                }
                                else
                                {
                                    DatabaseFileRow = BaseDatabaseFileRow as MirrorStackedAreaRow;
                                }

                                //
                                // Ajout de la pointe de l'item
                                //
                                IoItem ioItem = new IoItem()
                                {
                                    DbConnection = _DbConnection,
                                    Start = FileCreationTime,
                                    End = FlashDate,
                                    DatabaseName = DatabaseName,
                                    FileType = FileType,
                                    FileName = FileName,
                                    FlashDate = FlashDate,
                                    FilePath = FilePath,
                                    Duration = FlashDate - FileCreationTime,
                                    ReadInMB = ReadInMB,
                                    ReadInMBBySecond = ReadInMBBySecondRows + ReadInMBBySecondLog,
                                    ReadNumber = ReadNumber,
                                    ReadStallInMs = ReadStallInMs,
                                    ReadStallQueuedInMs = ReadStallQueuedInMs,
                                    WriteInMB = WriteInMB,
                                    WriteInMBBySecond = WriteInMBBySecondRows + WriteInMBBySecondLog,
                                    WriteNumber = WriteNumber,
                                    WriteStallInMs = WriteStallInMs,
                                    WriteStallQueuedInMs = WriteStallQueuedInMs,
                                    Row = DatabaseFileRow,
                                    RunStatus = RunStatus.Success,
                                    Id = RowId,
                                    LegendOverWater = DatabaseFileRow.LegendOverWater,
                                    LegendUnderWater = DatabaseFileRow.LegendUnderWater
                                };
                                // The file-level item is an IoItem that carries the raw counters
                                // and path along with the series values. Its read and write rates
                                // are each the sum of the two type-specific rates, and at most one
                                // of the two is non-zero.
                                ioItem.ValuesOverWater.Add("Read ROWS", ReadInMBBySecondRows);
                                ioItem.ValuesOverWater.Add("Read LOG", ReadInMBBySecondLog);
                                ioItem.ValuesOverWater.Add("Write ROWS", WriteInMBBySecondRows);
                                ioItem.ValuesOverWater.Add("Write LOG", WriteInMBBySecondLog);
                                ioItem.ValuesUnderWater.Add("Avg Read Stall", AvgReadStallInMs);
                                ioItem.ValuesUnderWater.Add("Avg Write Stall", AvgWriteStallInMs);
                                // If this file already has an item under this date string, the new
                                // one is dropped rather than merged. The three levels above have
                                // already counted its values.
                                if (!DatabaseFileRow.Items.ContainsKey(FlashDateString))
                                    DatabaseFileRow.Items.Add(FlashDateString, ioItem);

                                //
                                // Incrémentation de l'ID de ligne
                                //
                                RowId++;
                            }
                        }
                    }
                }

                //
                // Application du MAX sur les légendes
                //
                foreach (var LegendOverWater in AllLegendsOverWater)
                    LegendOverWater.MaxValue = MaxOverWater;
                // Like the loop above, this gives every legend collected during the pass the same
                // maximum, so all lanes from header to file draw on one scale. These loops run
                // only when the whole result set has been read.
                foreach (var LegendUnderWater in AllLegendsUnderWater)
                    LegendUnderWater.MaxValue = MaxUnderWater;
                // Done is set only after the legends have their maxima.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // On a thread abort the legend maxima are not applied. The method then goes on to
                // return whatever header row was built so far.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
            }
            catch (Exception)
            {
                // Any other failure marks the task as an error and rethrows, so the caller gets
                // the exception and no result.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);
                throw;
            }

            //
            // Renvoi de la ligne ou null
            //
            return HeaderRow != null ? new Dictionary<AbstractKey, Row>() { { HeaderRow.Key, HeaderRow } } : null;
        }

        /// <summary>
        /// For each flash date, takes the item with the highest used-space ratio, optionally
        /// restricted to one database and file type. It adds a clone bound to Row under the same
        /// date format that Load uses. A date with no qualifying item, or whose key is already in
        /// Row, adds nothing.
        /// </summary>
        private void FillSubItems(IDictionary<DateTime, IList<DiskUsageItem>> ItemsByFlashDate, Row Row, string DatabaseName = null, string FileType = null)
        {
            //
            // Pour chaque FlashDate,
            //
            foreach (var FlashDate in ItemsByFlashDate.Keys)
            {
                //
                // Récupération de l'item le plus "pénalisant" en termes de consommation d'espace
                //
                var item = GetWorstItem(ItemsByFlashDate[FlashDate], DatabaseName, FileType);

                //
                // Ajout de l'item au row
                // 
                if ((item != null) && !Row.Items.ContainsKey(FlashDate.ToString("yyyy/MM/dd HH:mm:ss")))
                    Row.Items.Add(FlashDate.ToString("yyyy/MM/dd HH:mm:ss"), item.Clone(Row));
            }
        }

        /// <summary>
        /// Returns the item with the largest share of its actual maximum size in use. Null filters
        /// match any value. Items whose maximum is zero or negative are skipped, and null is
        /// returned when no item has a positive ratio.
        /// </summary>
        private DiskUsageItem GetWorstItem(IList<DiskUsageItem> Items, string DatabaseName = null, string FileType = null)
        {
            //
            // Pour chaque item,
            //
            var Ratio = 0D;
            DiskUsageItem WorstItem = null;
            foreach (var item in Items)
                if ((DatabaseName == null) || (item.DatabaseName == DatabaseName))
                    if ((FileType == null) || (item.FileType == FileType))
                        if (item.ActualMaxSizeInMB > 0)
                        {
                            // For example, 800 MB total with 200 MB available and a 1000 MB
                            // maximum gives 0.6. The cast keeps the division fractional.
                            var LocalRatio = (double)(item.TotalSizeInMB - item.AvailableSpaceInMB) / item.ActualMaxSizeInMB;
                            // The comparison is strict and starts from 0, so on a tie the earlier
                            // item wins and a ratio of 0 or less never qualifies.
                            if (Ratio < LocalRatio)
                            {
                                Ratio = LocalRatio;
                                WorstItem = item;
                            }
                        }

            return WorstItem;
        }

        /// <summary>
        /// Adds the six series whose names are the exact keys Load writes into each item's value
        /// dictionaries. It then records the row's two legends in the shared lists that receive the
        /// final maxima.
        /// </summary>
        private void RegisterLegends(MirrorStackedAreaRow Row, IList<Legend> AllLegendsOverWater, IList<Legend> AllLegendsUnderWater)
        {
            //
            // Définition des séries de légende
            //
            Row.LegendOverWater.AddNewSeries("Read ROWS", ReadRowColor);
            Row.LegendOverWater.AddNewSeries("Read LOG", ReadLogColor);
            Row.LegendOverWater.AddNewSeries("Write ROWS", WriteRowColor);
            Row.LegendOverWater.AddNewSeries("Write LOG", WriteLogColor);
            Row.LegendUnderWater.AddNewSeries("Avg Read Stall", ReadStallColor);
            Row.LegendUnderWater.AddNewSeries("Avg Write Stall", WriteStallColor);

            //
            // Ajout des légendes à la liste globale
            //
            AllLegendsOverWater.Add(Row.LegendOverWater);
            AllLegendsUnderWater.Add(Row.LegendUnderWater);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Copied from Load's arguments on each call and read by the row-building code, so they
        /// keep the values of the latest call.
        /// </summary>
        private DatabaseConnection _DbConnection;
        private ExpandedMemory _ExpandedMemory;
        private DateTime _StartDate;
        private DateTime _EndDate;
        private ExpectedTasks _ExpectedTasks;

        /// <summary>
        /// Set to 16 by the constructor and applied once to each new row's DisplayHeight.
        /// </summary>
        private int _HeightFactor;

        #region Images
        /// <summary>
        /// Static, so these images are read from resources once and shared by every instance and
        /// every row.
        /// </summary>
        private static Image _ImageIo = Resources.Resources.IO;
        private static Image _ImageDiskSpaceDatabase = Resources.Resources.DiskSpaceDatabase;
        private static Image _ImageDiskSpaceDataFile = Resources.Resources.DiskSpaceDataFile;
        private static Image _ImageDiskSpaceLogFile = Resources.Resources.DiskSpaceLogFile;
        #endregion

        #region Couleurs
        /// <summary>
        /// With alpha 192 of 255, each series colour is about 75% opaque.
        /// </summary>
        private static readonly Color ReadRowColor = Color.FromArgb(192, Color.CadetBlue);
        private static readonly Color ReadLogColor = Color.FromArgb(192, Color.BlueViolet);
        private static readonly Color WriteRowColor = Color.FromArgb(192, Color.Coral);
        private static readonly Color WriteLogColor = Color.FromArgb(192, Color.Chocolate);
        /// <summary>
        /// Stall colour stops are keyed by value in milliseconds: green at 0 and 75, a custom
        /// colour at 125, and red at 300.
        /// </summary>
        private static readonly LegendSeriesGradientColor ReadStallColor = new LegendSeriesGradientColor(new Tuple<double, Color>[] {
            new Tuple<double, Color>(0, Color.FromArgb(192, Color.Green)),
            new Tuple<double, Color>(75, Color.FromArgb(192, Color.Green)),
            new Tuple<double, Color>(125, Color.FromArgb(192, 245, 172, 27)),
            new Tuple<double, Color>(300, Color.FromArgb(192, Color.Red))
            });
        /// <summary>
        /// Read and write stalls share this one gradient instance.
        /// </summary>
        private static readonly LegendSeriesGradientColor WriteStallColor = ReadStallColor;
        #endregion

        #region Task Parameters
        private const string _LoadIoName = "Load IO";
        #endregion

        #endregion
  }
}
