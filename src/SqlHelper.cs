/*
 * Static ADO.NET helpers that run SQL Server commands and return a row count, a reader, a DataSet
 * or a scalar. Every execute method goes through PrepareCommand, which opens the connection when
 * needed and attaches the optional transaction and the parameters. Afterwards the parameters are
 * cleared from the command. The connection-string overloads own their connection; for the reader,
 * closing the reader closes it. The SqlConnection overloads close the caller's connection when
 * done, and the transaction overload leaves it open. CacheParameters and GetCachedParameters keep
 * parameter arrays in a synchronized table and hand out clones.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;


namespace BelvaLix.Membership
{
    /// <summary>
    /// SqlHelper提供SQL语句执行的方法。
    /// </summary>
    internal abstract class SqlHelper
    {
        /// <summary>
        /// 缓存SqlParameter参数数组
        /// </summary>
        private static Hashtable parmCache = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// 执行SQL语句，不返回查询结果
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="cmdType">命令类型(存储过程,SQL语句)</param>
        /// <param name="cmdText">T-SQL语句</param>
        /// <param name="commandParameters">参数</param>
        /// <returns>影响的行数</returns>
        public static int ExecuteNonQuery(string connectionString, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();

            // The using block disposes the connection even when the command throws, so the
            // explicit close below only matters on success.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);

                // Returns the rows affected by INSERT, UPDATE and DELETE, and -1 for other
                // statements.
                int val = cmd.ExecuteNonQuery();
                if (conn.State == ConnectionState.Open) conn.Close();

                // A SqlParameter can belong to only one command's collection at a time; clearing
                // frees the passed-in objects so they can be added to another command.
                cmd.Parameters.Clear();
                return val;
            }
        }

        /// <summary>
        /// 执行SQL语句，不返回查询结果
        /// </summary>
        /// <param name="connection">连接对象</param>
        /// <param name="cmdType">命令类型(存储过程,SQL语句)</param>
        /// <param name="cmdText">T-SQL语句</param>
        /// <param name="commandParameters">参数</param>
        /// <returns>影响的行数</returns>
        public static int ExecuteNonQuery(SqlConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();

            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            // Closes the caller's connection even if it was open before the call. A later command
            // on it is reopened by PrepareCommand.
            if (connection.State == ConnectionState.Open) connection.Close();

            cmd.Parameters.Clear();
            return val;
        }

        /// <summary>
        /// 执行SQL语句，不返回查询结果
        /// </summary>
        /// <param name="trans">事物对象</param>
        /// <param name="cmdType">命令类型(存储过程,SQL语句)</param>
        /// <param name="cmdText">T-SQL语句</param>
        /// <param name="commandParameters">参数</param>
        /// <returns>影响的行数</returns>
        public static int ExecuteNonQuery(SqlTransaction trans, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();

            // The transaction's connection stays open for the caller's later commands and commit.
            PrepareCommand(cmd, trans.Connection, trans, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();

            cmd.Parameters.Clear();

            return val;
        }

        /// <summary>
        /// 执行SQL语句，返回SqlDataReader对象
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="cmdType">命令类型(存储过程,SQL语句)</param>
        /// <param name="cmdText">T-SQL语句</param>
        /// <param name="commandParameters">参数</param>
        /// <returns>SqlDataReader对象</returns>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();

            // Not in a using block, because on success the returned reader owns the connection.
            SqlConnection conn = new SqlConnection(connectionString);

            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                // CloseConnection makes closing or disposing the reader close the connection, so
                // the caller must close the reader to release it.
                SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Parameters.Clear();
                return rdr;
            }
            catch
            {
                // On failure there is no reader to close the connection, so it is closed here;
                // throw then rethrows with the original stack.
                conn.Close();
                throw;
            }
        }
        /// <summary>
        /// 执行语句返回DataSet数据集
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        /// <param name="cmdType">存储过程或者TSQL语句</param>
        /// <param name="cmdText">语句内容</param>
        /// <param name="commandParameters">参数集合</param>
        /// <returns>返回数据数</returns>
        public static DataSet ExecuteDataSet(string connectionString, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            SqlConnection conn = new SqlConnection(connectionString);
            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                // Fill runs the command on the connection PrepareCommand already opened. Each
                // result set becomes a table named Table, Table1 and so on.
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);
                if (conn.State == ConnectionState.Open) conn.Close();
                cmd.Parameters.Clear();
                return ds;
            }
            catch
            {
                conn.Close();
                throw;
            }


        }
        /// <summary>
        /// 执行一条计算查询结果语句，返回查询结果（object）。
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        /// <param name="cmdType">命令类型(存储过程,SQL语句)</param>
        /// <param name="cmdText">T-SQL语句</param>
        /// <param name="commandParameters">参数</param>
        /// <returns>查询结果（object）</returns>
        public static object ExecuteScalar(string connectionString, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
                // Returns the first column of the first row: null when there are no rows, and
                // DBNull.Value when that value is SQL NULL.
                object val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                if (connection.State == ConnectionState.Open) connection.Close();
                return val;
            }
        }

        /// <summary>
        /// 执行一条计算查询结果语句，返回查询结果（object）。
        /// </summary>
        /// <param name="connection">数据库连接</param>
        /// <param name="cmdType">命令类型(存储过程,SQL语句)</param>
        /// <param name="cmdText">T-SQL语句</param>
        /// <param name="commandParameters">参数</param>
        /// <returns>查询结果（object）</returns>
        public static object ExecuteScalar(SqlConnection connection, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();

            PrepareCommand(cmd, connection, null, cmdType, cmdText, commandParameters);
            object val = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            // As with the SqlConnection overload of ExecuteNonQuery, the caller's connection is
            // closed afterwards.
            if (connection.State == ConnectionState.Open) connection.Close();
            return val;
        }

        /// <summary>
        /// 缓存参数数组
        /// </summary>
        /// <param name="cacheKey">参数缓存的键值</param>
        /// <param name="commandParameters">被缓存的参数列表</param>
        public static void CacheParameters(string cacheKey, params SqlParameter[] commandParameters)
        {
            // Stores the array itself rather than a copy, replacing any earlier array under the
            // same key.
            parmCache[cacheKey] = commandParameters;
        }

        /// <summary>
        /// 获取被缓存的参数
        /// </summary>
        /// <param name="cacheKey">用于查找参数的KEY值</param>
        /// <returns>参数数组</returns>
        public static SqlParameter[] GetCachedParameters(string cacheKey)
        {
            SqlParameter[] cachedParms = (SqlParameter[])parmCache[cacheKey];

            // The Hashtable gives null for an unknown key, so the caller gets null and must build
            // its own parameters.
            if (cachedParms == null) return null;

            SqlParameter[] clonedParms = new SqlParameter[cachedParms.Length];

            // Each parameter is cloned, so callers can set values and add the clones to a command
            // without touching the cached originals. The originals stay free of any command's
            // collection.
            for (int i = 0, j = cachedParms.Length; i < j; i++)
                clonedParms[i] = (SqlParameter)((ICloneable)cachedParms[i]).Clone();

            return clonedParms;
        }

        /// <summary>
        /// 准备执行一个命令
        /// </summary>
        /// <param name="cmd">sql命令</param>
        /// <param name="conn">Sql连接</param>
        /// <param name="trans">Sql事务</param>
        /// <param name="cmdType">命令类型例如 存储过程或者文本</param>
        /// <param name="cmdText">命令文本,例如:Select * from Products</param>
        /// <param name="cmdParms">执行命令的参数</param>
        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
            // Opens the connection only when it is not already open, so an open connection, such
            // as a transaction's, is used as it is.
            if (conn.State != ConnectionState.Open)
                conn.Open();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            // A null transaction leaves the command's Transaction unset; the non-transaction
            // overloads pass null.
            if (trans != null)
                cmd.Transaction = trans;

            cmd.CommandType = cmdType;

            // An explicit null array adds no parameters. Calling with no parameters at all passes
            // an empty params array, which also adds none.
            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }

        /// <summary>
        /// 得到表中最大的ID
        /// </summary>
        /// <param name="p_ConnectionString">连接字符串</param>
        /// <param name="p_TableName">表名</param>
        /// <param name="p_columnName">列名</param>
        /// <returns>最大ID</returns>
        public static int GetMaxID(string p_ConnectionString, string p_TableName, string p_columnName)
        {
            // Table and column names go straight into the SQL text. Example: table Orders and
            // column ID give "select max(ID) as maxID from Orders".
            string strsql = String.Format("select max({0}) as maxID from {1}", p_columnName, p_TableName);
            object obj = ExecuteScalar(p_ConnectionString, CommandType.Text, strsql);
            // MAX over an empty table yields SQL NULL, which arrives as DBNull.Value and is mapped
            // to 0.
            if (obj == DBNull.Value)
            {
                return 0;
            }
            else
            {
                // Convert.ToInt32 throws OverflowException for a maximum outside the int range,
                // such as a large bigint value.
                return Convert.ToInt32(obj);
            }
        }


    }
}
