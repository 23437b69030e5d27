/*
 * Keeps a status for each task, keyed by task name, guarded by a single lock, and raises an event
 * after each change once the lock is released. Add registers a task with its initial status and
 * order, SetStatus overwrites the status, GetStatus reads it, and Clear empties both maps. Tasks
 * with a null or empty name are ignored, and such a task or one never added reads as Error.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor {
	public class ExpectedTasks {
		public class TaskEventArgs : EventArgs {
			public TaskDefinition Task;
			public Status Status;
		}
		
		public enum Status { Pending, Running, Error, Done, Aborted }
				
		public EventHandler<EventArgs> TaskClear;
		public EventHandler<TaskEventArgs> TaskAdd;
		public EventHandler<TaskEventArgs> TaskStatusChange;		
		
		public void Clear() {
			lock (_LockObj) {
				_Status.Clear();
				_Order.Clear();
			}
			// The handler runs outside the lock, so it can call back into this object without
			// holding it.
			TaskClear?.Invoke(this, EventArgs.Empty);
		}
		
		public void Add(TaskDefinition Task, Status InitialStatus) {
			if(string.IsNullOrEmpty(Task.Name)) {
				return;
			}
			lock(_LockObj) {
				// Only the first Add for a name is stored; a later Add keeps the old status and
				// order but still raises TaskAdd.
				if(!_Status.ContainsKey(Task.Name)) {
					_Status.Add(Task.Name, InitialStatus);
				}
				if(!_Order.ContainsKey(Task.Name)) {
					_Order.Add(Task.Name, Task.Order);
				}
			}
			TaskAdd?.Invoke(this, new TaskEventArgs{Task = Task, Status = InitialStatus});
		}

		public void SetStatus(TaskDefinition Task, Status Status) {
			if(string.IsNullOrEmpty(Task.Name)) {
				return;
			}
			lock(_LockObj) {
				// A name that was never added gets no entry here, yet TaskStatusChange still fires
				// below.
				if(_Status.ContainsKey(Task.Name)) {
					_Status[Task.Name] = Status;
				}
				if(_Order.ContainsKey(Task.Name)) {
					_ = _Order[Task.Name];
				}
			}
			TaskStatusChange?.Invoke(this, new TaskEventArgs{Task = Task, Status = Status});
		}

		public Status GetStatus(TaskDefinition Task) {
			if(string.IsNullOrEmpty(Task.Name)) {
				return Status.Error;
			}
			lock(_LockObj) {
				if(_Status.ContainsKey(Task.Name)) {
					return _Status[Task.Name];
				}
				return Status.Error;
			}
		}
		
		// Sync locking
		private object _LockObj = new object();
		
		private IDictionary<string, Status> _Status = new Dictionary<string, Status>();
		private IDictionary<string, int> _Order = new Dictionary<string, int>();
	}
}
