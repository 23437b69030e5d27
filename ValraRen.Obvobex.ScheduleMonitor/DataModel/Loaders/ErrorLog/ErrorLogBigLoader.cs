/*
 * Builds the whole error-log tree for one connection. It runs fourteen ErrorLogLoader instances,
 * one for each of the two log types and each file id from 0 to 6, then one AlwaysOnEventsLoader,
 * all sharing one ErrorMessageLoader. A loader's failure is recorded without stopping the others,
 * and once all have run, the first failure is wrapped and rethrown. MergeErrors then folds every
 * loader's ErrorRow into a single header row. Progress goes to the optional ExpectedTasks as
 * Running, then Done, Aborted or Error.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using System.Xml;

using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.ErrorLog
{
    public class ErrorLogBigLoader : ILoader, IXml
    {
        #region Private Members
        private DatabaseConnection  _DbConnection;
        private ExpandedMemory      _ExpandedMemory;
        private DateTime            _StartDate;
        private DateTime            _EndDate;
        /// <summary>
        /// The single task id under which every status change of this load is reported.
        /// </summary>
        private readonly TaskDefinition Task = TaskDefinition.ErrorLogLoad;
        private ExpectedTasks _ExpectedTasks;
        #endregion
        #region Public Properties
        /// <summary>
        /// Holds the merged header row.
        /// </summary>
        public Row ErrorRow { get; private set; }
        #endregion
        #region Construction

        public ErrorLogBigLoader() { }

        #endregion
        #region IObject operations

        public IDictionary<AbstractKey, Row> Load
        (
              DatabaseConnection DbConnection
            , ExpandedMemory ExpandedMemory
            , ExpectedTasks ExpectedTasks
            , DateTime StartDate
            , DateTime EndDate
        )
        {
            _DbConnection   = DbConnection;
            _ExpandedMemory = ExpandedMemory;
            _ExpectedTasks = ExpectedTasks;
            _StartDate      = StartDate;
            _EndDate        = EndDate;

            // Cleared so that a failure from an earlier call is not reported again.
            _Exception = null;
            // Reset so that a previous result is not merged into.
            ErrorRow = null;

            _ExpectedTasks?.Add(Task, ExpectedTasks.Status.Running);

            try
            {
                _ErrorMessageLoader = new ErrorMessageLoader(_DbConnection);

                _ErrorLogLoaders = new List<IErrorLogLoader>();

                foreach (ErrorLogLoader.LogFileType LogFileType in Enum.GetValues(typeof(ErrorLogLoader.LogFileType)))
                {
                    for (int FileId = 0; FileId < 7; FileId++)
                    {
                        var ErrorLogLoader = new ErrorLogLoader(LogFileType, FileId, _ErrorMessageLoader);
                        _ErrorLogLoaders.Add(ErrorLogLoader);

                        try
                        {
                            ErrorLogLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                        }
                        catch (System.Threading.ThreadAbortException) { }
                        catch (Exception Exception)
                        {
                            // Only the first failure is kept; later ones are dropped and loading
                            // goes on with the next file.
                            if (_Exception == null) _Exception = Exception;
                        }
                    }
                }

                {
                    var AlwaysOnEventsLoader = new AlwaysOnEventsLoader(_ErrorMessageLoader);
                    _ErrorLogLoaders.Add(AlwaysOnEventsLoader);

                    try
                    {
                        AlwaysOnEventsLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                    }
                    catch (System.Threading.ThreadAbortException) { }
                    catch (Exception Exception)
                    {
                        if (_Exception == null) _Exception = Exception;
                    }
                }

                // The wrapped exception is thrown inside the outer try, so the task is marked
                // Error before the exception leaves Load.
                if (_Exception != null)
                    throw new Exception(string.Format("Failed to load error log: {0}", _Exception.Message), _Exception);

                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // After an abort, control falls through to MergeErrors with whatever the loaders
                // had built.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
            }
            catch (Exception)
            {
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);
                throw;
            }

            return MergeErrors();
        }

        private IDictionary<AbstractKey, Row> MergeErrors()
        {
            // Null when Load never got as far as creating the loader list.
            if (_ErrorLogLoaders == null)
                return null;

            foreach (IErrorLogLoader ErrorLogLoader in _ErrorLogLoaders)
            {
                if (ErrorLogLoader.Errors != null)
                {
                    // The first loader with a non-null Errors supplies the root and each later one
                    // is merged into it. A loader whose Errors is null, such as
                    // AlwaysOnEventsLoader with no trace file, adds nothing.
                    if (ErrorRow == null)
                        ErrorRow = ErrorLogLoader.ErrorRow;
                    else
                        ErrorRow.Merge(ErrorLogLoader.ErrorRow);
                }
            }

            return new Dictionary<AbstractKey, Row>() { { ErrorRow.Key, ErrorRow } };
        }

        private ErrorMessageLoader _ErrorMessageLoader;
        private List<IErrorLogLoader> _ErrorLogLoaders;
        private Exception _Exception;
        #endregion

        #region IXml Members
        public XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
