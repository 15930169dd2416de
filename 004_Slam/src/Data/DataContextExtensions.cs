using System.Data.Common;
using System.Data.Linq;

namespace Slam.Data
{
    public static class DataContextExtensions
    {
        /// <summary>
        /// Runs the command in a transaction on the context's connection, committing it when
        /// commitActivity is true and rolling it back otherwise. As in DataContext.ExecuteCommand,
        /// {0}, {1}, ... in the command stand for the parameters.
        /// </summary>
        public static int ExecuteCommand(this DataContext dataContext, bool commitActivity, string command, params object[] parameters)
        {
            dataContext.Connection.Open();
            using (DbTransaction transaction = dataContext.Connection.BeginTransaction())
            {
                dataContext.Transaction = transaction;
                int result = dataContext.ExecuteCommand(command, parameters);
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
