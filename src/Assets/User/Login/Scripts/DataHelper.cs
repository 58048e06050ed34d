/*
 * Keeps a SQLite file, PeiZhuan.db, under persistentDataPath, with three tables: the single
 * remembered login, cached user information for offline login, and a scene catalogue copied from
 * scene.xml. Each operation opens its own connection through OpenConnection and closes it
 * afterwards. OpenConnection creates missing tables the first time a path is seen, which
 * CreatedPath tracks. ExecuteNonQuery and ExecuteTable take the opener as a delegate plus
 * name/value parameter pairs. ExecuteTable turns every value into a string and returns a row-less
 * table on error. The public methods log failures with Debug.Log instead of throwing, returning
 * empty strings, empty tables or null.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Xml;
using Mono.Data.Sqlite;

/// <summary>
/// 全局数据库: 记住的账号, 用户登录信息(离线登录), 场景目录
/// </summary>
public static class DataHelper
{
    #region 数据库连接

    //记住的账号表(只有一行)
    private const string LoginUserTable = "login_user";
    //用户信息表
    private const string UserInformationTable = "user_information";
    //场景目录表
    private const string SceneTable = "scene_list";

    //场景目录的字段, 与scene.xml的属性同名
    private static string[] SceneColumns = new string[]
    {
        "id", "scene_number", "scene_image", "scene_path", "scene_istour", "scene_text", "scene_area", "scene_vip",
        "scene_layout", "scene_version", "scene_url", "scene_space", "scene_style", "scene_cate", "scene_isvr",
        "scene_role", "scene_time", "scene_clicksum", "scene_type", "scene_stylename"
    };

    //已经建过表的数据库文件
    private static string CreatedPath = string.Empty;

    /// <summary>
    /// 数据库文件路径
    /// </summary>
    private static string DataBasePath
    {
        get { return Application.persistentDataPath + "/PeiZhuan.db"; }
    }

    /// <summary>
    /// 打开数据库连接, 表不存在时先建表
    /// </summary>
    private static SqliteConnection OpenConnection()
    {
        string path = DataBasePath;
        SqliteConnection Connection = new SqliteConnection("URI=file:" + path);
        Connection.Open();
        // CreatedPath stores the path whose tables were created, so the CREATE statements run once
        // per path in a process. A different persistentDataPath creates them again.
        if (CreatedPath != path)
        {
            // If creation fails, the connection is disposed and the exception rethrown.
            // CreatedPath stays unchanged, so the next open tries again.
            try { CreateTables(Connection); } catch { Connection.Dispose(); throw; } //建表失败也要关掉连接
            CreatedPath = path;
        }
        return Connection;
    }

    /// <summary>
    /// 建表(已存在的表不变)
    /// </summary>
    private static void CreateTables(SqliteConnection Connection)
    {
        StringBuilder Sql = new StringBuilder();
        Sql.Append("CREATE TABLE IF NOT EXISTS " + LoginUserTable + " (user_name TEXT, user_password TEXT);");
        Sql.Append("CREATE TABLE IF NOT EXISTS " + UserInformationTable + " (user_name TEXT PRIMARY KEY, user_password TEXT, "
            + "user_brand TEXT, user_brandname TEXT, user_permissions TEXT, user_expiration TEXT, user_role TEXT, user_offlinenum TEXT);");
        // This yields "id TEXT, scene_number TEXT, ... scene_stylename TEXT", so every catalogue
        // column holds text.
        Sql.Append("CREATE TABLE IF NOT EXISTS " + SceneTable + " (" + string.Join(" TEXT, ", SceneColumns) + " TEXT);");
        using (SqliteCommand Command = Connection.CreateCommand())
        {
            Command.CommandText = Sql.ToString();
            Command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// 执行语句, Parameters为参数名和值依次排列; Open打开要用的数据库(用户数据库也用它)
    /// </summary>
    internal static int ExecuteNonQuery(Func<SqliteConnection> Open, string Sql, params object[] Parameters)
    {
        // The connection is opened inside using, so it is closed as soon as this one statement
        // finishes.
        using (SqliteConnection Connection = Open())
        using (SqliteCommand Command = Connection.CreateCommand())
        {
            Command.CommandText = Sql;
            AddParameters(Command, Parameters);
            return Command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// 查询成表, 各列都是字符串; 出错时返回只有列名的空表
    /// </summary>
    internal static DataTable ExecuteTable(Func<SqliteConnection> Open, string[] Columns, string Sql, params object[] Parameters)
    {
        try
        {
            using (SqliteConnection Connection = Open())
            using (SqliteCommand Command = Connection.CreateCommand())
            {
                Command.CommandText = Sql;
                AddParameters(Command, Parameters);
                using (SqliteDataReader Reader = Command.ExecuteReader())
                {
                    return ReadTable(Reader);
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("数据库: " + e.Message);
            // On error the table has the requested columns but no rows, so Rows.Count is 0.
            // Callers that pass new string[0] get a table with no columns either.
            DataTable Empty = new DataTable();
            foreach (string Column in Columns)
            {
                Empty.Columns.Add(Column, typeof(string));
            }
            return Empty;
        }
    }

    private static void AddParameters(SqliteCommand Command, object[] Parameters)
    {
        // Arguments are read as name, value pairs. A trailing name without a value is ignored, so
        // ("@a","x","@b") adds only @a.
        for (int i = 0; i + 1 < Parameters.Length; i += 2)
        {
            Command.Parameters.Add(new SqliteParameter((string)Parameters[i], Parameters[i + 1]));
        }
    }

    private static DataTable ReadTable(SqliteDataReader Reader)
    {
        DataTable Table = new DataTable();
        for (int i = 0; i < Reader.FieldCount; i++)
        {
            Table.Columns.Add(Reader.GetName(i), typeof(string));
        }
        while (Reader.Read())
        {
            DataRow Row = Table.NewRow();
            for (int i = 0; i < Reader.FieldCount; i++)
            {
                // NULL becomes an empty string. Other values are converted with the invariant
                // culture, so a REAL 1.5 always reads as "1.5".
                Row[i] = Reader.IsDBNull(i) ? string.Empty : Convert.ToString(Reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
            }
            Table.Rows.Add(Row);
        }
        return Table;
    }

    private static string ToText(object Value)
    {
        return Value == null || Value is DBNull ? string.Empty : Value.ToString();
    }

    /// <summary>
    /// LIKE的通配符转义(用 \ 转义)
    /// </summary>
    private static string EscapeLike(string Text)
    {
        // The backslash is escaped first, so the backslashes added before % and _ are not doubled.
        // a_b% becomes a\_b\%, which matches literally with ESCAPE '\'.
        return (Text != null ? Text : string.Empty).Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
    }

    #endregion

    #region 建库

    /// <summary>
    /// 创建或打开全局数据库, 缺少的表自动建立
    /// </summary>
    public static void CreateAllSceneDataBase()
    {
        try
        {
            // Clearing CreatedPath forces the CREATE TABLE statements to run on this open. The
            // empty using only opens and closes the file.
            CreatedPath = string.Empty;
            using (SqliteConnection Connection = OpenConnection())
            {
            }
        }
        catch (Exception e)
        {
            Debug.Log("创建数据库失败: " + e.Message);
        }
    }

    #endregion

    #region 记住的账号

    /// <summary>
    /// 获取记住的账号, [0]账号 [1]DES加密的密码; 没有时都为空
    /// </summary>
    public static string[] GetLoginUser()
    {
        string[] User = new string[] { string.Empty, string.Empty };
        try
        {
            DataTable Table = ExecuteTable(OpenConnection, new string[0], "SELECT user_name, user_password FROM " + LoginUserTable + " LIMIT 1");
            if (Table.Rows.Count > 0)
            {
                // A NULL cell reads as an empty string here, because ReadTable stores NULL as
                // empty.
                User[0] = Table.Rows[0]["user_name"].ToString();
                User[1] = Table.Rows[0]["user_password"].ToString();
            }
        }
        catch (Exception e)
        {
            Debug.Log("读取记住的账号失败: " + e.Message);
        }
        return User;
    }

    /// <summary>
    /// 记住账号和DES加密的密码; 都为空时不再记住
    /// </summary>
    public static void SetLoginUser(string UserName, string Password)
    {
        try
        {
            using (SqliteConnection Connection = OpenConnection())
            {
                // The delete and the insert share a transaction. A failure before Commit leaves
                // the previously remembered account in place.
                using (var Transaction = Connection.BeginTransaction())
                using (SqliteCommand Command = Connection.CreateCommand())
                {
                    Command.Transaction = Transaction;
                    Command.CommandText = "DELETE FROM " + LoginUserTable;
                    Command.ExecuteNonQuery();
                    // When both values are null or empty, only the delete runs, which stops
                    // remembering the account.
                    if (!string.IsNullOrEmpty(UserName) || !string.IsNullOrEmpty(Password))
                    {
                        Command.CommandText = "INSERT INTO " + LoginUserTable + " (user_name, user_password) VALUES (@name, @password)";
                        Command.Parameters.Add(new SqliteParameter("@name", UserName != null ? UserName : string.Empty));
                        Command.Parameters.Add(new SqliteParameter("@password", Password != null ? Password : string.Empty));
                        Command.ExecuteNonQuery();
                    }
                    Transaction.Commit();
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("保存记住的账号失败: " + e.Message);
        }
    }

    #endregion

    #region 用户信息(离线登录)

    /// <summary>
    /// 获取用户上次联网登录的信息; 没有记录时返回null
    /// [0]md5密码 [1]部门ID [2]部门名称 [3]权限 [4]过期时间 [5]角色 [6]离线登录次数
    /// </summary>
    public static string[] GetUserInformation(string UserName)
    {
        try
        {
            DataTable Table = ExecuteTable(OpenConnection, new string[0],
                "SELECT user_password, user_brand, user_brandname, user_permissions, user_expiration, user_role, user_offlinenum FROM "
                + UserInformationTable + " WHERE user_name = @name", "@name", UserName != null ? UserName : string.Empty);
            if (Table.Rows.Count == 0)
            {
                return null;
            }
            string[] Information = new string[7];
            for (int i = 0; i < Information.Length; i++)
            {
                // Indices follow the SELECT's column order, so [0] is user_password and [6] is
                // user_offlinenum.
                Information[i] = Table.Rows[0][i].ToString();
            }
            // An empty count reads as "0", so callers can parse it as a number.
            if (Information[6] == string.Empty)
            {
                Information[6] = "0";
            }
            return Information;
        }
        catch (Exception e)
        {
            Debug.Log("读取用户信息失败: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// 保存联网登录的用户信息(已有则覆盖)
    /// </summary>
    public static void SetUserInformation(string UserName, string Password, string Brand, string Brand_Name, string Permissions, string ExpirationTime, string Role, string OfflineNum)
    {
        try
        {
            // user_name is the primary key, so INSERT OR REPLACE overwrites any earlier row for
            // the same user.
            ExecuteNonQuery(OpenConnection, "INSERT OR REPLACE INTO " + UserInformationTable
                + " (user_name, user_password, user_brand, user_brandname, user_permissions, user_expiration, user_role, user_offlinenum)"
                + " VALUES (@name, @password, @brand, @brandname, @permissions, @expiration, @role, @offlinenum)",
                "@name", UserName != null ? UserName : string.Empty, "@password", Password, "@brand", Brand, "@brandname", Brand_Name,
                "@permissions", Permissions, "@expiration", ExpirationTime, "@role", Role, "@offlinenum", OfflineNum);
        }
        catch (Exception e)
        {
            Debug.Log("保存用户信息失败: " + e.Message);
        }
    }

    /// <summary>
    /// 更新离线登录次数
    /// </summary>
    public static void SetOfflineNum(string UserName, string OfflineNum)
    {
        try
        {
            // If the user was never saved by SetUserInformation, no row matches and nothing
            // changes.
            ExecuteNonQuery(OpenConnection, "UPDATE " + UserInformationTable + " SET user_offlinenum = @offlinenum WHERE user_name = @name",
                "@offlinenum", OfflineNum, "@name", UserName != null ? UserName : string.Empty);
        }
        catch (Exception e)
        {
            Debug.Log("保存离线登录次数失败: " + e.Message);
        }
    }

    #endregion

    #region 场景目录

    /// <summary>
    /// 用下载的scene.xml的行替换场景目录; 每个属性存入同名字段, 使用次数优先取GlobalClass.SceneClicks
    /// </summary>
    public static void SaveScenes(XmlNodeList Rows)
    {
        try
        {
            using (SqliteConnection Connection = OpenConnection())
            {
                using (var Transaction = Connection.BeginTransaction())
                using (SqliteCommand Command = Connection.CreateCommand())
                {
                    Command.Transaction = Transaction;
                    Command.CommandText = "DELETE FROM " + SceneTable;
                    Command.ExecuteNonQuery();

                    // This builds "INSERT INTO scene_list (id, scene_number, ...) VALUES (@id,
                    // @scene_number, ...)", with one parameter per column.
                    Command.CommandText = "INSERT INTO " + SceneTable + " (" + string.Join(", ", SceneColumns)
                        + ") VALUES (@" + string.Join(", @", SceneColumns) + ")";
                    Hashtable Clicks = GlobalClass.SceneClicks;
                    foreach (XmlNode Node in Rows)
                    {
                        // Text, comment and other non-element nodes are skipped.
                        XmlElement Row = Node as XmlElement;
                        if (Row == null)
                        {
                            continue;
                        }
                        // The same command is reused for every row, so the previous row's
                        // parameters are removed first.
                        Command.Parameters.Clear();
                        foreach (string Column in SceneColumns)
                        {
                            string Value = Row.HasAttribute(Column) ? Row.GetAttribute(Column) : DefaultSceneValue(Column);
                            Command.Parameters.Add(new SqliteParameter("@" + Column, Value));
                        }
                        string Id = Row.GetAttribute("id");
                        // A count in GlobalClass.SceneClicks, keyed by the id attribute, overrides
                        // scene_clicksum from the XML.
                        if (Clicks != null && Clicks.ContainsKey(Id) && Clicks[Id] != null)
                        {
                            Command.Parameters["@scene_clicksum"].Value = Clicks[Id].ToString();
                        }
                        Command.ExecuteNonQuery();
                    }
                    // The delete and all inserts commit together. An exception before this point
                    // leaves the old catalogue in place.
                    Transaction.Commit();
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("保存场景目录失败: " + e.Message);
        }
    }

    //xml里缺少的字段: 数字和标记为"0", 其余为空
    private static string DefaultSceneValue(string Column)
    {
        switch (Column)
        {
            case "scene_layout":
            case "scene_clicksum":
            case "scene_vip":
            case "scene_isvr":
            case "scene_istour":
            case "scene_role":
                return "0";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// 场景使用次数(离线时代替服务器的统计), 列id, scene_clicksum; 出错返回null
    /// </summary>
    public static DataTable GetSceneClick()
    {
        try
        {
            using (SqliteConnection Connection = OpenConnection())
            using (SqliteCommand Command = Connection.CreateCommand())
            {
                //每个id只取一行
                Command.CommandText = "SELECT id, scene_clicksum FROM " + SceneTable + " WHERE id IS NOT NULL GROUP BY id";
                using (SqliteDataReader Reader = Command.ExecuteReader())
                {
                    return ReadTable(Reader);
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("读取场景使用次数失败: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// 场景的风格和类型, [0]风格名 [1]类型; 找不到时都为空
    /// </summary>
    public static string[] GetSceneStyleAndType(string SceneNumber)
    {
        string[] Result = new string[] { string.Empty, string.Empty };
        // On error the table has no rows, so both results stay empty strings.
        DataTable Table = ExecuteTable(OpenConnection, new string[0], "SELECT scene_stylename, scene_type FROM " + SceneTable
            + " WHERE scene_number = @number LIMIT 1", "@number", SceneNumber != null ? SceneNumber : string.Empty);
        if (Table.Rows.Count > 0)
        {
            Result[0] = ToText(Table.Rows[0]["scene_stylename"]);
            Result[1] = ToText(Table.Rows[0]["scene_type"]);
        }
        return Result;
    }

    /// <summary>
    /// 按场景编号查找场景
    /// </summary>
    public static DataTable SelectSceneBySceneNumber(string SceneNumber)
    {
        return ExecuteTable(OpenConnection, SceneColumns, "SELECT * FROM " + SceneTable + " WHERE scene_number = @number",
            "@number", SceneNumber != null ? SceneNumber : string.Empty);
    }

    /// <summary>
    /// 按场景ID查找场景
    /// </summary>
    public static DataTable SelectSceneBySceneId(string Id)
    {
        return ExecuteTable(OpenConnection, SceneColumns, "SELECT * FROM " + SceneTable + " WHERE id = @id", "@id", Id != null ? Id : string.Empty);
    }

    /// <summary>
    /// 按筛选条件查找场景, "all"表示不限
    /// </summary>
    /// <param name="FunctionSpace">功能空间(户型类型), 对应scene_space</param>
    /// <param name="SpaceStyle">风格, 对应scene_style</param>
    /// <param name="ProductCate">产品类别, 对应scene_cate; 楼盘时为"城市-楼盘", "城市-"或"-楼盘"</param>
    /// <param name="IsVR">只要VR场景</param>
    /// <param name="Sort">排序: New最新, Hot最热(使用次数)</param>
    /// <param name="SearchRole">0场景, 1户型和楼盘; 对应scene_role</param>
    /// <param name="VIPShow">false时只要免费场景</param>
    public static DataTable SelectSceneByTypeAndStyle(string FunctionSpace, string SpaceStyle, string ProductCate, bool IsVR, string Sort, string SearchRole, bool VIPShow)
    {
        // "WHERE 1 = 1" lets every filter be appended the same way, as " AND ...".
        StringBuilder Sql = new StringBuilder("SELECT * FROM " + SceneTable + " WHERE 1 = 1");
        ArrayList Parameters = new ArrayList();
        if (!IsAll(SearchRole))
        {
            Sql.Append(" AND scene_role = @role");
            Parameters.Add("@role");
            Parameters.Add(SearchRole);
        }
        if (!IsAll(FunctionSpace))
        {
            Sql.Append(" AND " + ListMatch("scene_space", "@space", FunctionSpace, Parameters));
        }
        if (!IsAll(SpaceStyle))
        {
            Sql.Append(" AND " + ListMatch("scene_style", "@style", SpaceStyle, Parameters));
        }
        if (!IsAll(ProductCate))
        {
            Sql.Append(" AND " + ListMatch("scene_cate", "@cate", ProductCate, Parameters));
        }
        if (IsVR)
        {
            // The flags are compared as the text '1' and '0'. This matches DefaultSceneValue,
            // which stores "0" when the XML lacks an attribute.
            Sql.Append(" AND scene_isvr = '1'");
        }
        if (!VIPShow)
        {
            Sql.Append(" AND scene_vip = '0'");
        }
        Sql.Append(SortOrder(Sort));
        return ExecuteTable(OpenConnection, SceneColumns, Sql.ToString(), Parameters.ToArray());
    }

    /// <summary>
    /// 按关键词查找场景(编号, 说明, 类型, 风格名)
    /// </summary>
    public static DataTable SelectSceneByText(string Text, string Sort, string SearchRole)
    {
        StringBuilder Sql = new StringBuilder("SELECT * FROM " + SceneTable + " WHERE 1 = 1");
        ArrayList Parameters = new ArrayList();
        if (!IsAll(SearchRole))
        {
            Sql.Append(" AND scene_role = @role");
            Parameters.Add("@role");
            Parameters.Add(SearchRole);
        }
        Sql.Append(" AND (IFNULL(scene_number, '') LIKE @text ESCAPE '\\' OR IFNULL(scene_text, '') LIKE @text ESCAPE '\\'"
            + " OR IFNULL(scene_type, '') LIKE @text ESCAPE '\\' OR IFNULL(scene_stylename, '') LIKE @text ESCAPE '\\')");
        Parameters.Add("@text");
        // The text is trimmed, escaped and wrapped in %, so a_b searches for %a\_b% and matches
        // anywhere in the four columns.
        Parameters.Add("%" + EscapeLike((Text != null ? Text : string.Empty).Trim()) + "%");
        Sql.Append(SortOrder(Sort));
        return ExecuteTable(OpenConnection, SceneColumns, Sql.ToString(), Parameters.ToArray());
    }

    private static bool IsAll(string Value)
    {
        // A null, empty or "all" value means no filter on that column.
        return string.IsNullOrEmpty(Value) || Value == "all";
    }

    /// <summary>
    /// 字段可以是一个ID, 也可以是逗号分隔的多个ID; "城市-"按开头匹配, "-楼盘"按结尾匹配
    /// </summary>
    private static string ListMatch(string Column, string Name, string Value, ArrayList Parameters)
    {
        Parameters.Add(Name);
        Parameters.Add(EscapeLike(Value));
        // Length > 1 sends a lone "-" to exact item matching.
        if (Value.Length > 1 && Value.EndsWith("-"))
        {
            // A value "A-" is matched against the column with a comma in front. This is true when
            // any comma-separated item starts with "A-", as in "5,A-x".
            return "(',' || IFNULL(" + Column + ", '')) LIKE '%,' || " + Name + " || '%' ESCAPE '\\'";
        }
        if (Value.Length > 1 && Value.StartsWith("-"))
        {
            // A value "-B" is matched against the column with a comma behind. This is true when
            // any item ends with "-B", as in "x-B,7".
            return "(IFNULL(" + Column + ", '') || ',') LIKE '%' || " + Name + " || ',%' ESCAPE '\\'";
        }
        // Both ends get commas, so only whole items match: ",1,13," LIKE "%,13,%" is true, while
        // the value 3 does not match 13.
        return "(',' || IFNULL(" + Column + ", '') || ',') LIKE '%,' || " + Name + " || ',%' ESCAPE '\\'";
    }

    /// <summary>
    /// 排序: New(默认)最新在前, Old最早在前, Hot/Click/Popular按使用次数从多到少
    /// </summary>
    private static string SortOrder(string Sort)
    {
        // Keys are lower-cased and tested with Contains, so "Hot", "HotList" and the Chinese
        // keywords all sort by use count.
        string Key = (Sort != null ? Sort : string.Empty).ToLowerInvariant();
        // Casting to REAL orders numeric timestamps by value. The raw text and the numeric id then
        // break ties.
        string ByTime = "CAST(scene_time AS REAL) DESC, scene_time DESC, CAST(id AS INTEGER) DESC";
        if (Key.Contains("hot") || Key.Contains("click") || Key.Contains("popular") || Key.Contains("use")
            || Key.Contains("热") || Key.Contains("人气"))
        {
            return " ORDER BY CAST(scene_clicksum AS INTEGER) DESC, " + ByTime;
        }
        if (Key == "old")
        {
            return " ORDER BY CAST(scene_time AS REAL) ASC, scene_time ASC, CAST(id AS INTEGER) ASC";
        }
        // Any other key, including empty or "new", sorts newest first.
        return " ORDER BY " + ByTime;
    }

    #endregion
}
