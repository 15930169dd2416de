using System;
using System.Data.Common;
using System.Data.Linq;
using System.Linq;

namespace Slam.Data
{
    public static class DataContextExtensions
    {
        /// <summary>
        /// Runs the command in a transaction on the context's connection, committing it when
        /// commitActivity is true and rolling it back otherwise. As in DataContext.ExecuteCommand,
        /// {0}, {1}, ... in the command stand for the parameters (sent as @p0, @p1, ...); a null
        /// parameter is sent as NULL. A command without parameters is sent as it is.
        /// </summary>
        public static int ExecuteCommand(this DataContext dataContext, bool commitActivity, string command, params object[] parameters)
        {
            dataContext.Connection.Open();
            using (DbTransaction transaction = dataContext.Connection.BeginTransaction())
            using (DbCommand dbCommand = dataContext.Connection.CreateCommand())
            {
                dbCommand.Transaction = transaction;
                dbCommand.CommandText = parameters.Length == 0 ? command : string.Format(command, parameters.Select((p, i) => (object)("@p" + i)).ToArray());
                for (int i = 0; i < parameters.Length; i++)
                {
                    DbParameter parameter = dbCommand.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = parameters[i] ?? DBNull.Value;
                    dbCommand.Parameters.Add(parameter);
                }
                int result = dbCommand.ExecuteNonQuery();
                if (commitActivity)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                return result;
            }
        }
    }
}
