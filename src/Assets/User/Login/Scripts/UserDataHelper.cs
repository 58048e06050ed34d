/*
 * Holds the logged-in user's profile in static fields and stores that user's plans and chosen DIY
 * models in a SQLite file under the user folder. Every query opens a fresh connection through
 * OpenConnection. The first time a given database path is seen, OpenConnection creates both tables
 * and remembers the path in CreatedPath. Writes catch exceptions, log them and return false, and
 * counts return 0 on failure. Values are passed as SQL parameters, with null names and types
 * turned into empty strings.
 */
using UnityEngine;
using System;
using System.Data;
using Mono.Data.Sqlite;

/// <summary>
/// 登录用户的信息, 以及用户自己的数据库(方案, DIY模型)
/// </summary>
public static class UserDataHelper
{
    #region 登录用户信息

    //登录账号
    public static string User_Name = string.Empty;
    //部门ID(品牌)
    public static string Brand = string.Empty;
    //部门名称
    public static string Brand_Name = string.Empty;
    //权限, 按位置的0/1标记: [0]方案 [1]自定义产品 [2]DIY模型 [3]保存VR [4..5]离线登录次数
    public static string Permissions = string.Empty;
    //角色, 5免费用户
    public static string Role = string.Empty;
    //登录方式, 1联网 0离线
    public static string Loginway = string.Empty;
    //真实姓名
    public static string PeopleName = string.Empty;
    //联系电话
    public static string PhoneNumber = string.Empty;
    //性别
    public static string Sex = string.Empty;
    //过期时间
    public static DateTime ExpirationTime;

    #endregion

    #region 数据库连接

    //方案表
    private const string PlanTable = "user_plan";
    //DIY模型表
    private const string ModeTable = "user_mode";

    //已经建过表的数据库文件
    private static string CreatedPath = string.Empty;

    /// <summary>
    /// 用户数据库路径(每个用户一个)
    /// </summary>
    private static string DataBasePath
    {
        // The path follows GlobalClass.GetUser_FilePath, so it changes when the user folder
        // changes. OpenConnection compares it with CreatedPath.
        get { return GlobalClass.GetUser_FilePath() + "/User.db"; }
    }

    /// <summary>
    /// 打开当前用户的数据库, 表不存在时先建表
    /// </summary>
    private static SqliteConnection OpenConnection()
    {
        string path = DataBasePath;
        // The returned connection is open and owned by the caller, which must dispose of it.
        SqliteConnection Connection = new SqliteConnection("URI=file:" + path);
        Connection.Open();
        // Table creation runs once per path. When a different user's database is opened, the path
        // no longer matches and the tables are created there too.
        if (CreatedPath != path)
        {
            using (SqliteCommand Command = Connection.CreateCommand())
            {
                Command.CommandText = "CREATE TABLE IF NOT EXISTS " + PlanTable
                    + " (id INTEGER PRIMARY KEY AUTOINCREMENT, plan_name TEXT, scene_number TEXT, plan_time TEXT);"
                    + "CREATE TABLE IF NOT EXISTS " + ModeTable + " (mode_name TEXT PRIMARY KEY, mode_type TEXT);";
                Command.ExecuteNonQuery();
            }
            // This is set only after the statements succeed, so a failure retries creation on the
            // next open.
            CreatedPath = path;
        }
        return Connection;
    }

    #endregion

    #region 建库

    /// <summary>
    /// 创建或打开当前用户的数据库(联网登录后)
    /// </summary>
    public static void CreatUserSceneDataBase()
    {
        try
        {
            // Clearing the remembered path forces the CREATE statements to run again, even for a
            // path seen before.
            CreatedPath = string.Empty;
            // The connection is opened only to create the file and tables, and is closed at once.
            using (SqliteConnection Connection = OpenConnection())
            {
            }
        }
        catch (Exception e)
        {
            Debug.Log("创建用户数据库失败: " + e.Message);
        }
    }

    #endregion

    #region 方案

    /// <summary>
    /// 保存方案记录(同名方案先删除)
    /// </summary>
    /// <param name="PlanName">方案名, 也是方案文件夹名</param>
    /// <param name="SceneNumber">场景编号</param>
    /// <param name="PlanTime">保存时间 yyyy-MM-dd hh:mm</param>
    public static bool InsertPlan(string PlanName, string SceneNumber, string PlanTime)
    {
        try
        {
            // Deleting first makes the plan name act as a unique key. Saving "A" twice leaves one
            // row with a new, higher id, so that plan sorts first in GetPlan.
            DataHelper.ExecuteNonQuery(OpenConnection, "DELETE FROM " + PlanTable + " WHERE plan_name = @name;"
                + "INSERT INTO " + PlanTable + " (plan_name, scene_number, plan_time) VALUES (@name, @number, @time)",
                "@name", PlanName != null ? PlanName : string.Empty, "@number", SceneNumber, "@time", PlanTime);
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("保存方案失败: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// 按方案名删除方案记录
    /// </summary>
    public static bool DeletePlan(string PlanName)
    {
        try
        {
            DataHelper.ExecuteNonQuery(OpenConnection, "DELETE FROM " + PlanTable + " WHERE plan_name = @name", "@name", PlanName != null ? PlanName : string.Empty);
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("删除方案失败: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// 全部方案, 最新的在前: id, plan_name, scene_number, plan_time
    /// </summary>
    public static DataTable GetPlan()
    {
        // Ids from AUTOINCREMENT only grow, so ORDER BY id DESC lists the most recently inserted
        // plans first.
        return DataHelper.ExecuteTable(OpenConnection, new string[] { "id", "plan_name", "scene_number", "plan_time" },
            "SELECT id, plan_name, scene_number, plan_time FROM " + PlanTable + " ORDER BY id DESC");
    }

    #endregion

    #region DIY模型

    /// <summary>
    /// 某类型已选的模型数
    /// </summary>
    /// <param name="Type">Convention, Irregular, Combination-huapian, Combination-zjbdx, Pinhua</param>
    public static int GetModeSumByType(string Type)
    {
        try
        {
            using (SqliteConnection Connection = OpenConnection())
            using (SqliteCommand Command = Connection.CreateCommand())
            {
                Command.CommandText = "SELECT COUNT(*) FROM " + ModeTable + " WHERE mode_type = @type";
                Command.Parameters.Add(new SqliteParameter("@type", Type != null ? Type : string.Empty));
                // ExecuteScalar returns COUNT(*) as a 64-bit value, and Convert narrows it to int.
                return Convert.ToInt32(Command.ExecuteScalar());
            }
        }
        catch (Exception e)
        {
            Debug.Log("读取模型数失败: " + e.Message);
            // Returns 0 on any failure, which a caller cannot tell apart from a type with no
            // models.
            return 0;
        }
    }

    /// <summary>
    /// 某类型已选的模型, 按添加顺序: mode_name, mode_type
    /// </summary>
    public static DataTable SelectModeByType(string Type)
    {
        return DataHelper.ExecuteTable(OpenConnection, new string[] { "mode_name", "mode_type" },
            "SELECT mode_name, mode_type FROM " + ModeTable + " WHERE mode_type = @type ORDER BY rowid", "@type", Type != null ? Type : string.Empty);
    }

    /// <summary>
    /// 添加模型; 已存在同名模型时返回false
    /// </summary>
    public static bool InsertMode(string ModeName, string ModeType)
    {
        try
        {
            // INSERT OR IGNORE skips a duplicate mode_name without raising an error. The returned
            // count is then 0, so the method reports false when the name already existed.
            return DataHelper.ExecuteNonQuery(OpenConnection, "INSERT OR IGNORE INTO " + ModeTable + " (mode_name, mode_type) VALUES (@name, @type)",
                "@name", ModeName != null ? ModeName : string.Empty, "@type", ModeType) > 0;
        }
        catch (Exception e)
        {
            Debug.Log("添加模型失败: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// 按名称删除模型(删除后不再存在即成功)
    /// </summary>
    public static bool DeleteModeByName(string ModeName)
    {
        try
        {
            // Returns true whether or not a row matched, because either way the name is absent
            // afterwards.
            DataHelper.ExecuteNonQuery(OpenConnection, "DELETE FROM " + ModeTable + " WHERE mode_name = @name", "@name", ModeName != null ? ModeName : string.Empty);
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("删除模型失败: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// 是否已选该名称的模型
    /// </summary>
    public static bool ExistsModeByName(string ModeName)
    {
        try
        {
            using (SqliteConnection Connection = OpenConnection())
            using (SqliteCommand Command = Connection.CreateCommand())
            {
                Command.CommandText = "SELECT COUNT(*) FROM " + ModeTable + " WHERE mode_name = @name";
                Command.Parameters.Add(new SqliteParameter("@name", ModeName != null ? ModeName : string.Empty));
                // mode_name is the primary key, so the count is 0 or 1.
                return Convert.ToInt32(Command.ExecuteScalar()) > 0;
            }
        }
        catch (Exception e)
        {
            Debug.Log("查询模型失败: " + e.Message);
            return false;
        }
    }

    #endregion
}
