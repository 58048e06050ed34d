// Stand-in for the app's backend (app.tileplanner.example): each user's customers (consignees) in state/customers.xml:
// addcustomer, editcustomer, customerlist, delcustomer.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Server
{
    static partial class Actions
    {
        const string CustomersFile = "customers.xml";

        static XmlDocument LoadCustomers(ApiRequest r) => r.State.Load(CustomersFile, "customers");

        /// <summary>addcustomer(username, customername, customerphone, customeraddress): a new customer of the user; "1".</summary>
        static string AddCustomer(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
            if (acc == null) return Reply.Error("账号不存在");
            string name = r.Field("customername").Trim(), phone = r.Field("customerphone").Trim(), address = r.Field("customeraddress").Trim();
            if (name.Length == 0 || phone.Length == 0 || address.Length == 0) return Reply.Error("请填写完整信息");

            string user = acc.GetAttribute("name");
            var doc = LoadCustomers(r);
            foreach (var c in StateStore.Elements(doc.DocumentElement))
                if (c.GetAttribute("username") == user && c.GetAttribute("name") == name && c.GetAttribute("phone") == phone && c.GetAttribute("address") == address)
                    return Reply.Error("该客户已在客户列表中");

            int.TryParse(doc.DocumentElement.GetAttribute("next"), out int id);
            if (id < 1) id = 1;
            doc.DocumentElement.SetAttribute("next", (id + 1).ToString());
            StateStore.Add(doc, "customer", "id", id.ToString(), "username", user, "name", name, "phone", phone, "address", address);
            r.State.Save(CustomersFile, doc);
            return "1";
        }

        /// <summary>editcustomer(id, customername, customerphone, customeraddress): changes that customer; "1".</summary>
        static string EditCustomer(ApiRequest r)
        {
            var doc = LoadCustomers(r);
            var c = StateStore.Find(doc, "id", r.Field("id").Trim());
            if (c == null) return Reply.Error("客户不存在");
            string name = r.Field("customername").Trim(), phone = r.Field("customerphone").Trim(), address = r.Field("customeraddress").Trim();
            if (name.Length == 0 || phone.Length == 0 || address.Length == 0) return Reply.Error("请填写完整信息");
            c.SetAttribute("name", name);
            c.SetAttribute("phone", phone);
            c.SetAttribute("address", address);
            r.State.Save(CustomersFile, doc);
            return "1";
        }

        /// <summary>customerlist(username): &lt;note&gt;&lt;xml id name phone address/&gt;…&lt;/note&gt;, newest first.</summary>
        static string CustomerList(ApiRequest r)
        {
            var acc = FindAccount(r.State.Load(AccountsFile, "accounts"), r.Field("username"));
            if (acc == null) return Reply.Error("账号不存在");
            string user = acc.GetAttribute("name");
            var note = new Note();
            var all = new List<XmlElement>(StateStore.Elements(LoadCustomers(r).DocumentElement));
            for (int i = all.Count - 1; i >= 0; i--)
                if (all[i].GetAttribute("username") == user)
                    note.Add("id", all[i].GetAttribute("id"), "name", all[i].GetAttribute("name"),
                             "phone", all[i].GetAttribute("phone"), "address", all[i].GetAttribute("address"));
            return note.ToString();
        }

        /// <summary>delcustomer(id, username): removes the user's customer; "1".</summary>
        static string DelCustomer(ApiRequest r)
        {
            var doc = LoadCustomers(r);
            var c = StateStore.Find(doc, "id", r.Field("id").Trim());
            if (c == null || !string.Equals(c.GetAttribute("username"), r.Field("username").Trim(), StringComparison.OrdinalIgnoreCase))
                return Reply.Error("客户不存在");
            doc.DocumentElement.RemoveChild(c);
            r.State.Save(CustomersFile, doc);
            return "1";
        }
    }
}
