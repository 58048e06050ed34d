/*
 * Turns structs into BinaryFormatter bytes and back; MySceneFile carries a scene asset bundle's
 * bytes and a version string. DescSerialization installs OnlyTypeBinder so that only the requested
 * type T can be resolved from the stream. ByteToStruct turns any failure into an empty
 * MySceneFile.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[System.Serializable]
public struct MySceneFile
{
    /// <summary>
    /// 场景AB包的byte[]数组
    /// </summary>
    public byte[] AbByte;
    public string Version;
    public MySceneFile(byte[]  abbyte,string version)
    {
        this.AbByte = abbyte;
        this.Version = version;
    }
}
public class PressData
{
    /// <summary>
    /// 将目标结构体序列化第byte[]
    /// </summary>
    /// <typeparam name="T">结构体类型</typeparam>
    /// <param name="temp">待序列化</param>
    /// <returns>序列化结果</returns>
    public static byte[] Serialization<T>(T temp)
    {
        byte[] _data = null;
        BinaryFormatter bf = new BinaryFormatter();
        MemoryStream ms = new MemoryStream();

        // ToArray copies the stream's bytes, so closing the stream afterwards leaves _data intact.
        bf.Serialize(ms, temp);
        _data = ms.ToArray();
        ms.Close();
        ms.Dispose();

        return _data;
    }

    /// <summary>
    /// 将byte[]反序列化未目标结构体
    /// </summary>
    /// <typeparam name="T">结构体类型</typeparam>
    /// <param name="temp">待反序列化</param>
    /// <returns>反序列化结果</returns>
    public static T  DescSerialization<T>(byte[] temp)
    {

        MemoryStream ms = new MemoryStream(temp);
        ms.Position = 0;
        T _mystructemp;

        BinaryFormatter bf = new BinaryFormatter();
        // Any other type name in the stream makes BindToType throw, and that exception propagates
        // out of this method.
        bf.Binder = new OnlyTypeBinder(typeof(T));
        _mystructemp = (T)bf.Deserialize(ms);

        ms.Close();
        ms.Dispose();

        return _mystructemp;
    }

    /// <summary>
    /// 将场景数据反序列化为场景结构体
    /// </summary>
    public static MySceneFile ByteToStruct(byte[] data)
    {
        try
        {
            return DescSerialization<MySceneFile>(data);
        }
        catch
        {
            // On any exception the caller gets a null AbByte and an empty Version.
            return new MySceneFile(null, string.Empty);
        }
        
    }

    /// <summary>
    /// 场景结构体序列化为byte[]
    /// </summary>
    public static byte[] StructToByte(MySceneFile msf)
    {
        return Serialization<MySceneFile>(msf);
    }
}

/// <summary>
/// 反序列化时只认目标结构体, 文件里的其它类型一律拒绝
/// </summary>
class OnlyTypeBinder : SerializationBinder
{
    private System.Type Allowed;
    public OnlyTypeBinder(System.Type allowed)
    {
        this.Allowed = allowed;
    }

    public override System.Type BindToType(string assemblyName, string typeName)
    {
        // Only the full type name is compared; the assembly name is not checked.
        if (typeName == Allowed.FullName)
        {
            return Allowed;
        }
        throw new SerializationException("不允许的类型: " + typeName);
    }
}
