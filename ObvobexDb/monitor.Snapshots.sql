-- The snapshots that the deployed jobs take, each filling the monitor table(s) of its name.
CREATE PROCEDURE monitor.SnapshotCpu
AS
BEGIN
	SET NOCOUNT ON;
	-- The newest scheduler monitor record holds the last minute's CPU use.
	INSERT INTO monitor.CpuHistory (FlashDate, SqlServerProcess, SystemIdleProcess)
	SELECT TOP 1
		GETDATE(),
		rb.record.value('(./Record/SchedulerMonitorEvent/SystemHealth/ProcessUtilization)[1]', 'int'),
		rb.record.value('(./Record/SchedulerMonitorEvent/SystemHealth/SystemIdle)[1]', 'int')
	FROM ( SELECT [timestamp], CONVERT(XML, record) AS record FROM sys.dm_os_ring_buffers WHERE ring_buffer_type = N'RING_BUFFER_SCHEDULER_MONITOR' AND record LIKE N'%<SystemHealth>%' ) rb
	ORDER BY rb.[timestamp] DESC;
END
GO
CREATE PROCEDURE monitor.SnapshotDiskUsage
AS
BEGIN
	SET NOCOUNT ON;
	DECLARE @FlashDate DATETIME = GETDATE();
	DECLARE @DatabaseName SYSNAME;
	DECLARE @Sql NVARCHAR(MAX);
	DECLARE Databases CURSOR LOCAL FAST_FORWARD FOR SELECT name FROM sys.databases WHERE state = 0;
	OPEN Databases;
	FETCH NEXT FROM Databases INTO @DatabaseName;
	WHILE @@FETCH_STATUS = 0
	BEGIN
		-- Free space inside a file is only known from within its database.
		SET @Sql = N'USE ' + QUOTENAME(@DatabaseName) + N';
INSERT INTO ' + QUOTENAME(DB_NAME()) + N'.monitor.DiskUsage (FlashDate, DatabaseName, FileName, FileType, DriveName, TotalSizeInMB, AvailableSpaceInMB, PhysicalName, GrowthUnits, MaxFileSizeInMB, DriveAvailableSpaceInMB, DriveTotalSpaceInMB)
SELECT
	@FlashDate, DB_NAME(), df.name, df.type_desc, vs.volume_mount_point,
	CAST(df.size AS BIGINT) * 8 / 1024,
	(CAST(df.size AS BIGINT) - ISNULL(FILEPROPERTY(df.name, ''SpaceUsed''), 0)) * 8 / 1024,
	df.physical_name,
	CASE WHEN df.is_percent_growth = 1 THEN CAST(df.growth AS VARCHAR(12)) + ''%'' ELSE CAST(CAST(df.growth AS BIGINT) * 8 / 1024 AS VARCHAR(12)) + ''Mb'' END,
	CASE WHEN df.max_size < 0 THEN NULL ELSE CAST(df.max_size AS BIGINT) * 8 / 1024 END,
	vs.available_bytes / 1048576, vs.total_bytes / 1048576
FROM sys.database_files df
CROSS APPLY sys.dm_os_volume_stats(DB_ID(), df.file_id) vs;';
		EXEC sys.sp_executesql @Sql, N'@FlashDate DATETIME', @FlashDate = @FlashDate;
		FETCH NEXT FROM Databases INTO @DatabaseName;
	END
	CLOSE Databases;
	DEALLOCATE Databases;
END
GO
CREATE PROCEDURE monitor.SnapshotIo
AS
BEGIN
	SET NOCOUNT ON;
	DECLARE @FlashDate DATETIME = GETDATE();
	SELECT vfs.database_id, vfs.file_id, vfs.num_of_bytes_read, vfs.num_of_reads, vfs.io_stall_read_ms, vfs.io_stall_queued_read_ms,
		vfs.num_of_bytes_written, vfs.num_of_writes, vfs.io_stall_write_ms, vfs.io_stall_queued_write_ms
	INTO #Current
	FROM sys.dm_io_virtual_file_stats(NULL, NULL) vfs;
	-- Each row holds what happened since the previous snapshot of the same file.
	INSERT INTO monitor.IoVirtualFileHistory (FlashDate, DatabaseName, FileName, FilePath, FileType, LastFlashDate, ReadInBytes, ReadNumber, ReadStallInMs, ReadStallQueuedInMs, WriteInBytes, WriteNumber, WriteStallInMs, WriteStallQueuedInMs)
	SELECT @FlashDate, DB_NAME(c.database_id), mf.name, mf.physical_name, mf.type_desc, l.FlashDate,
		c.num_of_bytes_read - l.ReadInBytes, c.num_of_reads - l.ReadNumber, c.io_stall_read_ms - l.ReadStallInMs, c.io_stall_queued_read_ms - l.ReadStallQueuedInMs,
		c.num_of_bytes_written - l.WriteInBytes, c.num_of_writes - l.WriteNumber, c.io_stall_write_ms - l.WriteStallInMs, c.io_stall_queued_write_ms - l.WriteStallQueuedInMs
	FROM #Current c
	INNER JOIN monitor.IoVirtualFileLast l ON l.DatabaseId = c.database_id AND l.FileId = c.file_id
	INNER JOIN sys.master_files mf ON mf.database_id = c.database_id AND mf.file_id = c.file_id
	-- Counters restart with the server: such a file waits for the next snapshot.
	WHERE c.num_of_bytes_read >= l.ReadInBytes AND c.num_of_bytes_written >= l.WriteInBytes;
	DELETE FROM monitor.IoVirtualFileLast;
	INSERT INTO monitor.IoVirtualFileLast (DatabaseId, FileId, FlashDate, ReadInBytes, ReadNumber, ReadStallInMs, ReadStallQueuedInMs, WriteInBytes, WriteNumber, WriteStallInMs, WriteStallQueuedInMs)
	SELECT database_id, file_id, @FlashDate, num_of_bytes_read, num_of_reads, io_stall_read_ms, io_stall_queued_read_ms, num_of_bytes_written, num_of_writes, io_stall_write_ms, io_stall_queued_write_ms
	FROM #Current;
END
GO
CREATE PROCEDURE monitor.SnapshotMemory
AS
BEGIN
	SET NOCOUNT ON;
	DECLARE @FlashDate DATETIME = GETDATE();
	INSERT INTO monitor.MemoryClerks (FlashDate, ClerkType, PagesInMB)
	SELECT @FlashDate, mc.[type], SUM(mc.pages_kb) / 1024 FROM sys.dm_os_memory_clerks mc GROUP BY mc.[type];
	INSERT INTO monitor.MemoryBrokers (FlashDate, MemoryBrokerType, AllocationInMB)
	SELECT @FlashDate, mb.memory_broker_type, SUM(mb.allocations_kb) / 1024 FROM sys.dm_os_memory_brokers mb GROUP BY mb.memory_broker_type;
	INSERT INTO monitor.MemoryNodes (FlashDate, MemoryNodeId, ProcessorGroup, PagesInMB)
	SELECT @FlashDate, mn.memory_node_id, mn.processor_group, mn.pages_kb / 1024 FROM sys.dm_os_memory_nodes mn;
END
GO
CREATE PROCEDURE monitor.SnapshotPerformanceCounters
AS
BEGIN
	SET NOCOUNT ON;
	INSERT INTO monitor.PerformanceCounters (FlashDate, ObjectName, CounterName, PerformanceCounterValue)
	SELECT GETDATE(), RTRIM(pc.[object_name]), RTRIM(pc.counter_name), SUM(pc.cntr_value)
	FROM sys.dm_os_performance_counters pc
	WHERE RTRIM(pc.counter_name) IN (N'SQL Compilations/sec', N'SQL Re-Compilations/sec', N'Batch Requests/sec', N'Active Transactions',
		N'Page life expectancy', N'Buffer cache hit ratio', N'Buffer cache hit ratio base', N'Processes Blocked')
	AND (pc.instance_name = N'' OR pc.instance_name = N'_Total')
	GROUP BY RTRIM(pc.[object_name]), RTRIM(pc.counter_name);
END
GO
CREATE PROCEDURE monitor.SnapshotPortUsage
AS
BEGIN
	SET NOCOUNT ON;
	-- One row per open TCP connection to the server.
	INSERT INTO monitor.PortUsageHistory (FlashDate, ConnectionStatus, ClientNetworkAddress, LocalPort)
	SELECT GETDATE(), N'ESTABLISHED', c.client_net_address, c.local_tcp_port
	FROM sys.dm_exec_connections c
	WHERE c.net_transport = N'TCP';
END
GO
CREATE PROCEDURE monitor.SnapshotRunningQueries
AS
BEGIN
	SET NOCOUNT ON;
	DECLARE @FlashDate DATETIME = GETDATE();
	INSERT INTO monitor.RunningQueriesHistory
	SELECT @FlashDate, rq.* FROM monitor.RunningQueriesNoPlan rq;
	-- Runs last seen more than a day ago are rolled up into one aggregated row each.
	DECLARE @Before DATETIME = DATEADD(DAY, -1, @FlashDate);
	INSERT INTO monitor.RunningQueriesHistoryAggregated
	SELECT MAX(h.FlashDate), h.StartDate, h.SessionId, MAX(h.[Database]), MAX(h.SqlQuery), MAX(h.SqlCommand),
		MAX(h.CpuInSecond), MAX(h.ReadLogicalInMB), MAX(h.ReadPhysicalInMB), MAX(h.WritePhysicalInMB),
		MAX(h.NtUserName), MAX(h.HostName), MAX(h.ProgramName), MAX(h.ClientInterfaceName), MAX(h.ClientNetworkAddress), MAX(h.ClientNetworkPort),
		MAX(h.MemoryGrantDop), MAX(h.MemoryGrantRequestTime), MAX(h.MemoryGrantGrantTime), MAX(h.MemoryGrantRequestedMemoryInMB), MAX(h.MemoryGrantGrantedMemoryInMB),
		MAX(h.MemoryGrantRequireMemoryInMB), MAX(h.MemoryGrantUsedMemoryInMB), MAX(h.MemoryGrantMaxUsedMemoryInMB), MAX(h.MemoryGrantQueryCost),
		MAX(h.MemoryGrantTimeoutInS), MAX(h.MemoryGrantWaitTimeInS), MAX(h.MemoryGrantIdealMemoryInMB), MAX(h.TempDbAllocationInMB)
	FROM monitor.RunningQueriesHistory h
	GROUP BY h.SessionId, h.StartDate
	HAVING MAX(h.FlashDate) < @Before;
	DELETE h
	FROM monitor.RunningQueriesHistory h
	WHERE EXISTS ( SELECT 1 FROM monitor.RunningQueriesHistoryAggregated a WHERE a.SessionId = h.SessionId AND a.StartDate = h.StartDate );
END
GO
CREATE PROCEDURE monitor.SnapshotObjectExecution
AS
BEGIN
	SET NOCOUNT ON;
	INSERT INTO monitor.ObjectExecutionHistory (FlashDate, DatabaseName, SchemaName, ObjectName, ExecutionCount, WorkerTimeInMs, ElapsedTimeInMs, LogicalReads)
	SELECT GETDATE(), DB_NAME(ps.database_id), OBJECT_SCHEMA_NAME(ps.[object_id], ps.database_id), OBJECT_NAME(ps.[object_id], ps.database_id),
		ps.execution_count, ps.total_worker_time / 1000, ps.total_elapsed_time / 1000, ps.total_logical_reads
	FROM sys.dm_exec_procedure_stats ps;
END
GO
