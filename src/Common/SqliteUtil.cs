/*
 * Thin helpers over System.Data.SQLite for storing configuration text. A caller opens a connection
 * with ConnectToDatabase, uses it with CreateTable, FillTable or ReadInfo, and ends with
 * CloseDatabase; those three helpers neither open nor close the connection they are given. The two
 * file-level helpers take the name without its suffix and append ".db" themselves. Failures are
 * logged and reported through a false, empty or null result instead of exceptions.
 */
using System;
using System.Linq;
using System.Data.SQLite;


namespace Mouse_Firmware_Multiple_Update.Common
{
    public class SqliteUtil
    {
        /// <summary>
        /// 创建一个数据库文件
        /// </summary>
        /// <param name="sDataBaseName">数据库文件名称（不包含后缀）</param>
        /// <returns></returns>
        public static bool CreateNewDatabase(string sDataBaseName)
        {
            try
            {
                // 创建数据库文件
                SQLiteConnection.CreateFile(sDataBaseName + ".db");

                return true;

            }
            catch(Exception e)
            {
                LogUtil.Error("SqliteUtil", "CreateNewDatabase fail:" + e.Message);
                return false;
            }

        }


        /// <summary>
        /// 根据数据库名称，连接指定数据库文件
        /// 文件不存在则新建
        /// </summary>
        /// <param name="sDataBaseName">数据库文件名称</param>
        /// <param name="m_dbConnection">连接对象</param>
        /// <returns></returns>
        public static bool ConnectToDatabase(string sDataBaseName, out SQLiteConnection m_dbConnection)
        {
            try
            {
                // Example: sDataBaseName "config" opens config.db, resolved against the current
                // directory when the path is relative. With this connection string SQLite creates
                // a missing file, so a wrong path yields a new empty database rather than a
                // failure here.
                m_dbConnection = new SQLiteConnection("Data Source=" + sDataBaseName + ".db" + ";Version=3;");
                m_dbConnection.Open();

                return true;
            }
            catch (Exception e)
            {
                LogUtil.Error("SqliteUtil", "ConnectToDatabase fail:" + e.Message);
                // On failure the out parameter is null, so callers must check the result before
                // using it.
                m_dbConnection = null;
                return false;
            }

        }


        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        /// <param name="m_dbConnection">数据库连接对象</param>
        public static void CloseDatabase(SQLiteConnection m_dbConnection)
        {
            try
            {
                // A null connection throws inside the try and is only logged.
                m_dbConnection.Close();
            }
            catch (Exception e)
            {
                LogUtil.Error("SqliteUtil", "CloseDatabase fail:" + e.Message);
            }

        }


        /// <summary>
        /// 创建数据表
        /// </summary>
        /// <param name="m_dbConnection">数据库连接实例</param>
        /// <param name="sTableName">数据表名称</param>
        /// <param name="sColumnInfo">数据表包含的列名称以及类型</param>
        /// <returns></returns>
        public static bool CreateTable(SQLiteConnection m_dbConnection, string sTableName, string sColumnInfo)
        {
            try
            {
                // sColumnInfo is inserted as raw column definitions, for example "info TEXT".
                // Because of "if not exists", repeated calls do nothing once the table exists,
                // even if the columns differ.
                string sql = "create table if not exists " + sTableName + " (" + sColumnInfo + ")";
                using (SQLiteCommand command_table = new SQLiteCommand(sql, m_dbConnection))
                    command_table.ExecuteNonQuery();

                return true;
            }
            catch (Exception e)
            {
                LogUtil.Error("SqliteUtil", "CreateTable fail:" + e.Message);
                return false;
            }

        }


        /// <summary>
        /// 写入数据表语句封装
        /// </summary>
        /// <param name="m_dbConnection">数据库连接实例</param>
        /// <param name="sTableName">数据表名称</param>
        /// <param name="sColumnName">数据列名称</param>
        /// <param name="sInfoText">填充内容</param>
        public static void FillTable(SQLiteConnection m_dbConnection,string sTableName, string sColumnName, string sInfoText)
        {
            try
            {
                // Table and column names are concatenated into the SQL, while the value goes
                // through the @info parameter, with null stored as an empty string. Each call
                // inserts one more row.
                string sql = "insert into " + sTableName + " (" + sColumnName + ") values (@info)";
                using (SQLiteCommand command_fill = new SQLiteCommand(sql, m_dbConnection))
                {
                    command_fill.Parameters.AddWithValue("@info", sInfoText ?? "");

                    command_fill.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                LogUtil.Error("SqliteUtil", "FillTable fail:" + e.Message);
            }
        }


        /// <summary>
        /// 读取数据表语句封装
        /// </summary>
        /// <param name="m_dbConnection">数据库连接实例</param>
        /// <param name="sTableName">数据表名称</param>
        /// <param name="sColumnName">数据列名称</param>
        /// <returns>返回最后一行指定列的内容</returns>
        public static string ReadInfo(SQLiteConnection m_dbConnection, string sTableName, string sColumnName)
        {
            try
            {
                string sql = "select * from " + sTableName;
                // The reader and the command are disposed, so closing the connection releases the file.
                using (SQLiteCommand command_select = new SQLiteCommand(sql, m_dbConnection))
                using (SQLiteDataReader reader = command_select.ExecuteReader())
                {
                    String content = "";

                    // content is overwritten on every row, so the last row returned wins: rows "a"
                    // then "b" give "b". An empty table returns "". With no ORDER BY, SQLite
                    // decides the row order.
                    while (reader.Read())                                        //读取要查询表的每一行
                        content = reader[sColumnName].ToString();                   //返回第x行，'content'列 

                    return content;
                }
            }
            catch (Exception e)
            {
                LogUtil.Error("SqliteUtil", "ReadInfo fail:" + e.Message);
                // A missing table or column lands here, so "" also stands for a read error.
                return "";
            }
        }
    }
}
