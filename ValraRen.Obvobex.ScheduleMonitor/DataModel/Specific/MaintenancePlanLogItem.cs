/*
 * Represents one logged maintenance command on a database object: schema, object, index,
 * statistics and partition, plus any error. Clone copies the base and log fields onto a new
 * instance for another row. DetailsLeft adds the target object to the base details, and
 * GetScheduleColor picks a color by command type. StatusSummary shows the command text and falls
 * back to the command type.
 */
using System;
using System.Drawing;
using System.Text;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
  public class MaintenancePlanLogItem : Item
  {
    public String CommandType;
    public String DatabaseName;
    public String SchemaName;
    public String ObjectName;
    public String IndexName;
    public String StatisticsName;
    public String PartitionNumber;
    public String ErrorMessage;

    public override Item Clone(Row NewParent)
    {
      // Fields are copied one by one, so a new field must be added here too. Row becomes the given
      // parent.
      return new MaintenancePlanLogItem
      {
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
        CommandType = CommandType,
        DatabaseName = DatabaseName,
        SchemaName = SchemaName,
        ObjectName = ObjectName,
        IndexName = IndexName,
        StatisticsName = StatisticsName,
        PartitionNumber = PartitionNumber,
        ErrorMessage = ErrorMessage
      };
    }

    public override string DetailsLeft
    {
      get
      {
        var sb = new StringBuilder();
        // Base details come first; each field then starts on its own line because of the
        // AppendLine() call before it.
        sb.AppendLine(base.DetailsLeft);
        sb.AppendLine().AppendFormat("Command Type:  {0:yyyy/MM/dd HH:mm:ss}", CommandType);
        sb.AppendLine().AppendFormat("Database:      {0}", DatabaseName);
        sb.AppendLine().AppendFormat("Schema:        {0}", SchemaName);
        sb.AppendLine().AppendFormat("Object:        {0}", ObjectName);
        sb.AppendLine().AppendFormat("Index:         {0}", IndexName ?? "");
        sb.AppendLine().AppendFormat("Statistics:    {0}", StatisticsName ?? "");
        sb.AppendLine().AppendFormat("Partition:     {0}", PartitionNumber ?? "");
        // The error block appears only for a non-empty message and is set off by a blank line.
        if (!String.IsNullOrEmpty(ErrorMessage))
        {
          sb.AppendLine();
          sb.AppendLine().AppendFormat("Error:         {0}", ErrorMessage);
        }
        return sb.ToString();
      }
    }

    public override Color GetScheduleColor()
    {
      // Command-type colors apply only to successful or canceled runs. Any other status, or an
      // unlisted command type, falls back to the base color. The comparisons are exact,
      // case-sensitive string matches.
      if (RunStatus == RunStatus.Success || RunStatus == RunStatus.Canceled)
      {
        if (CommandType == "ALTER_INDEX")
        {
          return Color.ForestGreen;
        }
        else if (CommandType == "UPDATE_STATISTICS")
        {
          return Color.CornflowerBlue;
        }
        else if (CommandType == "DBCC_CHECKDB")
        {
          return Color.Chocolate;
        }
        else if (CommandType == "SKIP")
        {
          return Color.Gray;
        }
      }

      return base.GetScheduleColor();
    }

    public override string StatusSummary
    {
      get
      {
        // Returns the command text when it is non-empty, otherwise CommandType, which may itself
        // be null.
        if (!String.IsNullOrEmpty(Command))
        {
          return Command;
        }
        return CommandType;
      }
    }
  }
}
