/*
 * Checks two small components on plain GameObjects. BGSoundMgr makes the NcAttachSound on a UI
 * Root replay at the music volume saved in PlayerPrefs. ChildTable flattens a hierarchy into
 * parallel lists.
 */
using UnityEngine;
using Xunit;

// The small components, on GameObjects of the stand-in engine.
public class ComponentTests : Scene
{
    static NcAttachSound UIRootWithMusic()
    {
        GameObject root = new GameObject("UI Root");
        NcAttachSound sound = root.AddComponent<NcAttachSound>();
        root.AddComponent<BGSoundMgr>();
        // One frame lets the components' start-up code run before the volume is read.
        Engine.Frame();
        return sound;
    }

    [Fact]
    public void BGSoundMgr_ReplaysAtTheSavedMusicVolume()
    {
        PlayerPrefs.SetFloat("GameMusic", 0.25f);
        Assert.Equal(0.25f, UIRootWithMusic().m_fVolume);
        Assert.Contains("NcAttachSound: replay at volume 0.25", Log);
    }

    [Fact]
    public void BGSoundMgr_WithNoSavedVolume_LeavesTheSoundAlone()
    {
        // With no saved GameMusic value, the volume keeps its default of 1 and no replay is
        // logged.
        Assert.Equal(1f, UIRootWithMusic().m_fVolume);
        Assert.DoesNotContain("replay", Log);
    }

    [Fact]
    public void ChildTable_ListsAllChildrenDepthFirstWithFullNames()
    {
        GameObject window = new GameObject("window");
        GameObject Child(string sName, GameObject parent)
        {
            GameObject go = new GameObject(sName);
            go.transform.parent = parent.transform;
            return go;
        }
        GameObject a = Child("a", window);
        // Builds window → a → b → c plus window → d; depth first this gives a, a.b, a.b.c, d, so
        // index 2 is c.
        GameObject c = Child("c", Child("b", a));
        Child("d", window);

        CData data = window.AddComponent<ChildTable>().GetChildTsData();
        Assert.Equal(new[] { "a", "a.b", "a.b.c", "d" }, data.fullNameList);
        Assert.Equal(new[] { "a", "b", "c", "d" }, data.nameList);
        Assert.Same(c.transform, data.tsList[2]);
    }
}
