-- The monitoring database: its snapshots (schema monitor) and the jobs that take them (schema schedule).
CREATE SCHEMA monitor;
GO
CREATE SCHEMA schedule;
GO
-- The program finds the monitoring database by this property.
EXEC sys.sp_addextendedproperty @name = N'ObvobexMonitor', @value = N'1.0';
GO
