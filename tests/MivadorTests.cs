/*
 * Runs xUnit facts against the Mivador library: commands, named and single shared instances,
 * reference-counted flags and dictionaries, size formatting, path helpers, logging, component
 * helpers and coroutines. Capture swaps Console.Out and Console.Error for string writers around an
 * action, so facts can check what was written and at which level. Coroutine facts drive frames
 * themselves with MonoBehaviour.RunFrame, which resumes each coroutine still in the engine's
 * static running list once. CommandCenter, MRGameObject, CoroutineUtil and the console are shared
 * by the whole process, so the facts run one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// CommandCenter, MRGameObject, CoroutineUtil and the console are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mivador.Tests
{
    /// <summary>
    /// Each counter records how often its hook ran, so a fact can check that a new named instance
    /// gets both hooks exactly once.
    /// </summary>
    public class Named : Share<Named>
    {
        public int afterInstance, afterRunning;
        /// <summary>
        /// Construction goes through Share's Instance lookup, not through callers.
        /// </summary>
        private Named() { }
        protected override void InitDataAfterInstance() { afterInstance++; }
        protected override void InitDataAfterApplicationRunning() { afterRunning++; }
    }

    public class Single : Singleton<Single>
    {
        public int afterInstance, afterRunning;
        /// <summary>
        /// The private constructor is what Singleton needs; PublicOnly below shows what happens
        /// without one.
        /// </summary>
        private Single() { }
        protected override void InitDataAfterInstance() { afterInstance++; }
        protected override void InitDataAfterApplicationRunning() { afterRunning++; }
    }

    /// <summary>
    /// Has only a public constructor, so its shared property is expected to log an error and give
    /// null.
    /// </summary>
    public class PublicOnly : Singleton<PublicOnly>
    {
        public PublicOnly() { }
    }

    /// <summary>
    /// An empty component, used to add and destroy a component by type.
    /// </summary>
    public class Marker : MonoBehaviour { }

    // Loads the library again, in a project that has no game script assembly.
    class NoGameScripts : AssemblyLoadContext
    {
        /// <summary>
        /// Throwing for Assembly-CSharp makes the reloaded library behave as if no game scripts
        /// exist. Returning null for every other name lets the default context resolve it, so
        /// UnityEngine types stay the same ones the facts use.
        /// </summary>
        protected override Assembly Load(AssemblyName name)
        {
            if (name.Name == "Assembly-CSharp") throw new FileNotFoundException(null, name.Name);
            return null;
        }
    }

    /// <summary>
    /// The last fact shows that the first Player added becomes current and any later one is
    /// destroyed at once.
    /// </summary>
    public class Player : CurrentBaseT<Player> { }

    public class MivadorTests
    {
        /// <summary>
        /// Restoring the writers in finally keeps a failing assertion inside the action from
        /// leaving the console redirected for later facts.
        /// </summary>
        static (string Out, string Error) Capture(Action action)
        {
            TextWriter output = Console.Out, error = Console.Error;
            StringWriter capturedOut = new StringWriter(), capturedError = new StringWriter();
            Console.SetOut(capturedOut);
            Console.SetError(capturedError);
            try { action(); }
            finally { Console.SetOut(output); Console.SetError(error); }
            return (capturedOut.ToString(), capturedError.ToString());
        }

        [Fact]
        public void CommandCenterFiresAlwaysAndOnceCommands()
        {
            CommandCenter center = CommandCenter.shared;
            int always = 0, once = 0;
            object seen = null;
            // A command registered without a fire type runs on every fire; the parameter is handed
            // to the action, so seen holds the boxed 7.
            center.RegisterCommand("always", param => { always++; seen = param; });
            center.RegisterCommand("once", param => once++, CommandCenter.FireTypeEnum.FIREONCE);
            Assert.True(center.FireCommand("always", 7));
            Assert.Equal(7, seen);
            Assert.True(center.FireCommand("always"));
            Assert.True(center.FireCommand("once"));
            // The FIREONCE command is used up after its first fire, so firing it again returns
            // false and the counts end at two and one.
            Assert.False(center.FireCommand("once"));
            Assert.Equal((2, 1), (always, once));
        }

        [Fact]
        public void CommandCenterReplacesRemovesAndRefusesEmptyOrUnknownKeys()
        {
            CommandCenter center = CommandCenter.shared;
            string ran = "";
            center.RegisterCommand("k", param => ran += "a");
            // Registering a key again replaces the action, so only "b" runs.
            center.RegisterCommand("k", param => ran += "b");
            Assert.True(center.FireCommand("k"));
            Assert.Equal("b", ran);
            // Registering a null action still reports success, but it leaves the key with nothing
            // to fire.
            Assert.True(center.RegisterCommand("k", null));
            Assert.False(center.FireCommand("k"));
            center.RegisterCommand("r", param => { });
            Assert.True(center.RemoveCommand("r"));
            Assert.False(center.FireCommand("r"));
            center.RegisterCommand("c", param => { });
            Assert.True(center.Clear());
            Assert.False(center.FireCommand("c"));
            // An empty key is refused on registration, and an empty or null key never fires.
            Assert.False(center.RegisterCommand("", param => { }));
            Assert.False(center.FireCommand(""));
            Assert.False(center.FireCommand(null));
        }

        [Fact]
        public void ShareKeepsOneInstancePerNameAndASeparateDefault()
        {
            Named a = Named.Instance("a");
            // One instance per name: asking twice for "a" gives the same object, and a different
            // name gives another.
            Assert.Same(a, Named.Instance("a"));
            Assert.NotSame(a, Named.Instance("b"));
            // Both null and the empty name map to the default shared instance, which is kept apart
            // from every named one.
            Assert.Same(Named.shared, Named.Instance(null));
            Assert.Same(Named.shared, Named.Instance(""));
            Assert.NotSame(a, Named.shared);
            // Asking for "a" twice still ran each hook only once.
            Assert.Equal((1, 1), (a.afterInstance, a.afterRunning));
        }

        [Fact]
        public void SingletonBuildsOnceAndRunsEachHookOnce()
        {
            Single single = Single.shared;
            Assert.Same(single, Single.shared);
            // Reading shared twice builds the instance once and runs each hook once.
            Assert.Equal((1, 1), (single.afterInstance, single.afterRunning));
        }

        [Fact]
        public void SingletonThatCannotBeBuiltLogsAnErrorAndGivesNull()
        {
            // The error goes to standard error because it is logged as an error.
            var log = Capture(() => Assert.Null(PublicOnly.shared));
            Assert.Contains("PublicOnly has no private construction function", log.Error);
        }

        [Fact]
        public void RcboolIsTrueWhileItsCounterIsAboveZero()
        {
            Rcbool flag = new Rcbool();
            Assert.False(flag);
            // Setting Value to true adds one to the counter each time, so two sets take it to 2
            // and IncreaseCount returns 3.
            flag.Value = true;
            flag.Value = true;
            Assert.Equal(3, flag.IncreaseCount());
            // Setting false subtracts one: 3 becomes 2, DecreaseCount gives 1, and the flag stays
            // true while above zero.
            flag.Value = false;
            Assert.Equal(1, flag.DecreaseCount());
            Assert.True(flag.Value);
            Assert.Equal(0, flag.DecreaseCount());
            Assert.False(flag);
            // A false set at zero takes the counter to -1; the flag is false there, and Reset puts
            // it back to 0.
            flag.Value = false;
            Assert.Equal(-1, flag.Counter);
            flag.Reset();
            Assert.Equal(0, flag.Counter);
        }

        [Fact]
        public void RcDictionaryCountsReferencesAndRemovesAtZero()
        {
            List<string> removed = new List<string>();
            // The second argument is called with the key and value of each removed entry.
            RcDictionary<string, string> dict = new RcDictionary<string, string>(null, (key, value) => removed.Add(key + "=" + value));
            // Adding leaves the count at 0; two increases bring it to 2, the first decrease to 1
            // keeps the entry, and the second to 0 removes it and reports "a=1".
            Assert.True(dict.AddWithoutIncreasingReferenceCount("a", "1"));
            dict.IncreaseReferenceCount("a");
            dict.IncreaseReferenceCount("a");
            Assert.Equal(2, dict.ReferenceCount("a"));
            dict.DecreaseReferenceCount("a");
            Assert.True(dict.ContainsKey("a"));
            dict.DecreaseReferenceCount("a");
            Assert.False(dict.ContainsKey("a"));
            Assert.Equal(new[] { "a=1" }, removed);
        }

        [Fact]
        public void RcDictionaryAddsWithoutOverwritingUnlessAsked()
        {
            List<string> removed = new List<string>();
            RcDictionary<string, string> dict = new RcDictionary<string, string>(null, (key, value) => removed.Add(key + "=" + value));
            // A null value is refused.
            Assert.False(dict.AddWithoutIncreasingReferenceCount("a", null));
            dict["a"] = "1";
            // The indexer adds a missing key but does not overwrite an existing one, so "1" stays.
            dict["a"] = "2";
            Assert.Equal("1", dict["a"]);
            // Adding an existing key with the same value succeeds, while a different value is
            // logged as an error and refused.
            Assert.True(dict.AddWithoutIncreasingReferenceCount("a", "1"));
            var log = Capture(() => Assert.False(dict.AddWithoutIncreasingReferenceCount("a", "2")));
            Assert.Contains("RcDictionary can not add an existing key 'a' !", log.Error);
            dict.IncreaseReferenceCount("a");
            // OVERWRITE replaces the value, resets the count from 1 to 0 and reports the old pair
            // as removed.
            Assert.True(dict.AddWithoutIncreasingReferenceCount("a", "3", RcDictionary_ADDOPTIONS.OVERWRITE));
            Assert.Equal(("3", 0), (dict["a"], dict.ReferenceCount("a")));
            Assert.Equal(new[] { "a=1" }, removed);
            // A decrease on an entry still at zero removes it.
            dict.DecreaseReferenceCount("a");
            // The indexer gives null for a key that is no longer there.
            Assert.Null(dict["a"]);
            Assert.Equal(new[] { "a=1", "a=3" }, removed);
        }

        [Fact]
        public void RcDictionaryConvertsToDictionaryAndClearsAll()
        {
            List<string> removed = new List<string>();
            RcDictionary<string, string> dict = new RcDictionary<string, string>(null, (key, value) => removed.Add(key + "=" + value));
            dict["a"] = "1";
            dict["b"] = "2";
            // RcDictionary converts implicitly to a plain Dictionary with the same pairs.
            Dictionary<string, string> plain = dict;
            Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "2" } }, plain);
            // ForceClearAll reports every pair to the removal callback, here in the order they
            // were added.
            dict.ForceClearAll();
            Assert.Equal(new[] { "a=1", "b=2" }, removed);
            Assert.False(dict.ContainsKey("a"));
        }

        [Fact]
        public void FormatDividesUpToTheLargestUnit()
        {
            // Divides by 1000 while a larger unit exists: 1500000 becomes 1500 KB, then 1.5 MB,
            // with the trailing zero of 1.50 dropped.
            Assert.Equal("1.5 MB", FormatUtil.FileSizeFormat(1500000, 2));
            // With only B and KB, division stops at the last unit, giving 1500 KB.
            Assert.Equal("1500 KB", FormatUtil.Format(1500000, 1000, new[] { "B", "KB" }, 2));
            Assert.Equal("999 B", FormatUtil.FileSizeFormat(999, 0));
            // Zero and negative values come back without a unit, and -1.46 rounds to one decimal
            // as -1.5.
            Assert.Equal("0", FormatUtil.FileSizeFormat(0, 1));
            Assert.Equal("-1.5", FormatUtil.FileSizeFormat(-1.46, 1));
            // A null unit list gives the rounded number alone, and a divisor of 0 leaves the value
            // undivided and without a unit.
            Assert.Equal("1.23", FormatUtil.Format(1.234, 1000, null, 2));
            Assert.Equal("1500", FormatUtil.Format(1500, 0, new[] { "B", "KB" }, 2));
        }

        [Fact]
        public void ProjectPathsFollowTheAssetsFolder()
        {
            // The project path is the current directory with forward slashes and a trailing slash,
            // the parent of Application.dataPath.
            string project = Directory.GetCurrentDirectory().Replace('\\', '/') + "/";
            Assert.Equal(project, PathUtil.ProjectPath);
            // The project prefix matches without regard to case, and a path outside the project
            // gives an empty string.
            Assert.Equal("Assets/A.png", PathUtil.RelativePath(project.ToUpper() + "Assets/A.png"));
            Assert.Equal("", PathUtil.RelativePath("/elsewhere/Assets/A.png"));
            Assert.Equal(project + "Assets/A.png", PathUtil.AbsolutePath("Assets/A.png"));
            // Backslashes and a leading separator are normalized before the project path is
            // prepended.
            Assert.Equal(project + "Assets/A.png", PathUtil.AbsolutePath("\\Assets\\A.png"));
            // Only paths under Assets get an absolute path; anything else gives an empty string.
            Assert.Equal("", PathUtil.AbsolutePath("Library/A.png"));
        }

        [Fact]
        public void FileNameHelpersSplitNamesAndExtensions()
        {
            Assert.Equal("a/b/c", PathUtil.FormatPath("a\\b/c"));
            Assert.Equal("", PathUtil.FormatPath(null));
            Assert.Equal("a/b", PathUtil.Combine("a/", "\\b"));
            // Combining with an empty second part returns the first part unchanged, backslash
            // included.
            Assert.Equal("a\\", PathUtil.Combine("a\\", ""));
            Assert.Equal("a.tar.gz", PathUtil.GetFileName("d\\a.tar.gz"));
            Assert.Equal("", PathUtil.GetFileName("d/"));
            // The name ends at the first dot, so all of "tar.gz" counts as the extension, while
            // LastFileExtensions takes only "gz".
            Assert.Equal("a", PathUtil.GetFileNameWithoutExtension("d/a.tar.gz"));
            Assert.Equal("tar.gz", PathUtil.AllFileExtensions("d/a.tar.gz"));
            Assert.Equal("gz", PathUtil.LastFileExtensions("d/a.tar.gz"));
            Assert.Equal("", PathUtil.LastFileExtensions("d/a"));
            // Replacing the name also turns backslashes into forward slashes, and a path with no
            // file name just gets the new name.
            Assert.Equal("d/b.txt", PathUtil.ReplaceFileNameAndExtension("d\\a.tar.gz", "b.txt"));
            Assert.Equal("d/b", PathUtil.ReplaceFileNameAndExtension("d/", "b"));
            Assert.Equal("d/b.tar.gz", PathUtil.ReplaceFileNameOnly("d/a.tar.gz", "b"));
            Assert.Equal("d/a.zip", PathUtil.ReplaceFileExtOnly("d/a.tar.gz", ".zip"));
            // An empty extension removes every extension.
            Assert.Equal("d/a", PathUtil.ReplaceFileExtOnly("d/a.tar.gz", ""));
            Assert.Equal("d/a", PathUtil.RemoveAllFileExts("d/a.tar.gz"));
        }

        [Fact]
        public void LoggingStampsEachLineAndSendsItAtItsLevel()
        {
            GameObject context = new GameObject();
            var log = Capture(() =>
            {
                // A message with no arguments is written as it stands, so "{0}" is left
                // unformatted.
                Logging.Log("plain {0}");
                Logging.Log("n={0}", 5);
                Logging.Log(context, "context");
                Logging.Log(context, "context {0}", 6);
                // Warnings and errors go to standard error, plain logs to standard output, with or
                // without a context object.
                Logging.LogWarning("warning");
                Logging.LogWarning(context, "warning {0}", 1);
                Logging.LogError(context, "error");
                Logging.LogError("error {0}", 2);
            });
            // Each line starts with a stamp of date, time and milliseconds followed by " : "; the
            // multiline replace swaps it for "|" at every line start so the rest can be compared
            // exactly.
            string stamp = @"\d\d-\d\d-\d\d \d\d:\d\d:\d\d:\d\d\d : ";
            Assert.Equal("|plain {0}\n|n=5\n|context\n|context 6\n", Regex.Replace(log.Out, "^" + stamp, "|", RegexOptions.Multiline));
            Assert.Equal("|warning\n|warning 1\n|error\n|error 2\n", Regex.Replace(log.Error, "^" + stamp, "|", RegexOptions.Multiline));
        }

        [Fact]
        public void AddMissingComponentAddsOnlyWhenMissing()
        {
            GameObject obj = new GameObject();
            Marker added = obj.AddMissingComponent<Marker>();
            Assert.NotNull(added);
            // A second call by type or generic returns the component already there instead of
            // adding another.
            Assert.Same(added, obj.AddMissingComponent<Marker>());
            Assert.Same(added, obj.AddMissingComponent(typeof(Marker)));
            Assert.IsType<Marker>(new GameObject().AddMissingComponent(typeof(Marker)));
            // A null GameObject gives null rather than an exception.
            Assert.Null(((GameObject)null).AddMissingComponent<Marker>());
            Assert.Null(((GameObject)null).AddMissingComponent(typeof(Marker)));
        }

        [Fact]
        public void MRGameObjectAttachesMrcComponentsAndManagesComponentsByType()
        {
            MRGameObject mr = MRGameObject.shared;
            // The coroutine component is attached as soon as MRGameObject.shared exists, and
            // adding it again by type returns that same component.
            Assert.NotNull(CoroutineUtilComponent.current);
            Assert.Same(CoroutineUtilComponent.current, mr.AddComponent(typeof(CoroutineUtilComponent)));
            // Greeter, of Assembly-CSharp, is there from the start: adding it runs no new Awake.
            var log = Capture(() => Assert.IsType<Greeter>(mr.AddComponent(typeof(Greeter))));
            // No output means no second Awake ran, so the existing Greeter was returned.
            Assert.Equal("", log.Out);
            Component marker = mr.AddComponent(typeof(Marker));
            Assert.Same(marker, mr.AddComponent(typeof(Marker)));
            mr.DestroyComponent(typeof(Marker));
            // Destroying by type marks the component destroyed, so its bool conversion is false
            // and the next add builds a new one.
            Assert.False(marker);
            Assert.NotSame(marker, mr.AddComponent(typeof(Marker)));
            // Removes the new Marker so the shared object is left without one for other facts.
            mr.DestroyComponent(typeof(Marker));
            // Without Assembly-CSharp the library's own components are still attached.
            Type isolated = new NoGameScripts().LoadFromAssemblyPath(typeof(MRGameObject).Assembly.Location).GetType("Mivador.MRGameObject");
            // FlattenHierarchy lets GetProperty also find a public static property declared on a
            // base type.
            object shared = isolated.GetProperty("shared", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
            // The empty enumerator finishes inside StartCoroutine, but a non-null Coroutine shows
            // the isolated copy attached its own coroutine component.
            Assert.NotNull(isolated.GetMethod("StartCoroutine").Invoke(shared, new object[] { new object[0].GetEnumerator() }));
        }

        [Fact]
        public void CoroutinesRunOneStepAFrameUntilStopped()
        {
            List<string> steps = new List<string>();
            IEnumerator Count(string name)
            {
                for (int i = 0; i < 3; i++)
                {
                    steps.Add(name + i);
                    yield return null;
                }
            }
            CoroutineUtil util = CoroutineUtil.shared;
            // StartCoroutine runs each routine up to its first yield at once, so a0, b0 and c0
            // appear before any frame.
            util.StartCoroutine(Count("a"));
            Coroutine b = util.StartCoroutine(Count("b"));
            util.StartCoroutine(Count("c"));
            MonoBehaviour.RunFrame();
            // With b stopped after the first frame, the second frame advances only a and c.
            util.StopCoroutine(b);
            MonoBehaviour.RunFrame();
            Assert.Equal("a0 b0 c0 a1 b1 c1 a2 c2", string.Join(" ", steps));
            util.StartCoroutine(Count("d"));
            // Removes the new routine d and the finished-but-still-listed a and c, so the next
            // frame adds nothing after d0.
            util.StopAllCotoutines();
            MonoBehaviour.RunFrame();
            Assert.Equal("a0 b0 c0 a1 b1 c1 a2 c2 d0", string.Join(" ", steps));
        }

        [Fact]
        public void WaitsHoldTheRoutineForTheirFrames()
        {
            int frame = 0;
            bool paused = false, waiting = true;
            List<string> resumed = new List<string>();
            IEnumerator Frames()
            {
                yield return new WaitForFrames(2);
                resumed.Add("frames at " + frame);
                yield return new WaitForFrames(2, () => paused);
                resumed.Add("paused frames at " + frame);
            }
            IEnumerator While()
            {
                // A null condition does not wait, so this resumes during StartCoroutine while
                // frame is still 0.
                yield return new WaitWhile(null);
                resumed.Add("null at " + frame);
                yield return new WaitWhile(() => waiting);
                resumed.Add("while at " + frame);
            }
            // The first wait is counted over frames 1 and 2; frames 3 and 4 are paused and not
            // counted for the second, so it ends at frame 6.
            CoroutineUtil.shared.StartCoroutine(Frames());
            CoroutineUtil.shared.StartCoroutine(While());
            for (frame = 1; frame <= 7; frame++)
            {
                paused = frame == 3 || frame == 4;
                // The while-wait holds until the condition first reads false, at frame 5.
                waiting = frame < 5;
                MonoBehaviour.RunFrame();
            }
            Assert.Equal(new[] { "null at 0", "frames at 2", "while at 5", "paused frames at 6" }, resumed);
        }

        [Fact]
        public void FirstInstanceStaysCurrentUntilItIsDestroyed()
        {
            Player first = new GameObject().AddComponent<Player>();
            // A second Player does not replace the current one; it is destroyed at once, so its
            // bool conversion is false.
            Player duplicate = new GameObject().AddComponent<Player>();
            Assert.Same(first, Player.current);
            Assert.False(duplicate);
            // Destroying the current Player clears current instead of leaving a destroyed object
            // there.
            UnityEngine.Object.Destroy(first);
            Assert.Null(Player.current);
        }
    }
}
