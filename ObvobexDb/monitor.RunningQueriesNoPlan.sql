-- The queries running now, without their plan: what the live query monitor polls and what
-- SnapshotRunningQueries records. The server's views are read in a function, whose body this
-- database project checks only once deployed, as it does for procedures.
CREATE FUNCTION monitor.GetRunningQueries()
RETURNS @RunningQueries TABLE
(
	StartDate DATETIME NOT NULL,
	SessionId INT NOT NULL,
	[Database] SYSNAME NULL,
	SqlQuery NVARCHAR(MAX) NULL,
	SqlCommand NVARCHAR(32) NULL,
	CpuInSecond BIGINT NOT NULL,
	ReadLogicalInMB BIGINT NOT NULL,
	ReadPhysicalInMB BIGINT NOT NULL,
	WritePhysicalInMB BIGINT NOT NULL,
	NtUserName NVARCHAR(256) NULL,
	HostName NVARCHAR(128) NULL,
	ProgramName NVARCHAR(128) NULL,
	ClientInterfaceName NVARCHAR(32) NULL,
	ClientNetworkAddress NVARCHAR(48) NULL,
	ClientNetworkPort INT NULL,
	WaitType NVARCHAR(60) NULL,
	BlockingSessionId INT NULL,
	MemoryGrantDop INT NULL,
	MemoryGrantRequestTime DATETIME NULL,
	MemoryGrantGrantTime DATETIME NULL,
	MemoryGrantRequestedMemoryInMB BIGINT NULL,
	MemoryGrantGrantedMemoryInMB BIGINT NULL,
	MemoryGrantRequireMemoryInMB BIGINT NULL,
	MemoryGrantUsedMemoryInMB BIGINT NULL,
	MemoryGrantMaxUsedMemoryInMB BIGINT NULL,
	MemoryGrantQueryCost FLOAT NULL,
	MemoryGrantTimeoutInS BIGINT NULL,
	MemoryGrantWaitTimeInS BIGINT NULL,
	MemoryGrantIdealMemoryInMB BIGINT NULL,
	TempDbAllocationInMB BIGINT NOT NULL
)
AS
BEGIN
	INSERT INTO @RunningQueries
	SELECT
		r.start_time AS StartDate,
		r.session_id AS SessionId,
		DB_NAME(r.database_id) AS [Database],
		t.[text] AS SqlQuery,
		r.command AS SqlCommand,
		CAST(r.cpu_time / 1000 AS BIGINT) AS CpuInSecond,
		r.logical_reads * 8 / 1024 AS ReadLogicalInMB,
		r.reads * 8 / 1024 AS ReadPhysicalInMB,
		r.writes * 8 / 1024 AS WritePhysicalInMB,
		ISNULL(NULLIF(s.nt_user_name, N''), s.login_name) AS NtUserName,
		s.host_name AS HostName,
		s.program_name AS ProgramName,
		s.client_interface_name AS ClientInterfaceName,
		c.client_net_address AS ClientNetworkAddress,
		c.client_tcp_port AS ClientNetworkPort,
		r.wait_type AS WaitType,
		r.blocking_session_id AS BlockingSessionId,
		CAST(mg.dop AS INT) AS MemoryGrantDop,
		mg.request_time AS MemoryGrantRequestTime,
		mg.grant_time AS MemoryGrantGrantTime,
		mg.requested_memory_kb / 1024 AS MemoryGrantRequestedMemoryInMB,
		mg.granted_memory_kb / 1024 AS MemoryGrantGrantedMemoryInMB,
		mg.required_memory_kb / 1024 AS MemoryGrantRequireMemoryInMB,
		mg.used_memory_kb / 1024 AS MemoryGrantUsedMemoryInMB,
		mg.max_used_memory_kb / 1024 AS MemoryGrantMaxUsedMemoryInMB,
		mg.query_cost AS MemoryGrantQueryCost,
		CAST(mg.timeout_sec AS BIGINT) AS MemoryGrantTimeoutInS,
		mg.wait_time_ms / 1000 AS MemoryGrantWaitTimeInS,
		mg.ideal_memory_kb / 1024 AS MemoryGrantIdealMemoryInMB,
		ISNULL(tsu.TempDbAllocationInMB, 0) AS TempDbAllocationInMB
	FROM sys.dm_exec_requests r
	INNER JOIN sys.dm_exec_sessions s ON s.session_id = r.session_id
	LEFT JOIN sys.dm_exec_connections c ON c.connection_id = r.connection_id
	OUTER APPLY sys.dm_exec_sql_text(r.sql_handle) t
	LEFT JOIN sys.dm_exec_query_memory_grants mg ON mg.session_id = r.session_id AND mg.request_id = r.request_id
	LEFT JOIN
	(
		SELECT tsu.session_id, tsu.request_id, SUM(tsu.user_objects_alloc_page_count + tsu.internal_objects_alloc_page_count) * 8 / 1024 AS TempDbAllocationInMB
		FROM sys.dm_db_task_space_usage tsu
		GROUP BY tsu.session_id, tsu.request_id
	) tsu ON tsu.session_id = r.session_id AND tsu.request_id = r.request_id
	WHERE s.is_user_process = 1
	AND r.session_id <> @@SPID;
	RETURN;
END
GO
CREATE VIEW monitor.RunningQueriesNoPlan
AS
SELECT rq.* FROM monitor.GetRunningQueries() rq;
GO
