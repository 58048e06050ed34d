/*
 * Value record for a plan: id, name, scene number, path and time, all kept as the strings given;
 * ToString returns Plan_Id.
 */
using UnityEngine;

public struct PlanData
{
    public string Plan_Id;
    public string Plan_Name;
    public string Scene_Number;
    public string Plan_Path;
    public string Plan_Time;

    public PlanData(string plan_id, string plan_name, string scene_number, string plan_path, string plan_time)
    {
        Plan_Id = plan_id;
        Plan_Name = plan_name;
        Scene_Number = scene_number;
        Plan_Path = plan_path;
        Plan_Time = plan_time;
    }

    public override string ToString()
    {
        return Plan_Id;
    }
}
