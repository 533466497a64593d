/*
 * Unity component holding no logic, only public inspector-serialized lists of names, atlases and
 * labels.
 */
using System.Collections.Generic;
using UnityEngine;

public class Dependencies : MonoBehaviour
{
    public List<string> m_AtlasesName = new List<string>();
    public List<UIAtlas> m_Atlases = new List<UIAtlas>();
    public List<UILabel> m_Labels = new List<UILabel>();
}
