// Stand-in for the device's touch input and system events: typed commands act on the screen's
// elements as a finger would, and on the device (push, token, notifications, network). Not Android.
using System.Globalization;
using System.Reflection;
using System.Windows.Input;

namespace DeviceStandIn
{
    public static partial class Phone
    {
        public const string Help = "tap|type|pick|check|uncheck|date|time|select|unselect|refresh <target> [value]; yes; no; push title|body; token; notification <id>; offline; online; quit";

        /// <summary>Boots the app as Android does: the [Application] class, then the launcher activity.</summary>
        public static void Boot(Assembly appAssembly, string dataFolder, int apiLevel = 34)
        {
            Install(appAssembly, dataFolder, apiLevel);
            UI.Invoke(() =>
            {
                var types = appAssembly.GetTypes();
                var application = types.First(t => t.GetCustomAttribute<Android.App.ApplicationAttribute>() != null);
                ((Android.App.Application)Activator.CreateInstance(application, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer)).OnCreate();
                var launcher = types.First(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
                ((Microsoft.Maui.MauiAppCompatActivity)Activator.CreateInstance(launcher)).PerformCreate(new Android.OS.Bundle());
            });
        }

        /// <summary>The app's Firebase messaging service: the [Service] whose intent filter names MESSAGING_EVENT.</summary>
        static Firebase.Messaging.FirebaseMessagingService MessagingService() =>
            (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(AppAssembly.GetTypes().First(t =>
                t.GetCustomAttributes<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT"))));

        /// <summary>Carries out one command and returns what the device printed, ending with the screen.</summary>
        public static string Do(string command)
        {
            var printed = new List<string>();
            var output = Output;
            Output = line => { lock (printed) printed.Add(line); output(line); };
            try
            {
                Act(command.Trim());
                Render();
            }
            catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
            {
                Print("?? " + ex.Message);
            }
            finally { Output = output; }
            lock (printed) return Screen = string.Join(Environment.NewLine, printed);
        }

        static void Act(string command)
        {
            string verb = command.Split(' ')[0].ToLowerInvariant();
            string rest = command.Length > verb.Length ? command[(verb.Length + 1)..] : "";
            switch (verb)
            {
                case "": case "show": return;
                case "yes": case "no": Answer(verb == "yes"); return;
                case "offline": case "online": Online = verb == "online"; Print("NETWORK " + verb); return;
                case "push":
                    // Each push reaches OnMessageReceived on a new instance of the service, with
                    // no OnCreate first. On Android the service is created once, and a
                    // notification message that arrives while the app is in the background goes to
                    // the system tray without calling OnMessageReceived.
                    var parts = rest.Split('|', 2);
                    // FCM calls the messaging service on a worker thread.
                    Task.Run(() => MessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(parts[0], parts.ElementAtOrDefault(1)))).Wait();
                    return;
                case "token":
                    string token = NewFirebaseToken();
                    Print("FIREBASE new token " + token);
                    // On Android the messaging library calls OnNewToken whenever it issues or
                    // refreshes a token. Here only the token command calls it, again on a new
                    // service instance.
                    Task.Run(() => MessagingService().OnNewToken(token)).Wait();
                    return;
                case "notification": TapNotification(int.Parse(rest)); return;
            }
            var (target, value) = Find(rest, verb is "tap" or "refresh" or "check" or "uncheck");
            UI.Invoke(() => Perform(verb, target, value));
        }

        static void Answer(bool yes)
        {
            var pending = alert ?? throw new InvalidOperationException("no alert is showing");
            alert = null;
            UI.WaitForUser(false);
            UI.Invoke(() => pending.SetResult(yes));
        }

        static void TapNotification(int id)
        {
            var (_, notification) = NotificationManager.Posted.FirstOrDefault(p => p.Id == id);
            var intent = notification?.ContentIntent?.Intent ?? throw new ArgumentException("no notification " + id);
            if (notification.AutoCancel) NotificationManager.Posted.RemoveAll(p => p.Id == id);
            if (intent.Action == Android.Content.Intent.ActionView)
            {
                if ((intent.Flags & Android.Content.ActivityFlags.GrantReadUriPermission) == 0) throw new InvalidOperationException("viewer may not read " + intent.Data);
                Print($"VIEW {intent.Data} ({intent.Type ?? "no type"}) {new FileInfo(intent.Data.Path).Length} bytes");
                if (intent.Type?.StartsWith("text/") == true) Print(File.ReadAllText(intent.Data.Path));
            }
            else Print($"OPEN app {intent.Component?.Name}: {string.Join(", ", intent.Extras.Select(e => e.Key + "=" + e.Value))}");
        }

        /// <summary>The target is a screen number, an x:Name or an element's text; the rest of the line is the value.</summary>
        static (Element, string) Find(string rest, bool whole)
        {
            if (shown.Count == 0) Render();
            string[] words = rest.Split(' ', 2);
            if (int.TryParse(words[0], out int n) && n >= 1 && n <= shown.Count) return (shown[n - 1], words.ElementAtOrDefault(1) ?? "");
            var named = shown.FirstOrDefault(e => names.GetValueOrDefault(e) == words[0]);
            if (named != null) return (named, words.ElementAtOrDefault(1) ?? "");
            if (whole)
            {
                var byText = shown.FirstOrDefault(e => Text(e) == rest);
                if (byText != null) return (byText, "");
            }
            throw new ArgumentException("nothing on screen called " + rest);
        }

        static string Text(Element e) => e switch
        {
            Button b => b.Text,
            Label l => l.FormattedText?.ToString() ?? l.Text,
            _ => null,
        };

        /// <summary>What a finger on the element reaches: the element, or the nearest parent that takes taps.</summary>
        static bool Tappable(Element e) => e is Button or ImageButton or CheckBox || e.Parent is ListView ||
            e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ||
            e is Label l && l.FormattedText?.Spans.Any(s => s.GestureRecognizers.Count > 0) == true;

        static void Perform(string verb, Element target, string value)
        {
            if (verb == "tap")
                for (var e = target; e != null && e is not Page; e = e.Parent)
                    if (Tappable(e)) { target = e; break; }
            switch (verb, target)
            {
                case ("tap", Button b): b.SendClicked(); break;
                case ("tap", ImageButton b): Call(b, "SendClicked"); break;
                case ("tap", CheckBox c): c.IsChecked = !c.IsChecked; break;
                case ("tap", Label l) when l.FormattedText?.Spans.Any(s => s.GestureRecognizers.Count > 0) == true:
                    // A real finger lands on one span and fires only that span's recognizers. This
                    // taps every span of the label in turn, so every link in it fires.
                    foreach (var span in l.FormattedText.Spans) Tap(span.GestureRecognizers, l);
                    break;
                case ("tap", View v) when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(): Tap(v.GestureRecognizers, v); break;
                case ("tap", View v) when v.Parent is ListView list:
                    var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    int index = Enumerable.Range(0, items.Count).First(i => items[i] is ViewCell c && c.View == v);
                    list.NotifyRowTapped(index, items[index]);
                    break;
                // Typing on a device raises TextChanged once per keystroke. This sets the whole
                // value at once, so handlers see a single change from the old text to the new.
                case ("type", InputView i): i.Text = value; break;
                case ("pick", Picker p):
                    int at = p.Items.IndexOf(value);
                    p.SelectedIndex = at >= 0 ? at : throw new ArgumentException($"{value} is not in the list");
                    break;
                case ("check", CheckBox c): c.IsChecked = true; break;
                case ("uncheck", CheckBox c): c.IsChecked = false; break;
                case ("date", DatePicker d): d.Date = DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture); break;
                case ("time", TimePicker t): t.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture); break;
                case ("select", CollectionView c): Select(c, value, true); break;
                case ("unselect", CollectionView c): Select(c, value, false); break;
                case ("refresh", RefreshView r): r.IsRefreshing = true; break;
                case ("refresh", ListView l): l.BeginRefresh(); break;
                default: throw new ArgumentException($"cannot {verb} a {target.GetType().Name}");
            }
        }

        static void Select(CollectionView c, string value, bool on)
        {
            var item = ((System.Collections.IEnumerable)c.ItemsSource).Cast<object>().FirstOrDefault(i => ItemText(c, i) == value)
                ?? throw new ArgumentException($"{value} is not in the list");
            if (c.SelectionMode == SelectionMode.Multiple)
            {
                var selected = c.SelectedItems.ToList();
                if (on) selected.Add(item); else selected.Remove(item);
                c.SelectedItems = selected;
            }
            else c.SelectedItem = on ? item : null;
        }

        static void Tap(IEnumerable<IGestureRecognizer> recognizers, View view)
        {
            foreach (var tap in recognizers.OfType<TapGestureRecognizer>())
                Call(tap, "SendTapped", view);
        }

        static void Call(object target, string method, params object[] args)
        {
            var m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).First(x => x.Name == method);
            var all = m.GetParameters().Select((p, i) => i < args.Length ? args[i] : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
            m.Invoke(target, all);
        }
    }
}
