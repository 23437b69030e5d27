using System;
using System.Collections.Generic;
using System.Data;

namespace ValraRen.Obvobex.Connection
{
    /// <summary>
    /// <para>Shortcuts to run a statement on a connection and read its answer.</para>
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// <para>Adds a parameter; the name may be given with or without its leading '@'.</para>
        /// </summary>
        public static void AddParameter(this IDbCommand Command, string Name, object Value)
        {
            var Parameter = Command.CreateParameter();
            Parameter.ParameterName = Name;
            Parameter.Value = Value;
            Command.Parameters.Add(Parameter);
        }

        private static IDbCommand CreateCommand(IDbConnection Connection, string Query, int Timeout)
        {
            IDbCommand Command = Connection.CreateCommand();
            Command.CommandText = Query;
            // A Timeout of 0 lets the command run without a time limit.
            Command.CommandTimeout = Timeout;
            return Command;
        }

        public static int ExecuteNonQuery(this IDbConnection Connection, string Query, int Timeout = 30)
        {
            using (IDbCommand Command = CreateCommand(Connection, Query, Timeout))
            {
                return Command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// <para>Opens a connection of its own for this one statement.</para>
        /// </summary>
        public static int ExecuteNonQuery(DatabaseConnection DbConnection, string Query, int Timeout = 30)
        {
            using (IDbConnection Connection = DbConnection.GetConnection())
            {
                return Connection.ExecuteNonQuery(Query, Timeout);
            }
        }

        /// <summary>
        /// <para>False when the statement fails for any reason, such as a missing object.</para>
        /// </summary>
        public static bool TryExecuteNonQuery(this IDbConnection Connection, string Query, int Timeout = 30)
        {
            try
            {
                Connection.ExecuteNonQuery(Query, Timeout);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// <para>The first column of the first row; default(T) when there is no row or the value is NULL.</para>
        /// </summary>
        public static T ExecuteScalar<T>(this IDbConnection Connection, string Query, int Timeout = 30)
        {
            using (IDbCommand Command = CreateCommand(Connection, Query, Timeout))
            {
                return ConvertTo<T>(Command.ExecuteScalar());
            }
        }

        /// <summary>
        /// <para>The first column of every row, all read before it returns so that the connection is free again.</para>
        /// </summary>
        public static IList<T> ExecuteList<T>(this IDbConnection Connection, string Query, int Timeout = 30)
        {
            List<T> Result = new List<T>();
            using (IDbCommand Command = CreateCommand(Connection, Query, Timeout))
            using (IDataReader Reader = Command.ExecuteReader())
            {
                while (Reader.Read())
                {
                    // A NULL string reads as an empty string.
                    Result.Add(typeof(T) == typeof(string) ? (T)(object)Reader[0].ToString() : ConvertTo<T>(Reader[0]));
                }
            }
            return Result;
        }

        /// <summary>
        /// <para>Column 0 of each row as the key, column 1 as its value.</para>
        /// </summary>
        public static IDictionary<TKey, TValue> ExecuteDictionary<TKey, TValue>(this IDbConnection Connection, string Query, int Timeout = 30)
        {
            Dictionary<TKey, TValue> Result = new Dictionary<TKey, TValue>();
            using (IDbCommand Command = CreateCommand(Connection, Query, Timeout))
            using (IDataReader Reader = Command.ExecuteReader())
            {
                while (Reader.Read())
                {
                    Result[ConvertTo<TKey>(Reader[0])] = ConvertTo<TValue>(Reader[1]);
                }
            }
            return Result;
        }

        private static T ConvertTo<T>(object Value)
        {
            if (Value == null || Convert.IsDBNull(Value))
                return default(T);
            if (Value is T)
                return (T)Value;
            return (T)Convert.ChangeType(Value, typeof(T));
        }
    }
}
