/*
 * Walks a transform's descendants depth-first and records each one in three parallel lists in
 * CData: dotted path, bare name and Transform. The same index refers to the same child in every
 * list.
 */
using System.Collections.Generic;

using UnityEngine;

public class CData
{
    public List<string> fullNameList = new List<string>();
    public List<string> nameList = new List<string>();
    public List<Transform> tsList = new List<Transform>();
}

public class ChildTable : MonoBehaviour {

    /// <summary>
    /// The root itself is not recorded and its direct children get no prefix; child B under A gives
    /// "A.B".
    /// </summary>
    void SetData(CData data, string name, Transform transform) {
        string sChildName = null;
        foreach (Transform child in transform) {
            if(name == string.Empty) {
                data.fullNameList.Add(child.name);
            }
            else {
                data.fullNameList.Add(string.Format("{0}.{1}", name, child.name));
            }
            data.nameList.Add(child.name);
            data.tsList.Add(child);
            if (name == string.Empty) {
                sChildName = child.name;
            }
            else {
                sChildName = string.Format("{0}.{1}", name, child.name);
            }
            SetData(data, sChildName, child);
        }
    }

    public CData GetChildTsData() {
        CData table = new CData();
        SetData(table, string.Empty, transform);
        return table;
    }
}
