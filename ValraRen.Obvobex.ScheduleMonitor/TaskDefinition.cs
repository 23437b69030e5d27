/*
 * Pairs a task name with an integer order, both fixed by the constructor, and exposes the known
 * loading, merging and display tasks as static instances. ExpectedTasks keys its maps by Name, so
 * two definitions with the same name count as one task there. Order values are grouped with gaps:
 * running queries at 5, agent jobs and steps from 10, SSIS from 100, other sources from 200, and
 * the final steps from one billion up.
 */
namespace ValraRen.Obvobex.ScheduleMonitor {

	public class TaskDefinition {
		public string Name { get; private set; }
		public int Order {get; private set; }
		/// <summary>
		/// Name is not checked; a null or empty name makes ExpectedTasks ignore the task.
		/// </summary>
		public TaskDefinition (string Name, int Order) {
			this.Name = Name;
			this.Order = Order;
		}

		public static readonly TaskDefinition RunningQueriesLoad = new TaskDefinition("Load Running Queries", 5);

		public static readonly TaskDefinition AgentJobLoad = new TaskDefinition("Load Agent Jobs", 10);
		public static readonly TaskDefinition AgentStepLoad = new TaskDefinition("Load Agent Steps", 20);
		
		public static readonly TaskDefinition SsisPackageExecutionLoad = new TaskDefinition("Load SSIS Package Executions", 100);
		public static readonly TaskDefinition SsisPackageMessageLoad = new TaskDefinition("Load SSIS Package Messages", 110);
		/// <summary>
		/// At 111 this sits between SSIS package messages (110) and task executions (120), using
		/// the gap left in that group.
		/// </summary>
		public static readonly TaskDefinition SsisM3StagingLoad = new TaskDefinition("Load SSIS M3 Staging Executions", 111);
		public static readonly TaskDefinition SsisTaskExecutionLoad = new TaskDefinition("Load SSIS Task Executions", 120);
		public static readonly TaskDefinition SsisMerge = new TaskDefinition("Merge SSIS Info", 199);
		
		public static readonly TaskDefinition ErrorLogLoad = new TaskDefinition("Load Error Logs", 200);
		public static readonly TaskDefinition DiskUsageLoad = new TaskDefinition("Load Disk Usage", 210);
		public static readonly TaskDefinition SqlMemoryCpuLoad = new TaskDefinition("Load Sql Memory and CPU", 220);
		public static readonly TaskDefinition MaintenancePlanLoad = new TaskDefinition("Load Maintenance Plan Logs", 230);
		public static readonly TaskDefinition SqlIoLoad = new TaskDefinition("Load SQL IO", 240);
		public static readonly TaskDefinition AttunityLoad = new TaskDefinition("Load Attunity", 250);
		public static readonly TaskDefinition TesseractLoad = new TaskDefinition("Load Tesseract", 260);
		public static readonly TaskDefinition NovitchokLoad = new TaskDefinition("Load Novitchok", 270);
		public static readonly TaskDefinition PowerBiLoad = new TaskDefinition("Load Power BI", 280);
		public static readonly TaskDefinition TalendLoad = new TaskDefinition("Load Talend", 290);
		
		/// <summary>
		/// These values stay inside the int range (maximum 2147483647) while giving the final steps
		/// a larger Order than every load task.
		/// </summary>
		public static readonly TaskDefinition BigMerge = new TaskDefinition("Put things together", 1000000000);
		public static readonly TaskDefinition HistoryPivot = new TaskDefinition("Pivot By Date", 1000001000);
		
		public static readonly TaskDefinition RefreshDisplay = new TaskDefinition("Refresh display", 1000002000);
		
		
	}
}
