-- Snapshot tables, with the columns the program reads.
CREATE TABLE monitor.CpuHistory
(
	FlashDate DATETIME NOT NULL,
	SqlServerProcess INT NOT NULL,
	SystemIdleProcess INT NOT NULL
);
GO
CREATE TABLE monitor.DiskUsage
(
	FlashDate DATETIME NOT NULL,
	DatabaseName SYSNAME NOT NULL,
	FileName SYSNAME NOT NULL,
	FileType NVARCHAR(60) NOT NULL,
	DriveName NVARCHAR(260) NULL,
	TotalSizeInMB BIGINT NOT NULL,
	AvailableSpaceInMB BIGINT NOT NULL,
	PhysicalName NVARCHAR(260) NOT NULL,
	GrowthUnits NVARCHAR(20) NOT NULL,
	MaxFileSizeInMB BIGINT NULL,
	DriveAvailableSpaceInMB BIGINT NULL,
	DriveTotalSpaceInMB BIGINT NULL
);
GO
CREATE TABLE monitor.IoVirtualFileHistory
(
	FlashDate DATETIME NOT NULL,
	DatabaseName SYSNAME NOT NULL,
	FileName SYSNAME NOT NULL,
	FilePath NVARCHAR(260) NOT NULL,
	FileType NVARCHAR(60) NOT NULL,
	LastFlashDate DATETIME NOT NULL,
	ReadInBytes BIGINT NOT NULL,
	ReadNumber BIGINT NOT NULL,
	ReadStallInMs BIGINT NOT NULL,
	ReadStallQueuedInMs BIGINT NOT NULL,
	WriteInBytes BIGINT NOT NULL,
	WriteNumber BIGINT NOT NULL,
	WriteStallInMs BIGINT NOT NULL,
	WriteStallQueuedInMs BIGINT NOT NULL
);
GO
-- The cumulative counters of the last IO snapshot, from which the next one takes its differences.
CREATE TABLE monitor.IoVirtualFileLast
(
	DatabaseId INT NOT NULL,
	FileId INT NOT NULL,
	FlashDate DATETIME NOT NULL,
	ReadInBytes BIGINT NOT NULL,
	ReadNumber BIGINT NOT NULL,
	ReadStallInMs BIGINT NOT NULL,
	ReadStallQueuedInMs BIGINT NOT NULL,
	WriteInBytes BIGINT NOT NULL,
	WriteNumber BIGINT NOT NULL,
	WriteStallInMs BIGINT NOT NULL,
	WriteStallQueuedInMs BIGINT NOT NULL,
	CONSTRAINT PK_IoVirtualFileLast PRIMARY KEY (DatabaseId, FileId)
);
GO
CREATE TABLE monitor.MemoryClerks
(
	FlashDate DATETIME NOT NULL,
	ClerkType NVARCHAR(60) NOT NULL,
	PagesInMB BIGINT NOT NULL
);
GO
CREATE TABLE monitor.MemoryBrokers
(
	FlashDate DATETIME NOT NULL,
	MemoryBrokerType NVARCHAR(60) NOT NULL,
	AllocationInMB BIGINT NOT NULL
);
GO
CREATE TABLE monitor.MemoryNodes
(
	FlashDate DATETIME NOT NULL,
	MemoryNodeId INT NOT NULL,
	ProcessorGroup INT NOT NULL,
	PagesInMB BIGINT NOT NULL
);
GO
CREATE TABLE monitor.PerformanceCounters
(
	FlashDate DATETIME NOT NULL,
	ObjectName NVARCHAR(128) NOT NULL,
	CounterName NVARCHAR(128) NOT NULL,
	PerformanceCounterValue BIGINT NOT NULL
);
GO
CREATE TABLE monitor.PortUsageHistory
(
	FlashDate DATETIME NOT NULL,
	ConnectionStatus NVARCHAR(60) NOT NULL,
	ClientNetworkAddress NVARCHAR(48) NULL,
	LocalPort INT NULL
);
GO
CREATE TABLE monitor.ObjectExecutionHistory
(
	FlashDate DATETIME NOT NULL,
	DatabaseName SYSNAME NULL,
	SchemaName SYSNAME NULL,
	ObjectName SYSNAME NULL,
	ExecutionCount BIGINT NOT NULL,
	WorkerTimeInMs BIGINT NOT NULL,
	ElapsedTimeInMs BIGINT NOT NULL,
	LogicalReads BIGINT NOT NULL
);
GO
CREATE TABLE monitor.RunningQueriesHistory
(
	FlashDate DATETIME NOT NULL,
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
);
GO
-- One row per finished query run, rolled up from RunningQueriesHistory.
CREATE TABLE monitor.RunningQueriesHistoryAggregated
(
	LastFlashDate DATETIME NOT NULL,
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
	TempDbAllocationInMB BIGINT NULL
);
GO
