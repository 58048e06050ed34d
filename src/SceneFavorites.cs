/*
 * Keeps the ids of favorite scenes in memory and mirrors them in SceneCollection.xml under the
 * user file path. The first instance to Awake becomes Init and loads the file, creating an empty
 * note root if there is none. FavoritesEdit changes the dictionary and then AddElement or
 * DeleteElement, each of which loads, edits and saves the whole document.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public class SceneFavorites : MonoBehaviour
{
    /// <summary>
    /// Only the keys matter; every value stored is null.
    /// </summary>
    public Dictionary<string, string> FavoritesScenes;

    #region Instance

    public static SceneFavorites Init;
    #endregion

    private string GetXmlPath()
    {
        return GlobalClass.GetUser_FilePath() + "/SceneCollection.xml"; 
    }

    private void Awake()
    {
        // Later instances neither replace Init nor load the file.
        if (Init == null)
        {
            Init = this;

            LoadFavoritesScenes();
        }
    }

    private void LoadFavoritesScenes()
    {
        string Path = GetXmlPath();
        if (!File.Exists(Path))
        {
            string XmlString = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                    "<note>";
            XmlString += "</note>";
            File.WriteAllText(Path, XmlString);
        }

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.Load(Path);
        XmlNodeList xnList = xmlDoc.SelectSingleNode("note").ChildNodes;

        FavoritesScenes = new Dictionary<string, string>();
        for (int i = 0; i < xnList.Count; i++)
        {
            XmlNode OneNode = xnList[i];
            // Repeated ids in the file collapse into one entry.
            if (!FavoritesScenes.ContainsKey(OneNode.Attributes["id"].Value))
                FavoritesScenes.Add(OneNode.Attributes["id"].Value, null);
        }
    }

    /// <summary>
    /// Returns false without touching the file when the id is already in the requested state.
    /// </summary>
    public bool FavoritesEdit(string ScenId, bool Value)
    {
        if (Value)
        {
            if (!FavoritesScenes.ContainsKey(ScenId))
            {
                FavoritesScenes.Add(ScenId, null);
                AddElement(ScenId);

                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            if (FavoritesScenes.ContainsKey(ScenId))
            {
                FavoritesScenes.Remove(ScenId); 
                DeleteElement(ScenId);

                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>  
    /// 增加xml节点   
    /// </summary>  
    /// <param name="Id">要添加的节点attribute</param>  
    public void AddElement(string Id)
    {
        string Path = GetXmlPath();
        XmlDocument xmldoc = new XmlDocument();
        xmldoc.XmlResolver = null;
        xmldoc.Load(Path);
        XmlNode xmlele = xmldoc.SelectSingleNode("note");

        XmlElement xe = xmldoc.CreateElement("xml");
        xe.SetAttribute("id", Id);
        xmlele.AppendChild(xe);

        xmldoc.Save(Path);
    }

    /// <summary>  
    /// 删除xml节点   
    /// </summary>  
    public void DeleteElement(string Id)
    {
        string Path = GetXmlPath();
        XmlDocument xmldoc = new XmlDocument();
        xmldoc.XmlResolver = null;
        xmldoc.Load(Path);
        XmlNode xmlelememt = xmldoc.SelectSingleNode("note"); //指定一个节点  
        XmlNodeList xmlnode = xmlelememt.ChildNodes;

        // Searching from the end removes only the last child with a matching id.
        for (int i = xmlnode.Count - 1; i >= 0; i--)
        {
            XmlNode SOns = xmlnode[i];
            if (SOns.Attributes["id"].Value == Id)
            {
                xmlelememt.RemoveChild(SOns);
                break;
            }
        }

        xmldoc.Save(Path);
    }
}
