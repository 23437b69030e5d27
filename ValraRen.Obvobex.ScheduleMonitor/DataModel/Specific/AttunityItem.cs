/*
 * Holds one monitoring snapshot of a replication task and one of its tables, and turns it into
 * what the schedule view draws: an RTF status summary, a fill brush, a transparent pen and a
 * secondary color. Four private checks decide whether an alert shows: latency above 300, disk or
 * memory above 4096 MB, or any table exception. The same checks pick both the highlight colors in
 * the summary and the hatch pattern of the brush. Messages take precedence: when any exist, the
 * summary is just the trimmed messages and the brush is solid red.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
  public class AttunityItem : Item
  {
    public DateTime WatchDate;
    public DateTime LastWatchDate;

    public string HostName;
    public string TaskName;
    public DateTime? TaskStartTime;
    public DateTime? TaskStopTime;
    public string TaskState;
    public long TaskDiskUsageInMB;
    public long TaskMemoryUsageInMB;
    public DateTime? TaskFreshStartTime;
    public long TaskLatencySource;
    public long TaskLatencyTarget;
    public long TaskLatencyOverall;
    public Boolean TaskFullLoadCompleted;
    public DateTime? TaskFullLoadStartTime;
    public DateTime? TaskFullLoadFinishTime;

    public string TableName;
    public string TableState;
    public string TableOwner;
    public DateTime? TableUpdateTime;
    public DateTime? TableLastTime;
    public DateTime? TableCdcLastUpdateTime;
    public long TableNbException;
    public long TaskCdcNbDeleteTotal;
    public long TaskCdcNbInsertTotal;
    public long TaskCdcNbUpdateTotal;
    public long TaskCdcNbDeleteDelta;
    public long TaskCdcNbInsertDelta;
    public long TaskCdcNbUpdateDelta;


    /// <summary>
    /// These colors feed both the RTF color table and the hatch brushes. Latency and disk share
    /// Orange, so in the brush those two alerts differ only by hatch style. GetSecondColor uses its
    /// own literal colors instead.
    /// </summary>
    readonly Color ColorException = Color.Red;
    readonly Color ColorLatency = Color.Orange;
    readonly Color ColorDisk = Color.Orange;
    readonly Color ColorMemory = Color.Crimson;

    /// <summary>
    /// Every field is assigned one by one, so a new field must also be added here or clones will
    /// lose it. Reference members such as Messages are assigned rather than copied, so the clone
    /// shares them with the source. Only Row changes, to the given parent.
    /// </summary>
    public override Item Clone(Row NewParent)
    {
      return new AttunityItem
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
        HostName = HostName,
        LastWatchDate = LastWatchDate,
        TableCdcLastUpdateTime = TableCdcLastUpdateTime,
        TableState = TableState,
        TaskMemoryUsageInMB = TaskMemoryUsageInMB,
        TableLastTime = TableLastTime,
        TableName = TableName,
        TableNbException = TableNbException,
        TableOwner = TableOwner,
        TableUpdateTime = TableUpdateTime,
        TaskDiskUsageInMB = TaskDiskUsageInMB,
        TaskFreshStartTime = TaskFreshStartTime,
        TaskFullLoadCompleted = TaskFullLoadCompleted,
        TaskFullLoadFinishTime = TaskFullLoadFinishTime,
        TaskFullLoadStartTime = TaskFullLoadStartTime,
        TaskLatencyOverall = TaskLatencyOverall,
        TaskLatencySource = TaskLatencySource,
        TaskLatencyTarget = TaskLatencyTarget,
        TaskName = TaskName,
        TaskStartTime = TaskStartTime,
        TaskState = TaskState,
        TaskStopTime = TaskStopTime,
        WatchDate = WatchDate,
        TaskCdcNbDeleteTotal = TaskCdcNbDeleteTotal,
        TaskCdcNbInsertTotal = TaskCdcNbInsertTotal,
        TaskCdcNbUpdateTotal = TaskCdcNbUpdateTotal,
        TaskCdcNbDeleteDelta = TaskCdcNbDeleteDelta,
        TaskCdcNbInsertDelta = TaskCdcNbInsertDelta,
        TaskCdcNbUpdateDelta = TaskCdcNbUpdateDelta
      };
    }

    public override string StatusSummary
    {
      get
      {
        var sb = new StringBuilder();
        // if there are messages, only display messages
        if (Messages != null && Messages.Count > 0)
        {
          foreach (var m in Messages)
          {
            sb.AppendLine(m.ToString().Trim());
          }
        }
        // else display normal details
        else
        {
          // The color table opens with a bare ";", which in RTF is the automatic color at index 0.
          // The five colors appended next therefore take indices 1 to 5: schedule, latency, disk,
          // memory, exception.
          sb.Append(@"{\rtf1\ansi\ansicpg1252\deff0\deflang1036{\fonttbl{\f0\fnil\fcharset0 Consolas;}} {\colortbl ;");

          // Each channel is blended halfway toward white as value / 2 + 128, for a pastel
          // highlight. For example, Orange (255,165,0) becomes (255,210,128) and Red (255,0,0)
          // becomes (255,128,128).
          sb.AppendFormat(@"\red{0}\green{1}\blue{2};", GetScheduleColor().R / 2 + 128, GetScheduleColor().G / 2 + 128, GetScheduleColor().B / 2 + 128);
          sb.AppendFormat(@"\red{0}\green{1}\blue{2};", ColorLatency.R / 2 + 128, ColorLatency.G / 2 + 128, ColorLatency.B / 2 + 128);
          sb.AppendFormat(@"\red{0}\green{1}\blue{2};", ColorDisk.R / 2 + 128, ColorDisk.G / 2 + 128, ColorDisk.B / 2 + 128);
          sb.AppendFormat(@"\red{0}\green{1}\blue{2};", ColorMemory.R / 2 + 128, ColorMemory.G / 2 + 128, ColorMemory.B / 2 + 128);
          sb.AppendFormat(@"\red{0}\green{1}\blue{2};", ColorException.R / 2 + 128, ColorException.G / 2 + 128, ColorException.B / 2 + 128);

          sb.Append(@"} {\*\generator Msftedit 5.41.21.2510;}\viewkind4\uc1\pard\sa200\sl60\slmult1\lang12\f0\fs16 ");
          // Placeholders 7 to 12 receive a color-table index, so "\highlight{7}" becomes for
          // instance "\highlight1"; 0 means no highlight. For example, a latency of 400 fails
          // IsLatencyOK, so argument 8 is 2, the latency pastel. Latency is read as seconds and
          // shown as hh:mm:ss, where hh is only the hour component, so 90000 s prints as 01:00:00.
          // The padding keeps the Consolas columns aligned. The visible order does not follow the
          // argument order; Nb Exception uses argument 2.
          sb.AppendFormat(@"
\highlight{7} Task State : {0}\highlight0   
\highlight{8} Latency : {1}\highlight0   
\highlight{9} Disk Usage : {3}\highlight0   
\highlight{10} Memory Usage : {4}\highlight0
\highlight{11} Table State : {5}\highlight0   
\highlight{12} Nb Exception : {2}\highlight0   
Last CDC : {6}", 
            (TaskState ?? string.Empty).PadRight(20)
          , TimeSpan.FromSeconds(TaskLatencyOverall).ToString(@"hh\:mm\:ss")
          , FormatInt(TableNbException).PadRight(12)
          , FormatInt(TaskDiskUsageInMB, "MB").PadRight(12)
          , FormatInt(TaskMemoryUsageInMB, "MB").PadRight(12)
          , (TableState ?? string.Empty).PadRight(20)
          , TableCdcLastUpdateTime.HasValue ? TableCdcLastUpdateTime.Value.ToString("yyyy/MM/dd HH:mm:ss") : string.Empty
          , (RunStatus == RunStatus.Success ? 0 : 1)
          , IsLatencyOK ? 0 : 2
          , IsDiskOK ? 0 : 3
          , IsMemoryOK ? 0 : 4
          , TableState == null || TableState == "TABLE_COMPLETED" ? 0 : 1
          , IsExceptionOK ? 0 : 5
          );
          // Closes the paragraph and the RTF group opened by the header.
          sb.Append(@"\par }");
        }
        return sb.ToString();
      }
    }

    /// <summary>
    /// The space-separated pattern groups digits in threes. For short values the unused "#" slots
    /// still leave their literal spaces in front, which is why the result is trimmed. For example,
    /// 4096 with Unit "MB" gives "4 096 MB".
    /// </summary>
    private string FormatInt(long Value, string Unit = null)
    {
      if (Unit == null)
      {
        return Value.ToString(@"# ### ### ### ### ##0").Trim();
      }

      return Value.ToString(@"# ### ### ### ### ##0").Trim() + " " + Unit;
    }

    /// <summary>
    /// The first failing check wins, in the order exception, latency, disk, memory, the same
    /// priority GetScheduleBrush uses. Disk returns Coral here rather than ColorDisk. When all
    /// checks pass, the plain schedule color is returned.
    /// </summary>
    public Color GetSecondColor()
    {
      if (IsExceptionOK == false)
      {
        return Color.Red;
      }
      if (IsLatencyOK == false)
      {
        return Color.Orange;
      }
      if (IsDiskOK == false)
      {
        return Color.Coral;
      }
      if (IsMemoryOK == false)
      {
        return Color.Crimson;
      }

      return GetScheduleColor();
    }

    /// <summary>
    /// A new brush is created on every call. In a hatch, the foreground is the alert color and the
    /// background is the schedule color at alpha 128. Messages come first and give an opaque red
    /// fill.
    /// </summary>
    public override Brush GetScheduleBrush()
    {
      if (Messages != null && Messages.Count > 0)
      {
        return new SolidBrush(Color.FromArgb(255, Color.Red));
      }
      if (IsExceptionOK == false)
      {
        return new HatchBrush(HatchStyle.Sphere, ColorException, Color.FromArgb(128, GetScheduleColor()));
      }
      if (IsLatencyOK == false)
      {
        return new HatchBrush(HatchStyle.SmallCheckerBoard, ColorLatency, Color.FromArgb(128, GetScheduleColor()));
      }
      if (IsDiskOK == false)
      {
        return new HatchBrush(HatchStyle.SmallGrid, ColorDisk, Color.FromArgb(128, GetScheduleColor()));
      }
      if (IsMemoryOK == false)
      {
        return new HatchBrush(HatchStyle.SmallConfetti, ColorMemory, Color.FromArgb(128, GetScheduleColor()));
      }

      return base.GetScheduleBrush();
    }

    public override Pen GetSchedulePen()
    {
      // A transparent pen means no outline is drawn around the item.
      return new Pen(Color.Transparent);
    }


    private bool IsLatencyOK
    {
      get
      {
        // The limit is inclusive, so exactly 300 still counts as OK. The summary formats this
        // value as seconds.
        return TaskLatencyOverall <= 300;
      }
    }

    private bool IsDiskOK
    {
      get
      {
        // Inclusive limit of 4096 MB; 4097 triggers the disk alert.
        return TaskDiskUsageInMB <= 4096;
      }
    }

    private bool IsMemoryOK
    {
      get
      {
        // Same inclusive 4096 MB limit as disk, applied to memory.
        return TaskMemoryUsageInMB <= 4096;
      }
    }

    private bool IsExceptionOK
    {
      get
      {
        // Any non-zero count fails, negative values included.
        return TableNbException == 0;
      }
    }
  }
}
