// Stands in for the phone itself: the Android runtime that runs the app (one UI thread, the activity
// stack, services, layout inflation from Resources/, notifications, other apps' results, permission
// prompts) and its touchscreen, as a console of one-line commands that prints the top screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Plugin.Permissions.Abstractions;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Android.Host;

/// <summary>The UI thread: one thread running a queue, installed as its SynchronizationContext.</summary>
sealed class Looper : SynchronizationContext
{
    readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
    readonly Thread thread;
    internal int Busy, Ops;

    internal Looper()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    internal bool IsCurrent => Thread.CurrentThread == thread;

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                // An exception thrown on the UI thread is only recorded as an event, and the loop
                // goes on. On Android, an uncaught exception on the main thread ends the app.
                Phone.Crash(e);
            }
            Interlocked.Decrement(ref Busy);
        }
    }

    internal bool Enqueue(Action action)
    {
        Interlocked.Increment(ref Busy);
        try
        {
            if (queue.TryAdd(action))
            {
                return true;
            }
        }
        catch (InvalidOperationException)
        {
            // The phone has stopped: the post is dropped, as a quit Looper drops it.
        }
        Interlocked.Decrement(ref Busy);
        return false;
    }

    /// <summary>Runs the action on the UI thread and waits; false if it did not run in time.</summary>
    internal bool Run(Action action, int timeoutMs = 10000)
    {
        if (IsCurrent)
        {
            action();
            return true;
        }
        var done = new ManualResetEventSlim();
        return Enqueue(() =>
        {
            try
            {
                action();
            }
            finally
            {
                done.Set();
            }
        }) && done.Wait(timeoutMs);
    }

    public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => Run(() => d(state), Timeout.Infinite);
    public override void OperationStarted() => Interlocked.Increment(ref Ops);
    public override void OperationCompleted() => Interlocked.Decrement(ref Ops);
    public override SynchronizationContext CreateCopy() => this;

    internal void Quit()
    {
        queue.CompleteAdding();
        if (!IsCurrent)
        {
            thread.Join(3000);
        }
    }
}

/// <summary>The phone: Start it with the app's assembly, then drive it with console commands.</summary>
public static class Phone
{
    static readonly object gate = new object(), sync = new object();
    static readonly Dictionary<(string, int), string> names = new Dictionary<(string, int), string>();
    static readonly Dictionary<(string, string), int> values = new Dictionary<(string, string), int>();
    static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
    static readonly Dictionary<string, XElement> xml = new Dictionary<string, XElement>();
    static readonly List<Activity> stack = new List<Activity>();
    static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
    static readonly SortedDictionary<int, Notification> notifications = new SortedDictionary<int, Notification>();
    static readonly List<string> events = new List<string>();
    static readonly List<(Activity caller, int code, string action)> results = new List<(Activity, int, string)>();
    static readonly List<(Permission what, TaskCompletionSource<PermissionStatus> answer)> prompts = new List<(Permission, TaskCompletionSource<PermissionStatus>)>();
    static readonly HashSet<Permission> granted = new HashSet<Permission>();
    static Looper ui;
    static string resDir = "Resources";
    static Context appContext;
    static bool keyboard;
    static int startId;

    /// <summary>Bumped by Start and Stop: contexts and handlers of an earlier run are ignored.</summary>
    internal static int Session;
    internal static PopupMenu Menu;
    internal static readonly IBinder Token = new Binder();
    internal static Context AppContext => appContext ??= new ContextWrapper();
    static Activity Top => stack.Count > 0 ? stack[stack.Count - 1] : null;
    static bool Waiting => results.Count > 0 || prompts.Count > 0 || Menu != null;

    sealed class Binder : Java.Lang.Object, IBinder
    {
    }

    internal sealed class Wm : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay => new Display();
    }

    /// <summary>A menu item is its own title (TitleFormatted.ToString()).</summary>
    sealed class MenuItem : Java.Lang.Object, IMenuItem, Java.Lang.ICharSequence
    {
        readonly string title;

        internal MenuItem(int id, string title)
        {
            ItemId = id;
            this.title = title;
        }

        public int ItemId { get; }
        public Java.Lang.ICharSequence TitleFormatted => this;
        public override string ToString() => title;
    }

    // ---- the launcher's and the tests' API ----

    /// <summary>Starts the UI thread, launches the app's [Activity(MainLauncher = true)], waits for idle.</summary>
    public static void Start(Assembly app)
    {
        lock (gate)
        {
            StopLocked();
            LoadResources(app);
            Session++;
            appContext = new ContextWrapper();
            var main = Types(app).FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no activity has [Activity(MainLauncher = true)]");
            var intent = new Intent(appContext, main) { Action = Intent.ActionMain, Flags = ActivityFlags.NewTask }.AddCategory(Intent.CategoryLauncher);
            ui = new Looper();
            ui.Enqueue(() => Launch(intent));
            WaitIdle(ui);
        }
    }

    /// <summary>Finishes every activity, stops the services, forgets all state and stops the UI thread.</summary>
    public static void Stop()
    {
        lock (gate)
        {
            StopLocked();
        }
    }

    /// <summary>Runs one console command and returns what it prints: a message, the screen, new events.</summary>
    public static string Command(string line)
    {
        lock (gate)
        {
            var words = Words(line ?? "");
            if (ui == null || words.Count == 0)
            {
                return ui == null ? "the phone is off\n" : "";
            }
            var verb = words[0].ToLowerInvariant();
            var rest = line.Trim().Substring(words[0].Length).TrimStart();
            string msg = null;
            try
            {
                if (verb == "quit")
                {
                    return "bye\n";
                }
                if (verb == "wait")
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                }
                else if (verb == "js")
                {
                    msg = Js(words.Skip(1).ToList());
                }
                else if (verb != "screen")
                {
                    var act = Parse(verb, words, rest);
                    msg = act == null ? "unknown command " + verb + ": screen, tap ID [N], row ID N, type ID TEXT, check ID, focus ID, menu TITLE, back, "
                        + "js NAME METHOD ARG..., result ok|cancel [URI], allow, deny, notification N, wait SECONDS, quit"
                        : ui.Run(() => msg = act()) ? msg : "the phone is busy";
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
            {
                msg = "bad command: " + e.Message;
            }
            WaitIdle(ui);
            var screen = "the phone is busy\n";
            ui.Run(() => screen = Render(verb == "screen"));
            return (msg == null ? "" : msg + "\n") + screen;
        }
    }

    /// <summary>The launcher's loop: a command per line of standard input, until EOF or quit.</summary>
    public static void RunConsole()
    {
        Console.OutputEncoding = Encoding.UTF8;
        Console.Write(Command("screen"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.Write(Command(line));
            if (line.Trim() == "quit")
            {
                break;
            }
        }
        Stop();
    }

    // ---- the runtime, called by the API types ----

    internal static bool Post(Action action, int session) => ui is Looper u && session == Session && u.Enqueue(action);

    internal static void RunOnUiThread(Action action, int session)
    {
        if (ui is Looper u && u.IsCurrent && session == Session)
        {
            action();
        }
        else
        {
            Post(action, session);
        }
    }

    internal static void Event(string text, int session)
    {
        lock (sync)
        {
            if (session == Session)
            {
                events.Add(text.Replace("\n", "\\n"));
            }
        }
    }

    internal static void Crash(Exception e)
    {
        while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
        {
            e = e.InnerException;
        }
        Event("exception: " + e.GetType().Name + ": " + e.Message, Session);
        if (System.Environment.GetEnvironmentVariable("PHONE_TRACE") == "1")
        {
            Console.Error.WriteLine(e);
        }
    }

    internal static Java.Lang.Object SystemService(string name, int session) => name switch
    {
        Context.NotificationService => new NotificationManager(session),
        Context.PowerService => new PowerManager(),
        Context.InputMethodService => new InputMethodManager(),
        Context.WindowService => new Wm(),
        _ => null,
    };

    /// <summary>A 720 x 1280 screen at density 2.</summary>
    internal static DisplayMetrics Metrics(DisplayMetrics m)
    {
        (m.WidthPixels, m.HeightPixels, m.Density, m.ScaledDensity, m.DensityDpi) = (720, 1280, 2f, 2f, 320);
        return m;
    }

    internal static bool Keyboard(bool shown)
    {
        if (keyboard != shown)
        {
            keyboard = shown;
            Event("keyboard: " + (shown ? "shown" : "hidden"), Session);
        }
        return true;
    }

    internal static void Notify(int id, Notification n, int session)
    {
        lock (sync)
        {
            if (session == Session)
            {
                notifications[id] = n;
                Event($"notification {id}: {n.Title} | {n.Text}", session);
            }
        }
    }

    internal static void Cancel(int id)
    {
        lock (sync)
        {
            notifications.Remove(id);
        }
    }

    internal static bool IsGranted(Permission what)
    {
        lock (sync)
        {
            return granted.Contains(what);
        }
    }

    internal static Task<PermissionStatus> AskPermission(Permission what)
    {
        lock (sync)
        {
            // Only a grant is remembered, so after a deny the next request prompts again. Android
            // 11 and later answers denied without a dialog once the person has denied the same
            // permission twice.
            if (granted.Contains(what))
            {
                return Task.FromResult(PermissionStatus.Granted);
            }
            var answer = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            prompts.Add((what, answer));
            return answer.Task;
        }
    }

    // ---- resources ----

    static IEnumerable<Type> Types(Assembly app)
    {
        try
        {
            return app.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(t => t != null);
        }
    }

    /// <summary>Maps the ids of the app's Resource class (Layout, Id, String, Drawable, Menu) to names, reads values/*.xml.</summary>
    static void LoadResources(Assembly app)
    {
        lock (sync)
        {
            names.Clear();
            values.Clear();
            strings.Clear();
            xml.Clear();
            var res = Types(app).FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            foreach (var kind in res?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    names[(kind.Name, (int)f.GetValue(null))] = f.Name;
                    values[(kind.Name, f.Name)] = (int)f.GetValue(null);
                }
            }
            resDir = new[] { Path.GetDirectoryName(app.Location), System.AppContext.BaseDirectory }
                .Select(d => Path.Combine(d ?? "", "Resources")).FirstOrDefault(Directory.Exists) ?? "Resources";
            var dir = Path.Combine(resDir, "values");
            foreach (var e in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements("string")) : new XElement[0])
            {
                strings[(string)e.Attribute("name")] = e.Value.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
            }
        }
    }

    internal static string NameOf(string kind, int id)
    {
        lock (sync)
        {
            return names.TryGetValue((kind, id), out var n) ? n : null;
        }
    }

    /// <summary>The id of "@+id/name"; a name the Resource class lacks gets an id of its own.</summary>
    static int IdOf(string reference)
    {
        var name = reference.Substring(reference.IndexOf('/') + 1);
        lock (sync)
        {
            if (!values.TryGetValue(("Id", name), out var v))
            {
                values[("Id", name)] = v = 0x7f7f0000 + values.Count;
                names[("Id", v)] = name;
            }
            return v;
        }
    }

    internal static string GetString(int id) => Text("@string/" + NameOf("String", id)) is var s && s.StartsWith("@string/") ? null : s;

    static string Text(string value)
    {
        lock (sync)
        {
            return value.StartsWith("@string/") && strings.TryGetValue(value.Substring(8), out var s) ? s : value;
        }
    }

    static XElement Xml(string folder, string name)
    {
        lock (xml)
        {
            if (!xml.TryGetValue(folder + "/" + name, out var e))
            {
                xml[folder + "/" + name] = e = XDocument.Load(Path.Combine(resDir, folder, name + ".xml")).Root;
            }
            return e;
        }
    }

    static XElement Xml(string folder, string kind, int id) =>
        Xml(folder, NameOf(kind, id) ?? throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x")));

    static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

    internal static View Inflate(int layout, Context context) => Build(Xml("layout", "Layout", layout), context);

    /// <summary>Element name = widget class (Android.Widget/Views/Webkit); any other becomes a plain View or ViewGroup.</summary>
    static View Build(XElement e, Context context)
    {
        var tag = e.Name.LocalName;
        View view;
        if (tag == "include")
        {
            view = Build(Xml("layout", Attr(e, "layout").Substring("@layout/".Length)), context);
        }
        else
        {
            tag = tag.Substring(tag.LastIndexOf('.') + 1);
            // A tag that names no known widget becomes a plain View or ViewGroup in this stub,
            // where Android's inflater throws an InflateException for a class it cannot find.
            var type = new[] { "Widget.", "Views.", "Webkit." }.Select(ns => typeof(View).Assembly.GetType("Android." + ns + tag))
                .FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t) && !t.IsAbstract) ?? (e.HasElements ? typeof(ViewGroup) : typeof(View));
            view = (View)Activator.CreateInstance(type, true);
            (view.Context, view.TypeName) = (context, tag);
        }
        view.Id = Attr(e, "id") is string id ? IdOf(id) : view.Id;
        var visibility = Attr(e, "visibility");
        view.Visibility = visibility == "gone" ? ViewStates.Gone : visibility == "invisible" ? ViewStates.Invisible : view.Visibility;
        // Only id, visibility, enabled, text, checked and src or srcCompat are read. Every other
        // attribute, android:onClick and hint included, has no effect here, unlike Android.
        view.Enabled = Attr(e, "enabled") != "false" && view.Enabled;
        if (view is TextView text && Attr(e, "text") is string value)
        {
            // Only a whole @string/ reference to a known name is looked up. Other references such
            // as @android:string/... stay as literal text, and so does a missing name.
            text.Text = Text(value);
        }
        if (view is CompoundButton button && Attr(e, "checked") == "true")
        {
            button.Checked = true;
        }
        if (view is ImageView image && (Attr(e, "src") ?? Attr(e, "srcCompat")) is string src)
        {
            image.Image = src.Substring(src.IndexOf('/') + 1);
        }
        // requestFocus elements are skipped, so the view they sit in does not get focus at
        // inflation, as it would on Android.
        foreach (var child in view is ViewGroup && tag != "include" ? e.Elements().Where(c => c.Name.LocalName != "requestFocus") : new XElement[0])
        {
            ((ViewGroup)view).AddView(Build(child, context));
        }
        return view;
    }

    /// <summary>
    /// Items of every depth, including a submenu item and the items under it, come out as one flat
    /// list. Android shows a submenu's items only when that item is picked.
    /// </summary>
    internal static List<IMenuItem> MenuItems(int menu) => Xml("menu", "Menu", menu).Descendants().Where(x => x.Name.LocalName == "item")
        .Select(x => (IMenuItem)new MenuItem(Attr(x, "id") is string id ? IdOf(id) : 0, Text(Attr(x, "title") ?? ""))).ToList();

    // ---- activities and services, on the UI thread ----

    internal static bool IsTaskRoot(Activity a) => stack.Count > 0 && stack[0] == a;

    static void ToResumed(Activity a)
    {
        if (a.state == 1)
        {
            a.state = 2;
            a.OnStart();
        }
        if (a.state == 2)
        {
            a.state = 3;
            a.OnResume();
        }
    }

    static void ToStopped(Activity a, bool stop = true)
    {
        if (a.state == 3)
        {
            a.state = 2;
            a.OnPause();
        }
        if (a.state == 2 && stop)
        {
            a.state = 1;
            a.OnStop();
        }
    }

    static void ToDestroyed(Activity a)
    {
        a.IsFinishing = true;
        ToStopped(a);
        stack.Remove(a);
        if (a.state == 1)
        {
            a.state = -1;
            a.OnDestroy();
        }
    }

    /// <summary>An implicit intent is another app: one started for a result waits for the person's answer (result command).</summary>
    internal static void StartActivity(Intent intent, Activity caller, int code, int session) => Post(() =>
    {
        if (intent.Component != null)
        {
            Launch(intent);
        }
        else if (caller != null && code >= 0)
        {
            results.Add((caller, code, intent.Data == null ? intent.Action : intent.Action + " " + intent.Data));
            ToStopped(caller);
        }
        else
        {
            Event("opened in another app: " + intent.Action + " " + intent.Data, Session);
        }
    }, session);

    /// <summary>Android's task rules as far as the app uses them: ClearTask, SingleTop (flag or launch mode), NoHistory.</summary>
    static void Launch(Intent intent)
    {
        var type = intent.Component;
        var info = type.GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();
        // ClearTask is applied on its own here, while Android honours it only together with
        // NewTask.
        foreach (var a in intent.Flags.HasFlag(ActivityFlags.ClearTask) ? stack.AsEnumerable().Reverse().ToList() : new List<Activity>())
        {
            ToDestroyed(a);
        }
        var below = Top;
        // SingleTask and SingleInstance are treated like SingleTop here: an existing instance is
        // reused only when it is on top. Android also reuses an instance lower in the task and
        // destroys the activities above it.
        if (below?.GetType() == type && (intent.Flags.HasFlag(ActivityFlags.SingleTop) || info.LaunchMode != LaunchMode.Multiple))
        {
            ToStopped(below, false);
            below.OnNewIntent(intent);
            ToResumed(below);
            return;
        }
        if (below != null)
        {
            ToStopped(below, false);
        }
        var activity = (Activity)Activator.CreateInstance(type);
        (activity.Intent, activity.state) = (intent, 1);
        stack.Add(activity);
        activity.OnCreate(null);
        if (!activity.IsFinishing)
        {
            ToResumed(activity);
            if (below?.state > 0)
            {
                ToStopped(below);
                if (below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true || below.Intent.Flags.HasFlag(ActivityFlags.NoHistory))
                {
                    ToDestroyed(below);
                }
            }
        }
    }

    internal static void FinishNow(Activity a)
    {
        if (!stack.Contains(a))
        {
            return;
        }
        var wasTop = a == Top;
        ToStopped(a, false);
        stack.Remove(a);
        if (wasTop && Top != null)
        {
            ToResumed(Top);
        }
        ToDestroyed(a);
    }

    static void Deliver(Activity a, int code, Result result, Intent data)
    {
        if (a.state > 0)
        {
            if (a == Top && a.state == 1)
            {
                a.state = 2;
                a.OnStart();
            }
            a.OnActivityResult(code, result, data);
            if (a == Top)
            {
                ToResumed(a);
            }
        }
    }

    internal static void StartService(Intent intent, int session) => Post(() =>
    {
        if (!services.TryGetValue(intent.Component, out var s))
        {
            services[intent.Component] = s = (Service)Activator.CreateInstance(intent.Component);
            s.OnCreate();
        }
        // The returned StartCommandResult is ignored and the flags are always 0. On Android the
        // result decides whether a service the system killed is restarted and with which intent.
        s.OnStartCommand(intent, 0, ++startId);
    }, session);

    /// <summary>True if it was running (read off the UI thread, so it may be a step behind).</summary>
    internal static bool StopService(Type type, int session) => services.ContainsKey(type) && Post(() =>
    {
        if (services.Remove(type, out var s))
        {
            s.OnDestroy();
            if (s.foregroundId != 0)
            {
                Cancel(s.foregroundId);
            }
        }
    }, session);

    static void StopLocked()
    {
        var u = ui;
        if (u == null)
        {
            return;
        }
        u.Run(() =>
        {
            foreach (var a in stack.AsEnumerable().Reverse().ToList())
            {
                Quietly(() => ToDestroyed(a));
            }
            foreach (var s in services.Values.ToList())
            {
                Quietly(s.OnDestroy);
            }
        }, 5000);
        ui = null;
        Session++;
        u.Quit();
        lock (sync)
        {
            stack.Clear();
            services.Clear();
            results.Clear();
            notifications.Clear();
            events.Clear();
            prompts.Clear();
            granted.Clear();
            (Menu, keyboard, appContext) = (null, false, null);
        }
    }

    static void Quietly(Action action)
    {
        try
        {
            action();
        }
        catch (Exception)
        {
        }
    }

    // ---- the console ----

    /// <summary>At least 150 ms, then until the UI queue is empty and no async-void handler is pending (or the person is asked), 3 s at most.</summary>
    static void WaitIdle(Looper u)
    {
        var clock = Stopwatch.StartNew();
        do
        {
            Thread.Sleep(15);
        }
        while (clock.ElapsedMilliseconds < 3000 && (clock.ElapsedMilliseconds < 150 || Volatile.Read(ref u.Busy) > 0 || (Volatile.Read(ref u.Ops) > 0 && !Waiting)));
    }

    /// <summary>Splits on spaces; "double quotes" group words with spaces.</summary>
    static List<string> Words(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        bool quoted = false, any = false;
        foreach (var c in line + " ")
        {
            if (!quoted && char.IsWhiteSpace(c))
            {
                if (any)
                {
                    words.Add(word.ToString());
                }
                (any, word.Length) = (false, 0);
            }
            else
            {
                quoted ^= c == '"';
                word.Append(c == '"' ? "" : c.ToString());
                any = true;
            }
        }
        return words;
    }

    /// <summary>The command as an action to run on the UI thread, returning a message or null; null if unknown.</summary>
    static Func<string> Parse(string verb, List<string> w, string rest)
    {
        string Arg(int i) => i < w.Count ? w[i] : throw new FormatException(verb + " needs more words");
        var id = w.Count > 1 ? w[1] : null;
        switch (verb)
        {
            case "tap":
                var nth = w.Count > 2 ? int.Parse(w[2]) : 0;
                Arg(1);
                return () => WithView(id, nth, Tap);
            case "row":
                var n = int.Parse(Arg(2));
                return () => WithView(id, 0, v => v is not AdapterView list ? id + " is not a list"
                    : n < 0 || n >= list.ChildCount ? "no row " + n + " in " + id : Do(() => list.PerformItemClick(n)));
            case "type":
                var text = rest.Substring(Arg(1).Length).TrimStart(' ').Replace("\\n", "\n");
                return () => WithView(id, 0, v => v is not TextView t ? id + " has no text" : !v.Enabled ? id + " is disabled" : Do(() =>
                {
                    if (v is EditText)
                    {
                        v.RequestFocus();
                    }
                    t.Text = text;
                }));
            case "check":
                Arg(1);
                return () => WithView(id, 0, v => v is CompoundButton c ? Do(() => c.Checked = true) : id + " cannot be checked");
            case "focus":
                Arg(1);
                return () => WithView(id, 0, v => Do(() => v.RequestFocus()));
            case "menu":
                return () => Menu?.Items.FirstOrDefault(i => i.TitleFormatted.ToString() == rest) is IMenuItem item ? Do(() => Menu.Pick(item))
                    : Menu == null ? "no menu is open" : "no menu item " + rest;
            case "back":
                return () => Menu != null ? Do(Menu.Dismiss) : Top == null ? "no screen" : Do(Top.OnBackPressed);
            case "result":
                var ok = Arg(1) == "ok" || (Arg(1) == "cancel" ? false : throw new FormatException("result ok|cancel [URI]"));
                var uri = w.Count > 2 ? Android.Net.Uri.Parse(w[2]) : null;
                return () =>
                {
                    if (results.Count == 0)
                    {
                        return "nothing is waiting for a result";
                    }
                    var r = results[results.Count - 1];
                    results.Remove(r);
                    Deliver(r.caller, r.code, ok ? Result.Ok : Result.Canceled, ok ? new Intent { Data = uri } : null);
                    return null;
                };
            case "allow":
            case "deny":
                return () =>
                {
                    (Permission what, TaskCompletionSource<PermissionStatus> answer) p;
                    lock (sync)
                    {
                        if (prompts.Count == 0)
                        {
                            return "no permission is being asked";
                        }
                        p = prompts[0];
                        prompts.RemoveAt(0);
                        if (verb == "allow")
                        {
                            granted.Add(p.what);
                        }
                    }
                    p.answer.SetResult(verb == "allow" ? PermissionStatus.Granted : PermissionStatus.Denied);
                    return null;
                };
            case "notification":
                var key = int.Parse(Arg(1));
                return () =>
                {
                    Notification note;
                    lock (sync)
                    {
                        if (!notifications.TryGetValue(key, out note))
                        {
                            return "no notification " + key;
                        }
                        if (note.AutoCancel && !note.Ongoing)
                        {
                            notifications.Remove(key);
                        }
                    }
                    if (note.ContentIntent != null)
                    {
                        StartActivity(note.ContentIntent.Intent, null, -1, Session);
                    }
                    return null;
                };
            default:
                return null;
        }
    }

    static string Do(Action action)
    {
        action();
        return null;
    }

    /// <summary>The n-th (0-based) view with that id on the top screen, rows included, leaving out Gone ones.</summary>
    static string WithView(string name, int n, Func<View, string> f)
    {
        var found = All(Top?.Window.Decor).Where(v => v.Id != 0 && NameOf("Id", v.Id) == name).ToList();
        if (n < 0 || n >= found.Count)
        {
            return "no view " + name + (n == 0 ? "" : " " + n);
        }
        for (var v = found[n]; v != null; v = v.parent)
        {
            if (v.Visibility == ViewStates.Invisible)
            {
                return name + " is invisible";
            }
        }
        return f(found[n]);
    }

    static IEnumerable<View> All(View v) => v == null || v.Visibility == ViewStates.Gone ? Enumerable.Empty<View>()
        : new[] { v }.Concat(((v as ViewGroup)?.children ?? new List<View>()).SelectMany(All));

    /// <summary>A touch goes to the nearest clickable view up from the one touched; in a row without one it is an item click.</summary>
    static string Tap(View v)
    {
        if (v is EditText && v.Enabled)
        {
            v.RequestFocus();
        }
        for (var t = v; t != null; t = t.parent)
        {
            if (t.Clickable || t is Button || t is EditText)
            {
                if (!t.Enabled)
                {
                    return (NameOf("Id", t.Id) ?? t.TypeName) + " is disabled";
                }
                (t as CompoundButton)?.Toggle();
                t.PerformClick();
                return null;
            }
            if (t.parent is AdapterView list)
            {
                list.PerformItemClick(list.children.IndexOf(t));
                return null;
            }
        }
        return null;
    }

    /// <summary>The page's script calling a [JavascriptInterface] method (by [Export] name or name) on a background thread, as the WebView does.</summary>
    static string Js(List<string> w)
    {
        if (w.Count < 2)
        {
            throw new FormatException("js NAME METHOD ARG...");
        }
        WebView web = null;
        ui.Run(() => web = All(Top?.Window.Decor).OfType<WebView>().LastOrDefault(x => x.Interfaces.ContainsKey(w[0])));
        if (web == null || !web.Settings.JavaScriptEnabled)
        {
            return web == null ? "no JavaScript interface " + w[0] : "JavaScript is disabled on that WebView";
        }
        var target = web.Interfaces[w[0]];
        var args = w.Skip(2).ToArray();
        var method = target.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null
            && (m.Name == w[1] || m.GetCustomAttribute<ExportAttribute>()?.Name == w[1]) && m.GetParameters().Length == args.Length);
        if (method == null)
        {
            return "no [JavascriptInterface] method " + w[1] + " with " + args.Length + " arguments on " + w[0];
        }
        try
        {
            var values = method.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
            var result = Task.Run(() => method.Invoke(target, values)).GetAwaiter().GetResult();
            return "js returned: " + (result is bool b ? (b ? "true" : "false") : result?.ToString() ?? "undefined");
        }
        catch (Exception e)
        {
            Crash(e);
            return null;
        }
    }

    static string Render(bool full)
    {
        var sb = new StringBuilder("== " + (Top?.GetType().Name ?? "(no screen)") + " ==\n");
        foreach (var v in Top?.Window.Decor.children ?? new List<View>())
        {
            Dump(v, sb, "");
        }
        lock (sync)
        {
            events.ForEach(e => sb.Append(e).Append('\n'));
            events.Clear();
            foreach (var n in full ? notifications : new SortedDictionary<int, Notification>())
            {
                sb.Append($"notification {n.Key}: {n.Value.Title} | {n.Value.Text}\n");
            }
            sb.Append(full ? "keyboard: " + (keyboard ? "shown\n" : "hidden\n") : "");
            results.ForEach(r => sb.Append($"waiting: {r.action} (request {r.code})\n"));
            prompts.ForEach(p => sb.Append($"permission: {p.what}?\n"));
        }
        sb.Append(Menu == null ? "" : "menu: " + string.Join(" | ", Menu.Items.Select(i => i.TitleFormatted)) + "\n");
        return sb.ToString();
    }

    static void Dump(View v, StringBuilder sb, string indent)
    {
        if (v.Visibility == ViewStates.Gone)
        {
            return;
        }
        var id = v.Id == 0 ? null : NameOf("Id", v.Id) ?? v.Id.ToString();
        var text = (v as TextView)?.Text;
        if (id != null || !string.IsNullOrEmpty(text))
        {
            sb.Append(indent).Append(id ?? "-").Append(' ').Append(v.TypeName).Append(text == null ? "" : " \"" + text.Replace("\n", "\\n") + "\"");
            sb.Append(v is CompoundButton c && c.Checked ? " checked" : "").Append(v.Enabled ? "" : " enabled=false");
            sb.Append(v.Visibility == ViewStates.Invisible ? " invisible" : "").Append(v.IsFocused ? " focused" : "");
            sb.Append(v is ImageView image && image.Image != null ? " image=" + image.Image : "");
            sb.Append(v is WebView web && web.Url != null ? " url=" + web.Url : "").Append('\n');
        }
        var children = (v as ViewGroup)?.children ?? new List<View>();
        for (int i = 0; i < children.Count; i++)
        {
            sb.Append(v is AdapterView ? indent + "  [" + i + "]\n" : "");
            Dump(children[i], sb, v is AdapterView ? indent + "    " : indent);
        }
    }
}
