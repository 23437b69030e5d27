using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.PlugInLoader
{
	/// <summary>
	/// Loads the rows of one plug-in: a header row named after it, then the tree of rows its
	/// statement returns, each row hanging under the row whose RowId is its ParentRowId. The
	/// statement's columns are RowId, ParentRowId (NULL at the top), RowName, StartDate, EndDate
	/// (NULL while running), Status (a RunStatus name: Success, Failure, Running, Warning…) and
	/// Message; it gets @StartDate and @EndDate, the frame.
	/// </summary>
	public class PlugInLoader : AbstractLoader
	{
		private readonly PlugIn.PlugIn _PlugIn;
		private DatabaseConnection _DbConnection;
		private ExpandedMemory _ExpandedMemory;
		private Image _Icon;

		/// <summary>
		/// Index is the plug-in's rank in name order, from 1; it orders its task after the
		/// built-in sources.
		/// </summary>
		public PlugInLoader(PlugIn.PlugIn PlugIn, int Index) : base(new TaskDefinition($"Load plug-in {PlugIn.Definition.Name}", 1000 + Index))
		{
			_PlugIn = PlugIn;
			_Icon = GetIcon(PlugIn);
		}

		public Row HeaderRow {
			get;
			private set;
		}

		/// <summary>
		/// The image of the resources that Definition.Icon names, or null.
		/// </summary>
		public static Image GetIcon(PlugIn.PlugIn PlugIn)
		{
			var Property = string.IsNullOrEmpty(PlugIn.Definition.Icon) ? null : typeof(Resources.Resources).GetProperty(PlugIn.Definition.Icon);
			return Property?.GetValue(null) as Image;
		}

		private static bool ReturnsAtLeastOneRow(IDbConnection Connection, string SqlQuery)
		{
			using (var Command = Connection.CreateCommand())
			{
				Command.CommandText = SqlQuery;
				using (var Reader = Command.ExecuteReader())
				{
					return Reader.Read();
				}
			}
		}

		/// <summary>
		/// The databases in which the statement runs: those where the selector returns a row, or
		/// the connection's own database (null) without a selector.
		/// </summary>
		private IEnumerable<string> GetDatabases(IDbConnection Connection)
		{
			var Selector = _PlugIn.DatabaseSelector?.IfReturnsAtLeastOneRow?.SqlQuery;
			if (string.IsNullOrWhiteSpace(Selector))
			{
				return new string[] { null };
			}
			var Databases = new List<string>();
			foreach (var DbName in Connection.ExecuteList<string>("select name from sys.databases WHERE name IS NOT NULL AND state = 0"))
			{
				using (var SelectorConnection = _DbConnection.GetConnection(DbName))
				{
					if (ReturnsAtLeastOneRow(SelectorConnection, Selector))
					{
						Databases.Add(DbName);
					}
				}
			}
			return Databases;
		}

		private Row NewRow(AbstractKey Key, string Name)
		{
			return new Row {
				DbConnection = _DbConnection,
				Enabled = true,
				Key = Key,
				Name = Name,
				RowType = Key.RowType,
				Expanded = _ExpandedMemory.Add(Key, false),
				// With HeaderItems, the header row shows the items of the rows below it: a row paints
				// only its children's own items, so each row in between passes its children's on.
				PaintSubItems = _PlugIn.Definition.HeaderItems,
				IconImage = _Icon
			};
		}

		public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
		{
			_DbConnection = DbConnection;
			_ExpandedMemory = ExpandedMemory;
			// Reset so a reused loader never returns the tree of a previous call.
			HeaderRow = null;
			// A plug-in runs only while its switch in the Features menu is ticked.
			if (!CustomRegistry.GetIncludePlugIn(_PlugIn.Definition.Name))
			{
				return null;
			}

			ExpectedTasks?.Add(Task, ExpectedTasks.Status.Running);
			try
			{
				using (var Connection = _DbConnection.GetConnection())
				{
					var Enable = _PlugIn.Enable?.IfReturnsAtLeastOneRow?.SqlQuery;
					if (!string.IsNullOrWhiteSpace(Enable) && !ReturnsAtLeastOneRow(Connection, Enable))
					{
						ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
						return null;
					}

					var Header = NewRow(new PlugInHeaderKey(_PlugIn), _PlugIn.Definition.Name);
					var RowsById = new Dictionary<string, Row>();
					var ParentIds = new Dictionary<Row, string>();
					var Cpt = 0;
					foreach (var DbName in GetDatabases(Connection))
					{
						using (var StatementConnection = _DbConnection.GetConnection(DbName))
						using (var Command = StatementConnection.CreateCommand())
						{
							Command.CommandTimeout = Timeout;
							Command.CommandText = _PlugIn.Query.SqlStatement;
							Command.AddParameter("StartDate", StartDate);
							Command.AddParameter("EndDate", EndDate);
							using (var Reader = Command.ExecuteReader())
							{
								while (Reader.Read())
								{
									var RowId = Convert.ToString(Reader["RowId"]);
									var ParentRowId = Convert.IsDBNull(Reader["ParentRowId"]) ? string.Empty : Convert.ToString(Reader["ParentRowId"]);
									if (!RowsById.TryGetValue(RowId, out var Row))
									{
										Row = NewRow(new PlugInRowKey(_PlugIn, ParentRowId, RowId), Convert.ToString(Reader["RowName"]));
										RowsById.Add(RowId, Row);
										ParentIds.Add(Row, ParentRowId);
									}
									if (Convert.IsDBNull(Reader["StartDate"]))
									{
										continue;
									}
									var RunStartDate = Convert.ToDateTime(Reader["StartDate"]);
									var RunEndDate = Convert.IsDBNull(Reader["EndDate"]) ? DateTime.Now : Convert.ToDateTime(Reader["EndDate"]);
									var Message = Convert.IsDBNull(Reader["Message"]) ? null : Convert.ToString(Reader["Message"]);
									Row.Items.Add($"{RunStartDate:yyyy/MM/dd HH:mm:ss}-{Cpt}", new Item {
										DbConnection = _DbConnection,
										Start = RunStartDate,
										End = RunEndDate,
										Duration = RunEndDate - RunStartDate,
										Row = Row,
										RunStatus = Enum.TryParse(Convert.ToString(Reader["Status"]), true, out RunStatus Status) ? Status : RunStatus.Unkown,
										Id = Cpt,
										Messages = string.IsNullOrEmpty(Message) ? new List<Message>() : new List<Message> { new Message(RunStartDate, Message) }
									});
									++Cpt;
								}
							}
						}
					}

					// Parents are linked once every row is read, so they may come in any order. A
					// row whose parent is unknown hangs under the header.
					foreach (var Pair in ParentIds)
					{
						var Parent = RowsById.TryGetValue(Pair.Value, out var ParentRow) ? ParentRow : Header;
						Pair.Key.Parent = Parent;
						Pair.Key.ParentKey = Parent.Key;
						Parent.Children.Add(Pair.Key.Key, Pair.Key);
					}
					HeaderRow = Header;
				}
				ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
			}
			catch (System.Threading.ThreadAbortException)
			{
				ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
			}
			catch (Exception)
			{
				// Without AbortOnError, a failing plug-in is left out and the refresh goes on.
				if (_PlugIn.Definition.AbortOnError)
				{
					ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);
					throw;
				}
				ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
			}
			return HeaderRow == null ? null : new Dictionary<AbstractKey, Row> { { HeaderRow.Key, HeaderRow } };
		}
	}
}
