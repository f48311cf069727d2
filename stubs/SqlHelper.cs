// 替身（stand-in）：公司内部的 MS.DataAccess 数据访问库。
// 本机没有 SQL Server，这里把 DAL 给出的 SQL 放到 SQLite 文件上执行（Mono.Data.Sqlite），
// 只翻译 DAL 和 App_Data/schema.sql 用到而 SQLite 没有的 T-SQL 写法。
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace MS.DataAccess
{
    public static class SqlHelper
    {
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString; }
        }

        /// <summary>
        /// commandType is ignored by every method here, so commandText always runs as SQL text;
        /// with SqlCommand, CommandType.StoredProcedure would run it as a procedure name.
        /// </summary>
        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqliteConnection conn = Open(connectionString))
            using (SqliteCommand cmd = NewCommand(conn, commandText, commandParameters))
            {
                DataSet ds = new DataSet();
                new SqliteDataAdapter(cmd).Fill(ds);
                return ds;
            }
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqliteConnection conn = Open(connectionString))
            using (SqliteCommand cmd = NewCommand(conn, commandText, commandParameters))
            {
                return cmd.ExecuteScalar();
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqliteConnection conn = Open(connectionString))
            using (SqliteCommand cmd = NewCommand(conn, commandText, commandParameters))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        // 数据库文件不存在时，用同一目录下的 schema.sql 建表
        private static SqliteConnection Open(string connectionString)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder(connectionString);
            string file = builder.DataSource.Replace("|DataDirectory|", AppDomain.CurrentDomain.GetData("DataDirectory") + "/");
            bool isNew = !File.Exists(file);
            builder.DataSource = file;
            SqliteConnection conn = new SqliteConnection(builder.ConnectionString);
            conn.Open();
            if (isNew)
            {
                using (SqliteCommand cmd = NewCommand(conn, File.ReadAllText(Path.Combine(Path.GetDirectoryName(file), "schema.sql"))))
                {
                    cmd.ExecuteNonQuery();
                }
            }
            return conn;
        }

        private static SqliteCommand NewCommand(SqliteConnection conn, string commandText, params SqlParameter[] commandParameters)
        {
            SqliteCommand cmd = new SqliteCommand(Translate(commandText), conn);
            foreach (SqlParameter p in commandParameters)
            {
                cmd.Parameters.AddWithValue(p.ParameterName, p.Value);
            }
            return cmd;
        }

        /// <summary>
        /// Only these exact spellings are rewritten; any other T-SQL reaches SQLite unchanged,
        /// whereas SQL Server would accept it as written.
        /// </summary>
        private static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\)\s*select @@IDENTITY", "); select last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"STUFF\(\s*\(SELECT distinct RTRIM\(', ' \+ (\w+)\)\s*FROM (.*?) FOR XML PATH\(''\)\s*\), 1, 2, ''\)",
                "(SELECT group_concat($1, ', ') FROM (SELECT distinct RTRIM($1) AS $1 FROM $2))", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            sql = Regex.Replace(sql, @"CONVERT\(nvarchar\(20\),GETDATE\(\),120\)", "strftime('%Y-%m-%d %H:%M:%S','now','localtime')", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bint IDENTITY\(1,1\)", "INTEGER", RegexOptions.IgnoreCase);
        }
    }
}
