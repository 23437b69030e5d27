-- Creating the SQL Agent jobs that take the snapshots, through msdb's job procedures.
CREATE PROCEDURE schedule.CreateJob
	@JobName SYSNAME,
	@CategoryName SYSNAME,
	@JobDescription NVARCHAR(512),
	@OwnerLogin SYSNAME,
	@JobId UNIQUEIDENTIFIER OUTPUT
AS
BEGIN
	SET NOCOUNT ON;
	IF NOT EXISTS ( SELECT 1 FROM msdb.dbo.syscategories WHERE name = @CategoryName AND category_class = 1 )
		EXEC msdb.dbo.sp_add_category @class = N'JOB', @type = N'LOCAL', @name = @CategoryName;
	-- A job left by an earlier deployment is replaced: jobs outlive the database.
	IF EXISTS ( SELECT 1 FROM msdb.dbo.sysjobs WHERE name = @JobName )
		EXEC msdb.dbo.sp_delete_job @job_name = @JobName;
	EXEC msdb.dbo.sp_add_job @job_name = @JobName, @enabled = 1, @description = @JobDescription, @category_name = @CategoryName, @owner_login_name = @OwnerLogin, @job_id = @JobId OUTPUT;
END
GO
CREATE PROCEDURE schedule.CreateStepSql
	@JobId UNIQUEIDENTIFIER,
	@StepName SYSNAME,
	@SqlCommand NVARCHAR(MAX),
	@SqlDatabaseName SYSNAME,
	@DatabaseUserName SYSNAME = NULL
AS
BEGIN
	SET NOCOUNT ON;
	EXEC msdb.dbo.sp_add_jobstep @job_id = @JobId, @step_name = @StepName, @subsystem = N'TSQL', @command = @SqlCommand, @database_name = @SqlDatabaseName, @database_user_name = @DatabaseUserName;
END
GO
CREATE PROCEDURE schedule.CreateScheduleHourly
	@JobId UNIQUEIDENTIFIER,
	@ScheduleName SYSNAME,
	@FrequencyType VARCHAR(16),
	@FrequencyInterval INT
AS
BEGIN
	SET NOCOUNT ON;
	-- Every day, repeated every @FrequencyInterval seconds, minutes or hours.
	DECLARE @SubdayType INT = CASE @FrequencyType WHEN 'Second' THEN 2 WHEN 'Minute' THEN 4 WHEN 'Hour' THEN 8 END;
	IF @SubdayType IS NULL
	BEGIN
		RAISERROR(N'Unknown frequency type %s: use Second, Minute or Hour.', 16, 1, @FrequencyType);
		RETURN;
	END
	EXEC msdb.dbo.sp_add_jobschedule @job_id = @JobId, @name = @ScheduleName, @enabled = 1, @freq_type = 4, @freq_interval = 1, @freq_subday_type = @SubdayType, @freq_subday_interval = @FrequencyInterval;
END
GO
CREATE PROCEDURE schedule.FinalizeJob
	@JobId UNIQUEIDENTIFIER
AS
BEGIN
	SET NOCOUNT ON;
	EXEC msdb.dbo.sp_add_jobserver @job_id = @JobId, @server_name = N'(local)';
END
GO
