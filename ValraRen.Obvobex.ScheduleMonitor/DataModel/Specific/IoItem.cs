/*
 * Describes I/O statistics for one database file at a given flash time, built on the mirror
 * stacked-area base. Clone copies the shared base fields and the file counters onto a new instance
 * for another row. DetailsLeft and StatusSummary format rates through the inherited
 * LegendOverWater and average stalls through LegendUnderWater, so decimals follow those legends'
 * settings. Raw counters go through a local FormatInt that groups digits with spaces.
 */
using System;
using System.Text;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
  public class IoItem : MirrorStackedAreaItem
  {
    public DateTime FlashDate;
    public string DatabaseName;
    public string FileName;
    public string FilePath;
    public string FileType;
    public Int64 ReadInMB;
    public Double ReadInMBBySecond;
    public Int64 ReadNumber;
    public Int64 ReadStallInMs;
    public Int64 ReadStallQueuedInMs;
    public Int64 WriteInMB;
    public Double WriteInMBBySecond;
    public Int64 WriteNumber;
    public Int64 WriteStallInMs;
    public Int64 WriteStallQueuedInMs;

    public override Item Clone(Row NewParent)
    {
      // Fields are copied one by one, so a new field must be added here too. Row is set to the new
      // parent instead of being copied.
      return new IoItem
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
        FlashDate = FlashDate,
        DatabaseName = DatabaseName,
        FileName = FileName,
        FileType = FileType,
        FilePath = FilePath,
        ReadInMB = ReadInMB,
        ReadInMBBySecond = ReadInMBBySecond,
        ReadNumber = ReadNumber,
        ReadStallInMs = ReadStallInMs,
        ReadStallQueuedInMs = ReadStallQueuedInMs,
        WriteInMB = WriteInMB,
        WriteInMBBySecond = WriteInMBBySecond,
        WriteNumber = WriteNumber,
        WriteStallInMs = WriteStallInMs,
        WriteStallQueuedInMs = WriteStallQueuedInMs
      };
    }

    public override string DetailsLeft
    {
      get
      {
        var sb = new StringBuilder();
        // The base text comes first. Each following field calls AppendLine() before AppendFormat,
        // so it starts on its own line, and the lone AppendLine() calls leave blank lines between
        // the groups.
        sb.AppendLine(base.DetailsLeft);
        sb.AppendLine().AppendFormat("Flash:            {0:yyyy/MM/dd HH:mm:ss}", FlashDate);
        sb.AppendLine().AppendFormat("Database:         {0}", DatabaseName);
        sb.AppendLine().AppendFormat("File Type:        {0}", FileType);
        sb.AppendLine().AppendFormat("File Name:        {0}", FileName);
        sb.AppendLine().AppendFormat("Physical Name:    {0}", FilePath);
        sb.AppendLine();
        sb.AppendLine().AppendFormat("Read Rate:           {0} MB/s", LegendOverWater.FormatDouble(ReadInMBBySecond));
        sb.AppendLine().AppendFormat("Write Rate:          {0} MB/s", LegendOverWater.FormatDouble(WriteInMBBySecond));
        // Average stall is total stall time divided by operation count. For example, 500 ms over
        // 200 reads gives 2.5 ms. The cast to Double avoids integer division, which would give 2.
        // With no reads the guard yields 0 instead of dividing by zero.
        sb.AppendLine().AppendFormat("Read Stall Average:  {0} ms", LegendUnderWater.FormatDouble(ReadNumber > 0 ? (Double)ReadStallInMs / ReadNumber : 0));
        sb.AppendLine().AppendFormat("Write Stall Average: {0} ms", LegendUnderWater.FormatDouble(WriteNumber > 0 ? (Double)WriteStallInMs / WriteNumber : 0));
        sb.AppendLine();
        sb.AppendLine().AppendFormat("Read:                {0} MB", FormatInt(ReadInMB));
        sb.AppendLine().AppendFormat("Read Number:         {0}", FormatInt(ReadNumber));
        sb.AppendLine().AppendFormat("Read Stall:          {0} ms", FormatInt(ReadStallInMs));
        sb.AppendLine().AppendFormat("Read Stall Queued:   {0} ms", FormatInt(ReadStallQueuedInMs));
        sb.AppendLine();
        sb.AppendLine().AppendFormat("Write:               {0} MB", FormatInt(WriteInMB));
        sb.AppendLine().AppendFormat("Write Number:        {0}", FormatInt(WriteNumber));
        sb.AppendLine().AppendFormat("Write Stall:         {0} ms", FormatInt(WriteStallInMs));
        sb.AppendLine().AppendFormat("Write Stall Queued:  {0} ms", FormatInt(WriteStallQueuedInMs));
        sb.AppendLine();
        return sb.ToString();
      }
    }

    public override string StatusSummary
    {
      get
      {
        // A two-line summary split by "\n". It uses the same rate and average-stall formulas as
        // DetailsLeft, so the two views agree.
        return string.Format("Read {0} MB/s      Write {1} MB/s\nAverage Read Stall {2} ms      Average Write Stall {3} ms",
          LegendOverWater.FormatDouble(ReadInMBBySecond),
          LegendOverWater.FormatDouble(WriteInMBBySecond),
          LegendUnderWater.FormatDouble(ReadNumber > 0 ? (Double)ReadStallInMs / ReadNumber : 0),
          LegendUnderWater.FormatDouble(WriteNumber > 0 ? (Double)WriteStallInMs / WriteNumber : 0)
        );
      }
    }

    /// <summary>
    /// The pattern is chosen by magnitude so that it has exactly as many groups as the value needs
    /// and leaves no leading spaces. For example, 1234567 uses "# ### ###" and gives "1 234 567".
    /// Values below 1000, including every negative value, print with plain ToString().
    /// </summary>
    private string FormatInt(Int64 Value)
    {
      if (Value < 1000)
      {
        return Value.ToString();
      }
      else if (Value < 1000000)
      {
        return Value.ToString("# ###");
      }
      else if (Value < 1000000000)
      {
        return Value.ToString("# ### ###");
      }
      else if (Value < 1000000000000)
      {
        return Value.ToString("# ### ### ###");
      }
      else
      {
        return Value.ToString("# ### ### ### ###");
      }
    }
  }
}
