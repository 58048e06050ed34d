/*
 * Value record pairing a customer id with name, phone and address strings; ToString returns only
 * Id, so formatting the struct shows just that key.
 */
using UnityEngine;

public struct CustomerData
{
    public string Id;
    public string CustomerName;
    public string CustomerPhone;
    public string CustomerAddress;

    public CustomerData(string _id, string _customername, string _customerphone, string _customeraddress)
    {
        Id = _id;
        CustomerName = _customername;
        CustomerPhone = _customerphone;
        CustomerAddress = _customeraddress;
    }

    public override string ToString()
    {
        return Id;
    }
}
