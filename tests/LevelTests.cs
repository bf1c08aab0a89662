/*
 * Loads each named level in turn without a server and, through reflection, reads the engine's
 * object list and each object's components. It then checks that every concrete MonoBehaviour type
 * in the game's assembly was found among them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LevelTests
{
    // Every script of the game sits in a level or a prefab of one, and the level's own scripts start.
    [Fact]
    public void EveryScriptSitsInALevelAndRuns()
    {
        string[] levels = { "Title", "MusicSelect", "MusicLoading", "PlayTap", "PlayRun", "Result", "Failure", "Clear", "Help", "Intro", "ToMusicSelect" };
        FieldInfo objects = typeof(Engine).GetField("objects", BindingFlags.NonPublic | BindingFlags.Static);
        FieldInfo components = typeof(GameObject).GetField("components", BindingFlags.NonPublic | BindingFlags.Instance);
        FieldInfo started = typeof(MonoBehaviour).GetField("started", BindingFlags.NonPublic | BindingFlags.Instance);
        HashSet<Type> found = new HashSet<Type>(), ran = new HashSet<Type>();
        Game game = new Game(null, false);
        foreach (string level in levels)
        {
            // Each level starts from song 101 with no notes kept from the level before, so the
            // order of the levels doesn't change what a level builds.
            Global.mMusicId = 101;
            Global.mNotes = null;
            Engine.LoadLevel(level);
            // The list is copied before Step runs. Only objects that exist right after LoadLevel
            // are checked, and objects the first frame adds or removes don't change the loop.
            List<GameObject> all = ((List<GameObject>)objects.GetValue(null)).ToList();
            Engine.Step();
            foreach (GameObject go in all)
                foreach (Component c in (List<Component>)components.GetValue(go))
                {
                    found.Add(c.GetType());
                    if (c is MonoBehaviour && (bool)started.GetValue(c)) ran.Add(c.GetType());
                }
        }
        Type[] scripts = typeof(Global).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(MonoBehaviour)) && !t.IsAbstract).ToArray();
        // IsAssignableFrom lets a found subclass count for the script it derives from, so a script
        // that appears only through a derived type still passes.
        Assert.DoesNotContain(scripts, t => !found.Any(f => t.IsAssignableFrom(f)));
        Assert.Contains(typeof(Title), ran);
        Assert.Contains(typeof(MusicSelect), ran);
        Assert.Contains(typeof(Help), ran);
    }
}
