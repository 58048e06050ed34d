// Stand-in for the app's backend (app.tileplanner.example): the dispatch table of /front/?m=interface actions (field `a`), one handler method each, with the fields the log line shows.
using System;
using System.Collections.Generic;

namespace Server
{
    static partial class Actions
    {
        internal sealed class Entry
        {
            public readonly Func<ApiRequest, string> Handler;
            public readonly string[] LogFields;

            public Entry(Func<ApiRequest, string> handler, params string[] logFields)
            {
                Handler = handler;
                LogFields = logFields;
            }
        }

        // To add an action: write `static string Name(ApiRequest r)` in a partial file and list it here.
        internal static readonly Dictionary<string, Entry> Table = new Dictionary<string, Entry>(StringComparer.Ordinal)
        {
            ["version_ncheck"] = new Entry(VersionNcheck, "type"),
            ["xieyi"] = new Entry(Xieyi),
            ["nlogin"] = new Entry(Nlogin, "name", "type", "advid"),
            ["sceneuse"] = new Entry(SceneUse),
            ["imagecode"] = new Entry(ImageCode),
            ["sendcode"] = new Entry(SendCode, "codeid", "coutrycode", "tel", "name"),
            ["m_reg"] = new Entry(Register, "name", "type", "coutrycode", "tel", "VerificationId"),
            ["modify"] = new Entry(Modify, "name"),
            ["modifypassword"] = new Entry(ModifyPassword, "name", "VerificationId"),
            ["heartbeat"] = new Entry(Heartbeat, "name", "deviceid"),
            ["filelist"] = new Entry(FileList, "brandid", "username"),
            ["sceneclick"] = new Entry(SceneClick, "id", "name"),
            ["productclick"] = new Entry(ProductClick, "id", "name"),
            ["addcustomer"] = new Entry(AddCustomer, "username", "customername"),
            ["editcustomer"] = new Entry(EditCustomer, "id", "customername"),
            ["customerlist"] = new Entry(CustomerList, "username"),
            ["delcustomer"] = new Entry(DelCustomer, "id", "username"),
            ["orderadd"] = new Entry(OrderAdd, "username", "shipping", "total"),
            ["orderlist"] = new Entry(OrderList, "username", "state", "select"),
            ["orderinfo"] = new Entry(OrderInfo, "id"),
            ["orderdel"] = new Entry(OrderDel, "id", "username"),
            ["imagesearch"] = new Entry(ImageSearch, "brandid"),
            ["saveuserproduct"] = new Entry(SaveUserProduct, "name", "version", "size"),
            ["delproduct"] = new Entry(DelProduct, "id", "name", "version"),
            ["Get_Userfavorite"] = new Entry(GetUserFavorite, "username", "brandid"),
            ["Add_Userfavorite"] = new Entry(AddUserFavorite, "proid", "username", "brandid"),
            ["Del_Userfavorite"] = new Entry(DelUserFavorite, "id"),
            ["uploadvr"] = new Entry(UploadVR, "userid", "brandid", "scenenumber"),
            ["vrlist"] = new Entry(VRList, "username"),
            ["vronline"] = new Entry(VROnlineList, "username"),
            ["vr_reg"] = new Entry(VRRegister, "username", "name", "coutrycode", "tel"),
            ["vr_resend"] = new Entry(VRResend, "userid"),
            ["saveplanvr"] = new Entry(SavePlanVR, "userid", "scenename"),
        };
    }
}
