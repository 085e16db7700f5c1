// Stands in for the Android head's MainActivity and Platform: it sets up Forms (Forms.Init), loads the app
// (LoadApplication(new App())), starts it, shows its alerts, action sheets and prompts, drives page
// appearing and web view loading as the renderers would, and turns a person's touches (commands) into the
// calls the renderers make. Tests use it the same way Program.Main does: TextHost.Start(args), then Run(command).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorreLor.Host
{
    using View = Xamarin.Forms.View;   // TorreLor.View is a namespace of the app

    public sealed class TextHost : IDisposable
    {
        public const string Help = "commands: tap N | type N text | pick N index|yyyy-MM-dd|HH:mm|value|lower,upper|[lat,lng,]metres (a map) | toggle N | back | answer text | go N url | link URL | push key=value ... | wait | quit";

        readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        readonly List<object> dialogs = new List<object>();          // AlertArguments, ActionSheetArguments, PromptArguments, oldest first
        readonly HashSet<Page> appeared = new HashSet<Page>();
        readonly Dictionary<WebView, string> loaded = new Dictionary<WebView, string>();
        readonly HashSet<Xamarin.Forms.Maps.Map> readyMaps = new HashSet<Xamarin.Forms.Maps.Map>();
        readonly System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, object> focusable = new System.Runtime.CompilerServices.ConditionalWeakTable<VisualElement, object>();
        VisualElement openPicker;   // a picker, date or time picker whose dialog is open (its Focus() was called)
        Screen screen = new Screen();

        TextHost() { }

        public MainLoop Loop { get; private set; }
        public Application App { get; private set; }
        public string ApiBaseUrl { get; private set; }
        /// <summary>The text of the first screen, after the app started and settled.</summary>
        public string FirstScreen { get; private set; }
        /// <summary>When set, ">>" lines are written here as they arrive instead of being returned by Run.</summary>
        public TextWriter Live { get; set; }

        /// <summary>
        /// Parses --api URL and --data DIR, sets up the platform, creates the app and starts it, then settles.
        /// </summary>
        public static TextHost Start(string[] args, TextWriter live = null)
        {
            string api = null, data = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--api" && i + 1 < args.Length) api = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else throw new ArgumentException($"unknown argument {args[i]} (use --api URL, --data DIR)");
            }
            if (data != null)
            {
                data = Path.GetFullPath(data);
                Directory.CreateDirectory(data);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            }

            var host = new TextHost { Live = live };
            host.ApiBaseUrl = api ?? StartApi();
            host.Loop = new MainLoop(host.Report);
            var started = host.Loop.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(host.Loop);
                Device.Info = new PhoneInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(Array.Empty<string>());
                Ticker.SetDefault(null);
                LoadReferencedAssemblies();
                // The empty type list registers no renderer, cell or image-source handler
                // attributes. On Android, Forms.Init passes those attribute types so that its
                // renderers can be found, but nothing here draws native views.
                Registrar.RegisterAll(System.Type.EmptyTypes);   // effects and style sheets, as Forms.Init does
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                host.Subscribe();
                try
                {
                    AppWiring.Configure(host.ApiBaseUrl);
                    host.App = AppWiring.CreateApp();
                }
                catch (Exception e) { host.Report(e); host.App = Application.Current; }
                if (host.App == null) return false;
                Application.Current = host.App;
                try { host.App.SendStart(); } catch (Exception e) { host.Report(e); }
                return true;
            });
            if (started) host.Settle();
            host.FirstScreen = host.Output(new StringBuilder());
            return host;
        }

        /// <summary>
        /// Loads the app's assemblies and the stand-ins' up front, as an app package would have them, so
        /// Forms finds every [assembly: Dependency] when it first scans (Device.GetAssemblies()).
        /// </summary>
        static void LoadReferencedAssemblies()
        {
            var seen = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            var pending = new Queue<Assembly>(new[] { typeof(TextHost).Assembly });
            while (pending.Count > 0)
                foreach (var name in pending.Dequeue().GetReferencedAssemblies())
                {
                    if (!seen.Add(name.Name)) continue;
                    try { pending.Enqueue(Assembly.Load(name)); } catch (Exception) { }
                }
        }

        /// <summary>
        /// The back end: when no --api URL is given, the host starts stubs/Api in this process on its
        /// default address.
        /// </summary>
        static string StartApi()
        {
            try
            {
                return TorreLor.Api.ApiServer.BaseUrl(TorreLor.Api.ApiServer.Start("http://127.0.0.1:45455/"));
            }
            catch (IOException)
            {
                // The default port is taken (another run): any free loopback port will do.
                var url = TorreLor.Api.ApiServer.BaseUrl(TorreLor.Api.ApiServer.Start("http://127.0.0.1:0/"));
                Console.WriteLine($"[host] port 45455 is taken; the back end is on {url}");
                return url;
            }
        }

        void Subscribe()
        {
            MessagingCenter.Subscribe<object, string>(this, StandIn.Message, (_, line) => Say(">> " + line));
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) => { lock (dialogs) dialogs.Add(a); });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, a) => { lock (dialogs) dialogs.Add(a); });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, a) => { lock (dialogs) dialogs.Add(a); });
        }

        void Say(string line)
        {
            if (Live != null) Live.WriteLine(line);
            else lines.Enqueue(line);
        }

        void Report(Exception e)
        {
            while (e is AggregateException a && a.InnerExceptions.Count == 1) e = a.InnerException;
            if (e is System.Reflection.TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            var where = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
            Say($"!! error {e.GetType().Name}: {e.Message}" + (where != null ? " " + where : ""));
            if (Environment.GetEnvironmentVariable("TORRELOR_HOST_TRACE") == "1") Say(e.ToString());
        }

        /// <summary>Runs one command, lets the app settle, and returns what was said and what the screen shows.</summary>
        public string Run(string command)
        {
            var output = new StringBuilder();
            command = (command ?? "").Trim();
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            try
            {
                var reply = Loop.Invoke(() => Execute(verb, rest));
                if (!string.IsNullOrEmpty(reply)) output.AppendLine(reply);
            }
            catch (Exception e) when (e is FormatException || e is UsageException || e is OverflowException) { output.AppendLine("!! " + e.Message); }
            catch (Exception e) { Report(e); }
            if (verb == "wait") Settle(1000, 30000, 5000); else Settle();
            return Output(output);
        }

        string Output(StringBuilder output)
        {
            while (lines.TryDequeue(out var line)) output.AppendLine(line);
            screen = Loop.Invoke(() =>
            {
                try { return Screen.Render(App, AppWiring.Popups(), DialogLines()); }
                catch (Exception e) { Report(e); return new Screen(); }
            }, quiet: true);
            while (lines.TryDequeue(out var line)) output.AppendLine(line);
            return output.Append(screen).ToString();
        }

        /// <summary>The number of the first item on the last screen whose line contains text (e.g. "[button] Log in"); 0 if none.</summary>
        public int NumberOf(string text) => screen.Targets.FirstOrDefault(t => t.Text.Contains(text, StringComparison.OrdinalIgnoreCase))?.Number ?? 0;

        /// <summary>Runs f on the main loop (to look at or change app state from a test).</summary>
        public T Invoke<T>(Func<T> f) => Loop.Invoke(f);

        /// <summary>
        /// Waits until the main loop has been idle for idleMs (longer, up to graceMs, while async void work
        /// is in flight and no dialog waits for an answer), or maxMs have passed. Meanwhile it plays the
        /// platform's part: pages appear and disappear, web views load their sources.
        /// </summary>
        public void Settle(int idleMs = 300, int maxMs = 10000, int graceMs = 1500)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < maxMs)
            {
                Thread.Sleep(20);
                if (!Loop.IsIdle) continue;
                if (Loop.Invoke(PlatformPass, quiet: true)) { Loop.BeginInvoke(() => { }); continue; }
                var idle = Loop.IdleMilliseconds;
                if (idle < idleMs) continue;
                bool waitingForDialog;
                lock (dialogs) waitingForDialog = dialogs.Count > 0 || openPicker != null;
                if (Loop.AsyncVoidInFlight > 0 && !waitingForDialog && idle < graceMs) continue;
                return;
            }
        }

        /// <summary>What the renderers do by themselves: enable pages, send Appearing/Disappearing, load web views.</summary>
        bool PlatformPass()
        {
            var changed = false;
            try
            {
                var app = App;
                if (app == null) return false;
                foreach (var page in AllPages(app).Where(p => !p.IsPlatformEnabled))
                {
                    page.IsPlatformEnabled = true;
                    changed = true;
                }
                var visible = Screen.VisibleChain(app);
                visible.AddRange(AppWiring.Popups());
                foreach (var gone in appeared.Where(p => !visible.Contains(p)).Reverse().ToList())
                {
                    appeared.Remove(gone);
                    gone.SendDisappearing();
                    changed = true;
                }
                foreach (var page in visible.Where(p => !appeared.Contains(p)).ToList())
                {
                    appeared.Add(page);
                    page.SendAppearing();
                    changed = true;
                }
                if (changed) return true;
                foreach (var page in visible) HookFocus(page);
                foreach (var web in visible.SelectMany(Screen.WebViews).ToList())
                {
                    var url = web.Source is UrlWebViewSource u ? u.Url : web.Source is HtmlWebViewSource h ? "html:" + h.GetHashCode() : null;
                    if (url == null || (loaded.TryGetValue(web, out var was) && was == url)) continue;
                    loaded[web] = url;
                    var address = web.Source is UrlWebViewSource ? url : (web.Source as HtmlWebViewSource)?.BaseUrl ?? "about:blank";
                    var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, address);
                    web.SendNavigating(navigating);
                    // Every navigation is reported as WebNavigationResult.Success without fetching
                    // the page. A real web view loads the address and can report a failure.
                    if (!navigating.Cancel) web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, address, WebNavigationResult.Success));
                    changed = true;
                }
                // A map's native view is ready once it is first on screen (the renderer's OnMapReady).
                foreach (var map in visible.SelectMany(Screen.Maps).Where(readyMaps.Add).ToList())
                {
                    AppWiring.MapReady(map);
                    changed = true;
                }
            }
            catch (Exception e) { Report(e); }
            return changed;
        }

        /// <summary>
        /// Renderers answer Focus(): the view gets focus, and a picker, date or time picker opens its dialog
        /// (shown as "!! picker ..." until answered). Hidden pickers opened from a tap are common.
        /// </summary>
        void HookFocus(Element e)
        {
            if (e is VisualElement v && !focusable.TryGetValue(v, out _))
            {
                focusable.Add(v, null);
                v.FocusChangeRequested += (sender, args) =>
                {
                    args.Result = true;
                    Focus(v, args.Focus);
                    if (v is Picker || v is DatePicker || v is TimePicker)
                        openPicker = args.Focus ? v : openPicker == v ? null : openPicker;
                };
            }
            foreach (var child in e.LogicalChildren.ToList()) HookFocus(child);
        }

        static IEnumerable<Page> AllPages(Application app)
        {
            IEnumerable<Page> Within(Page p)
            {
                if (p == null) yield break;
                yield return p;
                var inner = p switch
                {
                    NavigationPage n => n.Navigation.NavigationStack,
                    FlyoutPage f => new[] { f.Flyout, f.Detail },
                    TabbedPage t => t.Children,
                    CarouselPage c => c.Children.Cast<Page>(),
                    _ => Enumerable.Empty<Page>(),
                };
                foreach (var i in inner.ToList())
                    foreach (var x in Within(i)) yield return x;
            }
            var roots = new List<Page> { app.MainPage };
            if (app.MainPage != null) roots.AddRange(app.MainPage.Navigation.ModalStack);
            roots.AddRange(AppWiring.Popups());
            return roots.SelectMany(Within).Distinct().ToList();
        }

        IEnumerable<string> DialogLines()
        {
            lock (dialogs)
                return dialogs.Select(d => d switch
                {
                    AlertArguments a => $"!! alert \"{a.Title}\" {a.Message} [{string.Join(", ", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]",
                    ActionSheetArguments s => $"!! sheet \"{s.Title}\" [{string.Join(", ", (s.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null))}]",
                    PromptArguments p => $"!! prompt \"{p.Title}\" {p.Message} ({p.Placeholder}) [{p.Accept}, {p.Cancel}]",
                    _ => "",
                }).Concat(new[] { openPicker switch
                {
                    Picker p => $"!! picker \"{p.Title}\" [{string.Join(", ", p.Items.Select((item, i) => $"{i} {item}"))}]",
                    DatePicker d => $"!! date picker {d.Date:yyyy-MM-dd} (answer yyyy-MM-dd, {d.MinimumDate:yyyy-MM-dd}..{d.MaximumDate:yyyy-MM-dd})",
                    TimePicker t => $"!! time picker {t.Time:hh\\:mm} (answer HH:mm)",
                    _ => null,
                } }).Where(line => line != null).ToList();
        }

        // ---- commands (run on the main loop) ----

        string Execute(string verb, string rest)
        {
            var words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = words.Length > 1 ? words[1] : "";
            switch (verb)
            {
                case "tap": return Tap(Find(words));
                case "type": return Type(Find(words), arg);
                case "pick": return Pick(Find(words), arg);
                case "toggle": return Toggle(Find(words));
                case "back": return Back();
                case "answer": return Answer(rest);
                case "go": return Go(Find(words), arg);
                case "link":
                    if (!Uri.TryCreate(rest, UriKind.Absolute, out var uri)) throw new UsageException("link URL (an absolute URL)");
                    App.SendOnAppLinkRequestReceived(uri);
                    return null;
                case "push": AppWiring.Push(ParsePairs(rest)); return null;
                case "wait": case "": case "quit": return null;
                default: return Help;
            }
        }

        Target Find(string[] words)
        {
            if (words.Length == 0 || !int.TryParse(words[0], out var n) || n < 1 || n > screen.Targets.Count)
                throw new UsageException($"no item {(words.Length > 0 ? words[0] : "")} on the screen (1..{screen.Targets.Count})");
            return screen.Targets[n - 1];
        }

        static bool Disabled(Target t) => t.Subject is VisualElement v && !v.IsEnabled || t.Subject is Cell c && !c.IsEnabled || t.Subject is MenuItem m && !m.IsEnabled;

        string Tap(Target t)
        {
            if (Disabled(t)) return $"!! {t.Number} is disabled";
            switch (t.Kind)
            {
                case "button" when t.Subject is Button b: b.SendPressed(); b.SendReleased(); b.SendClicked(); return null;
                case "button" when t.Subject is ImageButton ib: ib.SendPressed(); ib.SendReleased(); ib.SendClicked(); return null;
                case "tap":
                    foreach (var tap in Screen.Taps((View)t.Subject)) tap.SendTapped((View)t.Subject);
                    return null;
                case "span":
                    foreach (var tap in Screen.Taps((Span)t.Subject)) tap.SendTapped((View)t.Owner);
                    return null;
                case "row":
                    var list = (ListView)t.Owner;
                    if (t.Group >= 0) list.NotifyRowTapped(t.Group, t.Index, (Cell)t.Subject);
                    else list.NotifyRowTapped(t.Index, (Cell)t.Subject);
                    return null;
                case "item":
                    var items = (SelectableItemsView)t.Owner;
                    if (items.SelectionMode == SelectionMode.Multiple)
                    {
                        var selected = items.SelectedItems.ToList();
                        if (!selected.Remove(t.Subject)) selected.Add(t.Subject);
                        items.UpdateSelectedItems(selected);
                    }
                    else ((IElementController)items).SetValueFromRenderer(SelectableItemsView.SelectedItemProperty, t.Subject);
                    return null;
                case "toolbar": case "action":
                    if (t.Subject is SwipeItem swipe) swipe.OnInvoked(); else ((IMenuItemController)t.Subject).Activate();
                    return null;
                case "back": return Back();
                case "refresh" when t.Subject is ListView refreshList: ((IListViewController)refreshList).SendRefreshing(); return null;
                case "refresh" when t.Subject is RefreshView refreshView:
                    ((IElementController)refreshView).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
                    return null;
                case "tab": ((TabbedPage)t.Owner).CurrentPage = (Page)t.Subject; return null;
                case "flyout": ((FlyoutPage)t.Subject).IsPresented = true; return null;
                case "switch": case "checkbox": return Toggle(t);
                default: return $"!! {t.Number} is {t.Kind}: use " + (t.Kind switch { "entry" or "editor" or "search" => "type", "web" => "go", _ => "pick" }) + " N ...";
            }
        }

        static void Focus(VisualElement v, bool focused) => ((IElementController)v).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        string Type(Target t, string text)
        {
            if (Disabled(t)) return $"!! {t.Number} is disabled";
            switch (t.Subject)
            {
                case InputView input when t.Kind is "entry" or "editor" or "search":
                    // The whole text arrives as one change, replacing what the field held. Typing
                    // on the phone edits the existing text and changes Text once per key, raising
                    // TextChanged each time.
                    if (input.MaxLength >= 0 && text.Length > input.MaxLength) text = text.Substring(0, input.MaxLength);
                    Focus(input, true);
                    ((IElementController)input).SetValueFromRenderer(InputView.TextProperty, text);
                    Focus(input, false);
                    // Completed is raised after every type command. On the phone, it is raised
                    // only when the person presses the keyboard's return or done key.
                    if (input is Entry entry) entry.SendCompleted();
                    else if (input is Editor editor) editor.SendCompleted();
                    else if (input is SearchBar search) search.OnSearchButtonPressed();
                    return null;
                case EntryCell cell:
                    cell.Text = text;
                    cell.SendCompleted();
                    return null;
                default: return $"!! {t.Number} is {t.Kind}, not a text field";
            }
        }

        string Pick(Target t, string value)
        {
            if (Disabled(t)) return $"!! {t.Number} is disabled";
            var inv = CultureInfo.InvariantCulture;
            switch (t.Subject)
            {
                case Picker picker:
                    var index = int.Parse(value, inv);
                    if (index < -1 || index >= picker.Items.Count) return $"!! index {index} is outside 0..{picker.Items.Count - 1}";
                    return Changing(picker, () => ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index));
                case DatePicker date:
                    var day = DateTime.ParseExact(value, "yyyy-MM-dd", inv);
                    if (day < date.MinimumDate || day > date.MaximumDate) return $"!! {value} is outside {date.MinimumDate:yyyy-MM-dd}..{date.MaximumDate:yyyy-MM-dd}";
                    return Changing(date, () => ((IElementController)date).SetValueFromRenderer(DatePicker.DateProperty, day));
                case TimePicker time:
                    var at = TimeSpan.ParseExact(value, "hh\\:mm", inv);
                    return Changing(time, () => ((IElementController)time).SetValueFromRenderer(TimePicker.TimeProperty, at));
                case Slider slider:
                    ((ISliderController)slider).SendDragStarted();
                    ((IElementController)slider).SetValueFromRenderer(Slider.ValueProperty, double.Parse(value, inv));
                    ((ISliderController)slider).SendDragCompleted();
                    return null;
                case Stepper stepper:
                    ((IElementController)stepper).SetValueFromRenderer(Stepper.ValueProperty, double.Parse(value, inv));
                    return null;
                case CarouselView carousel:
                    ((IElementController)carousel).SetValueFromRenderer(CarouselView.PositionProperty, int.Parse(value, inv) - 1);
                    return null;
                case Xamarin.RangeSlider.Forms.RangeSlider range:
                    // Dragging the thumbs: "lower,upper"; the renderer reports each thumb that moved.
                    var ends = value.Split(',');
                    if (ends.Length != 2) return "!! pick N lower,upper";
                    float lower = float.Parse(ends[0], inv), upper = float.Parse(ends[1], inv);
                    if (lower != range.LowerValue) range.OnLowerValueChanged(lower);
                    if (upper != range.UpperValue) range.OnUpperValueChanged(upper);
                    return null;
                case Xamarin.Forms.Maps.Map map:
                    // A pinch or pan: the map shows metres round the centre (or round lat,lng), as the native map reports it.
                    var parts = value.Split(',');
                    var centre = parts.Length == 3 ? new Xamarin.Forms.Maps.Position(double.Parse(parts[0], inv), double.Parse(parts[1], inv)) : map.VisibleRegion.Center;
                    map.MoveToRegion(Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(centre, Xamarin.Forms.Maps.Distance.FromMeters(double.Parse(parts[parts.Length - 1], inv))));
                    return null;
                default: return $"!! {t.Number} is {t.Kind}: pick works on pickers, dates, times, sliders, range sliders, steppers, carousels and maps";
            }
        }

        /// <summary>A picker dialog: the view gets focus, the value changes, the dialog closes.</summary>
        static string Changing(VisualElement v, Action change)
        {
            Focus(v, true);
            change();
            Focus(v, false);
            return null;
        }

        string Toggle(Target t)
        {
            if (Disabled(t)) return $"!! {t.Number} is disabled";
            switch (t.Subject)
            {
                case Switch s: ((IElementController)s).SetValueFromRenderer(Switch.IsToggledProperty, !s.IsToggled); return null;
                case CheckBox c: ((IElementController)c).SetValueFromRenderer(CheckBox.IsCheckedProperty, !c.IsChecked); return null;
                case SwitchCell sc: sc.On = !sc.On; return null;
                default: return $"!! {t.Number} is {t.Kind}, not a switch";
            }
        }

        /// <summary>The phone's back key: a popup first, then the top modal page, then the navigation stack (each page may refuse through OnBackButtonPressed).</summary>
        string Back()
        {
            object dialog;
            lock (dialogs) dialog = dialogs.LastOrDefault();
            if (dialog != null)
            {
                switch (dialog)
                {
                    case AlertArguments a: a.SetResult(false); break;
                    case ActionSheetArguments s: s.SetResult(s.Cancel); break;
                    case PromptArguments p: p.SetResult(null); break;
                }
                lock (dialogs) dialogs.Remove(dialog);
                return null;
            }
            if (openPicker != null)
            {
                var picker = openPicker;
                openPicker = null;
                Focus(picker, false);
                return null;
            }
            var popups = AppWiring.Popups();
            if (popups.Count > 0)
            {
                // A popup closes on back unless its own class overrides OnBackButtonPressed and refuses
                // (Page's own version would pop a modal page instead, which is not what a popup does).
                var top = popups[popups.Count - 1];
                var handler = top.GetType().GetMethod("OnBackButtonPressed", BindingFlags.Instance | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
                if (handler?.DeclaringType == typeof(Page) || !top.SendBackButtonPressed()) AppWiring.ClosePopup();
                return null;
            }
            var main = App?.MainPage;
            if (main == null) return "!! no page";
            var modals = main.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed()) _ = main.Navigation.PopModalAsync();
                return null;
            }
            // The app keeps running and no Sleep is sent. On Android, an unhandled back press at
            // the first page leaves the activity, and the app gets OnSleep.
            if (!main.SendBackButtonPressed()) return ">> back at the first page: the phone leaves the app";
            return null;
        }

        string Answer(string text)
        {
            object dialog;
            lock (dialogs)
            {
                dialog = dialogs.LastOrDefault();
            }
            if (dialog == null && openPicker != null)
            {
                var picker = openPicker;
                var target = new Target { Subject = picker, Kind = "picker" };
                if (picker is Picker p && !int.TryParse(text, out _))
                {
                    var index = p.Items.IndexOf(p.Items.FirstOrDefault(i => string.Equals(i, text, StringComparison.OrdinalIgnoreCase)));
                    if (index < 0) return "!! the picker's items are: " + string.Join(", ", p.Items);
                    text = index.ToString(CultureInfo.InvariantCulture);
                }
                var reply = Pick(target, text);
                if (reply == null) openPicker = null;
                return reply;
            }
            if (dialog == null) return "!! no alert, sheet, prompt or picker is open";
            bool Is(string button) => button != null && string.Equals(button, text, StringComparison.OrdinalIgnoreCase);
            switch (dialog)
            {
                case AlertArguments a:
                    if (Is(a.Accept)) a.SetResult(true);
                    else if (Is(a.Cancel)) a.SetResult(false);
                    else return $"!! the alert's buttons are: {string.Join(", ", new[] { a.Accept, a.Cancel }.Where(b => b != null))}";
                    break;
                case ActionSheetArguments s:
                    var choice = (s.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { s.Destruction, s.Cancel }).FirstOrDefault(Is);
                    if (choice == null) return "!! the sheet's buttons are: " + string.Join(", ", (s.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null));
                    s.SetResult(choice);
                    break;
                case PromptArguments p:
                    p.SetResult(Is(p.Cancel) ? null : text);
                    break;
            }
            lock (dialogs) dialogs.Remove(dialog);
            return null;
        }

        /// <summary>A web view navigates to url: Navigating first; unless cancelled, it loads the page and raises Navigated.</summary>
        string Go(Target t, string url)
        {
            if (!(t.Subject is WebView web)) return $"!! {t.Number} is {t.Kind}, not a web view";
            if (string.IsNullOrWhiteSpace(url)) return "!! go N url";
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            web.SendNavigating(navigating);
            if (navigating.Cancel) return null;
            loaded[web] = url;
            ((IElementController)web).SetValueFromRenderer(WebView.SourceProperty, source);
            loaded[web] = url;
            web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
            // A page on this machine (the back end's sign-on pages) may answer with a redirect, which the web view follows.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsLoopback && uri.Scheme.StartsWith("http"))
            {
                // Only loopback http(s) addresses are requested, and only to follow a redirect; no
                // page content is rendered. A real web view fetches and shows every address it
                // navigates to.
                using var client = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false });
                var location = client.GetAsync(uri).GetAwaiter().GetResult().Headers.Location;
                if (location != null) return Go(t, new Uri(uri, location).AbsoluteUri);
            }
            return null;
        }

        static IDictionary<string, object> ParsePairs(string text)
        {
            var data = new Dictionary<string, object>();
            foreach (var pair in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = pair.IndexOf('=');
                if (eq <= 0) throw new UsageException("push key=value ...");
                data[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return data;
        }

        /// <summary>Puts the app to sleep and stops listening; the loop thread is a background thread and ends with the process.</summary>
        public void Dispose()
        {
            try { Loop.Invoke(() => { App?.SendSleep(); return 0; }); } catch (Exception e) { Report(e); }
            MessagingCenter.Unsubscribe<object, string>(this, StandIn.Message);
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }
    }

    /// <summary>A command that does not fit the screen (no such item, wrong kind): printed as "!! message".</summary>
    public sealed class UsageException : Exception
    {
        public UsageException(string message) : base(message) { }
    }
}
