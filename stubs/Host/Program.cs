// Stand-in for the Silverlight browser plug-in: runs BELSATEC.Application, prints the visual tree as text and takes user commands from standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using BELSATEC.Core;

namespace Host
{
    /// <summary>
    /// Usage: Host [--out-of-browser] start-address. The main thread is the UI thread; a reader
    /// thread queues each line of standard input as a command. After each batch of UI work the
    /// tree is printed when its text changed.
    /// </summary>
    static class Program
    {
        static Dispatcher _dispatcher;
        static string _lastTree;
        static object _lastFocus;
        /// <summary>
        /// The page is laid out at 800 by 600 until a "window" command changes the size, whereas
        /// the Silverlight plug-in takes its size from its host element in the page or, out of
        /// browser, from its window.
        /// </summary>
        static Size _window = new Size(800, 600);
        static Point _mouse;
        static List<UIElement> _hovered = new List<UIElement>();
        static UIElement _pointed;
        static ManualResetEventSlim _typed = new ManualResetEventSlim(true);

        static int Main(string[] args)
        {
            bool outOfBrowser = args.Contains("--out-of-browser");
            string[] addresses = args.Where(a => a != "--out-of-browser").ToArray();
            Uri start = null;

            if (addresses.Length > 1 || (addresses.Length == 0 && !outOfBrowser) || (addresses.Length == 1 && !Uri.TryCreate(addresses[0], UriKind.Absolute, out start)))
            {
                Console.Error.WriteLine("usage: Host [--out-of-browser] <start-address>");
                return 2;
            }

            _dispatcher = Dispatcher.Install();
            Application.RunningOutOfBrowser = outOfBrowser;
            HtmlPage.Document.DocumentUri = start;
            Window.HostClose = () => Exit("window closed");
            _dispatcher.BeginInvoke(Start);
            new Thread(ReadCommands) { IsBackground = true, Name = "stdin" }.Start();

            while (true)
            {
                try
                {
                    _dispatcher.RunOne(-1);
                }
                catch (Exception e)
                {
                    Console.WriteLine("unhandled: {0}: {1}", e.GetType().FullName, MessageBox.OneLine(e.Message));
                }

                // Layout and the tree print run only once the dispatcher queue is empty, so a
                // chain of queued work all finishes before any layout pass, whereas Silverlight
                // also lays out on its own rendering ticks and can measure between queued items.
                if (_dispatcher.Pending == 0)
                {
                    try
                    {
                        Layout();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("unhandled: {0}: {1}", e.GetType().FullName, MessageBox.OneLine(e.Message));
                    }

                    PrintTree(false);
                }
            }
        }

        static void Start()
        {
            try
            {
                new BELSATEC.Application().RaiseStartup();
            }
            finally
            {
                Console.WriteLine("ready");
            }
        }

        // At the end of input the program keeps running; "quit" ends it. A command after a "type" waits until its text is typed.
        static void ReadCommands()
        {
            string line;

            while ((line = Console.In.ReadLine()) != null)
            {
                string command = line;
                _typed.Wait();

                if (Regex.IsMatch(line, @"^\s*type(\s|$)"))
                {
                    _typed.Reset();
                }

                _dispatcher.BeginInvoke(() => Execute(command));
            }
        }

        static void Execute(string line)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Application application = Application.Current;

            if (words.Length == 0)
            {
                return;
            }

            switch (words[0])
            {
                case "set":
                    Set(line);
                    break;
                case "click":
                    Click(words.Skip(1).ToArray());
                    break;
                case "key":
                    Key(words.Skip(1).ToArray());
                    break;
                case "type":
                    TypeText(Regex.Match(line, @"^\s*type\s?(.*)$").Groups[1].Value);
                    break;
                case "drag":
                    Drag(words.Skip(1).ToArray());
                    break;
                case "focus":
                    FocusCommand(words.Skip(1).ToArray());
                    break;
                case "answer":
                    MessageBoxResult answer;

                    if (words.Length != 2 || !Enum.TryParse(words[1], true, out answer) || answer == MessageBoxResult.None || !Enum.IsDefined(typeof(MessageBoxResult), answer))
                    {
                        Error("usage: answer OK|Cancel|Yes|No");
                    }
                    else
                    {
                        MessageBox.Answers.Enqueue(answer);
                    }

                    break;
                case "choose":
                    OpenFileDialog.Choices.Enqueue(line.Substring(line.IndexOf(' ') + 1).Trim());
                    break;
                case "close":
                    if (application != null && application.IsRunningOutOfBrowser && !application.MainWindow.RaiseClosing())
                    {
                        Console.WriteLine("close cancelled");
                    }
                    else
                    {
                        Exit("window closed");
                    }

                    break;
                case "install":
                case "uninstall":
                    if (application != null)
                    {
                        application.SetInstallState(words[0] == "install" ? InstallState.Installed : InstallState.NotInstalled);
                    }

                    break;
                case "script":
                    // What the page's script reads of a registered scriptable object: "script Bridge.IsAlive".
                    string[] member = words.Length == 2 ? words[1].Split('.') : new string[0];
                    object scriptable;
                    PropertyInfo scripted = null;
                    if (member.Length != 2 || !HtmlPage.ScriptableObjects.TryGetValue(member[0], out scriptable))
                    {
                        Error("usage: script OBJECT.MEMBER (a registered scriptable object)");
                    }
                    else if ((scripted = scriptable.GetType().GetProperty(member[1])) == null || !scripted.IsDefined(typeof(ScriptableMemberAttribute), true))
                    {
                        Error("{0} has no scriptable member '{1}'", member[0], member[1]);
                    }
                    else
                    {
                        Console.WriteLine("script: {0} = {1}", words[1], scripted.GetValue(scriptable));
                    }

                    break;
                case "window":
                    double width, height;

                    if (words.Length != 3 || !double.TryParse(words[1], out width) || !double.TryParse(words[2], out height))
                    {
                        Error("usage: window WIDTH HEIGHT");
                    }
                    else
                    {
                        _window = new Size(width, height);
                    }

                    break;
                case "layout":
                    UIElement placed = words.Length == 2 ? Find(words[1]) as UIElement : null;

                    if (placed == null)
                    {
                        Error("usage: layout ID (an element on the page)");
                    }
                    else
                    {
                        Layout();
                        Point p = placed.RootPosition;
                        Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "layout: {0} {1},{2} {3}x{4}", words[1], p.X, p.Y, placed.RenderSize.Width, placed.RenderSize.Height));
                    }

                    break;
                case "press":
                case "rclick":
                case "move":
                case "release":
                case "hover":
                case "dblclick":
                case "wheel":
                    Mouse(words);
                    break;
                case "tree":
                    PrintTree(true);
                    break;
                case "quit":
                    Exit(null);
                    break;
                default:
                    Error("unknown command '{0}'", words[0]);
                    break;
            }
        }

        static void Error(string format, params object[] args)
        {
            Console.WriteLine("error: " + string.Format(format, args));
        }

        static void Exit(string message)
        {
            try
            {
                if (Application.Current != null)
                {
                    Application.Current.RaiseExit();
                }
            }
            finally
            {
                if (message != null)
                {
                    Console.WriteLine(message);
                }

                Console.Out.Flush();
                Environment.Exit(0);
            }
        }

        #region Commands

        // set ID Property Value: the value is the rest of the line, converted to the property's type.
        static void Set(string line)
        {
            Match match = Regex.Match(line, @"^\s*set\s+(\S+)\s+(\S+)(?:\s(.*))?$");

            if (!match.Success)
            {
                Error("usage: set ID Property Value");
                return;
            }

            string id = match.Groups[1].Value;
            string name = match.Groups[2].Value;
            string text = match.Groups[3].Value;
            DependencyObject target = Find(id);
            PropertyInfo property = target != null ? XamlReader.FindProperty(target.GetType(), name) : null;

            if (target == null)
            {
                Error("no element '{0}'", id);
                return;
            }

            if (property == null || property.GetSetMethod() == null)
            {
                Error("{0} has no settable property '{1}'", target.GetType().Name, name);
                return;
            }

            object value;

            try
            {
                value = text == "{x:Null}" ? null : XamlReader.ConvertText(text, property.PropertyType, property, null, null);
            }
            catch (Exception e)
            {
                Error("'{0}' is not a {1} value: {2}", text, property.PropertyType.Name, e.Message);
                return;
            }

            // What the setter's handlers throw goes on to the application, as a user's input would.
            // A DatePicker's date is chosen in its calendar, which then closes.
            XamlReader.Invoke(() =>
            {
                if (target is DatePicker && name == "SelectedDate")
                {
                    ((DatePicker)target).Choose((DateTime?)value);
                }
                else
                {
                    property.SetValue(target, value);
                }

                return null;
            });
        }

        // click ID [Ctrl] [Shift] [Alt]: a button clicks when enabled; other elements get the mouse button down and up.
        static void Click(string[] words)
        {
            string id = words.Length > 0 ? words[0] : null;
            ModifierKeys modifiers;

            if (id == null || !TryParseModifiers(words.Skip(1), out modifiers))
            {
                Error("usage: click ID [Ctrl] [Shift] [Alt] [Apple]");
                return;
            }

            UIElement element = Find(id) as UIElement;

            if (element == null)
            {
                Error("no element '{0}'", id);
                return;
            }

            if (!element.IsLive || Ancestors(element).Any(e => e.Visibility != Visibility.Visible))
            {
                Error("'{0}' is not visible", id);
                return;
            }

            if (Ancestors(element).OfType<Control>().Any(c => !c.IsEnabled))
            {
                Error("'{0}' is disabled", id);
                return;
            }

            Control control = element as Control;

            if (control != null)
            {
                control.Focus();
            }

            // The pointer jumps to the element's centre without going through Hover, so no
            // MouseEnter or MouseLeave is raised on the way, and the click goes to this element
            // with no hit test; a real mouse in Silverlight raises those events as it moves and
            // hits the topmost element under the point.
            _mouse = Centre(element);
            _pointed = element;
            ButtonBase button = element as ButtonBase;
            Keyboard.Modifiers = modifiers;

            try
            {
                if (button != null)
                {
                    button.PerformClick();
                }
                else
                {
                    element.RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs { Position = _mouse });
                    ButtonUp(element);
                }
            }
            finally
            {
                Keyboard.Modifiers = ModifierKeys.None;
            }
        }

        /// <summary>
        /// press ID [X Y], move ID X Y, release [ID [X Y]], rclick ID [X Y] (the right button),
        /// hover ID (the mouse on the element, without moving it), dblclick ID, wheel ID DELTA. X Y are from the element's top left
        /// corner (its centre when left out). Events go to the element that captured the mouse,
        /// else to the element; MouseEnter and MouseLeave follow the element pointed at.
        /// </summary>
        static void Mouse(string[] words)
        {
            UIElement element = words.Length > 1 ? Find(words[1]) as UIElement : null;
            double x = 0, y = 0;
            bool at = words.Length == 4 && double.TryParse(words[2], out x) && double.TryParse(words[3], out y);

            if ((element == null && !(words[0] == "release" && words.Length == 1)) || (words[0] == "move" && !at) || (words[0] == "wheel" && (words.Length != 3 || !double.TryParse(words[2], out x))))
            {
                Error("usage: press ID [X Y] | move ID X Y | release [ID [X Y]] | rclick ID [X Y] | hover ID | dblclick ID | wheel ID DELTA");
                return;
            }

            if (element != null)
            {
                Point origin = element.RootPosition;
                _mouse = at ? new Point(origin.X + x, origin.Y + y) : Centre(element);
                _pointed = element;
                Hover(element);
            }

            // Events go to the capturing element or to the named one with no hit test, so an
            // element lying on top of that point never receives them, as it would in Silverlight.
            UIElement target = UIElement.Captured ?? element;

            switch (words[0])
            {
                case "press":
                    target.RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs { Position = _mouse, OriginalSource = element });
                    break;
                case "move":
                    target.RaiseRoutedEvent(UIElement.MouseMoveEvent, new MouseEventArgs { Position = _mouse, OriginalSource = element });
                    break;
                case "rclick":
                    // Only the right button's down event is raised, with no MouseRightButtonUp
                    // after it. In Silverlight a right click raises both, and an unhandled
                    // MouseRightButtonDown also opens the plug-in's own context menu, which never
                    // shows here.
                    target.RaiseRoutedEvent(UIElement.MouseRightButtonDownEvent, new MouseButtonEventArgs { Position = _mouse, OriginalSource = element });
                    break;
                case "release":
                    ButtonUp(target);
                    break;
                case "dblclick":
                    for (int i = 0; i < 2; i++)
                    {
                        element.RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs { Position = _mouse });
                        ButtonUp(element);
                    }

                    break;
                case "wheel":
                    element.RaiseRoutedEvent(UIElement.MouseWheelEvent, new MouseWheelEventArgs((int)x) { Position = _mouse });
                    break;
            }
        }

        // The button goes up where the mouse is; the capture ends with it, as in Silverlight.
        static void ButtonUp(UIElement element)
        {
            element.RaiseRoutedEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs { Position = _mouse, OriginalSource = _pointed });

            if (UIElement.Captured != null)
            {
                UIElement.Captured.ReleaseMouseCapture();
            }
        }

        // MouseLeave on the elements the mouse left, then MouseEnter on those it entered (neither bubbles).
        static void Hover(UIElement element)
        {
            List<UIElement> now = Ancestors(element).ToList();

            foreach (UIElement left in _hovered.Where(e => !now.Contains(e)).ToList())
            {
                left.RaiseRoutedEvent(UIElement.MouseLeaveEvent, new MouseEventArgs { Position = _mouse }, false);
            }

            foreach (UIElement entered in now.Where(e => !_hovered.Contains(e)).Reverse().ToList())
            {
                entered.RaiseRoutedEvent(UIElement.MouseEnterEvent, new MouseEventArgs { Position = _mouse }, false);
            }

            _hovered = now;
        }

        static Point Centre(UIElement element)
        {
            Point origin = element.RootPosition;

            return new Point(origin.X + element.RenderSize.Width / 2, origin.Y + element.RenderSize.Height / 2);
        }

        // key KEY [Ctrl] [Shift] [Alt]: key down then up on the focused element (else the page).
        static void Key(string[] words)
        {
            Key key;
            ModifierKeys modifiers;

            if (words.Length == 0 || !TryParseKey(words[0], out key) || !TryParseModifiers(words.Skip(1), out modifiers))
            {
                Error("usage: key KEY [Ctrl] [Shift] [Alt] [Apple]");
                return;
            }

            UIElement target = FocusManager.GetFocusedElement() as UIElement ?? (Application.Current != null ? Application.Current.RootVisual : null);

            if (target == null)
            {
                Error("nothing to send the key to");
                return;
            }

            Keyboard.Modifiers = modifiers;

            try
            {
                // Only KeyDown and KeyUp are raised. A real keystroke on a character key in
                // Silverlight would also raise TextInput, so text reaches an element only through
                // the "type" command.
                target.RaiseRoutedEvent(UIElement.KeyDownEvent, new KeyEventArgs(key));
                target.RaiseRoutedEvent(UIElement.KeyUpEvent, new KeyEventArgs(key));
            }
            finally
            {
                Keyboard.Modifiers = ModifierKeys.None;
            }
        }

        // type TEXT: each character is typed in the element focused then (else the page), as text input, once the UI work the one before started is done.
        static void TypeText(string text)
        {
            try
            {
                if (text.Length == 0)
                {
                    Error("usage: type TEXT");
                }

                foreach (char c in text)
                {
                    UIElement target = FocusManager.GetFocusedElement() as UIElement ?? (Application.Current != null ? Application.Current.RootVisual : null);

                    if (target == null)
                    {
                        Error("nothing to type in");
                        return;
                    }

                    // Each character raises only TextInput, with no KeyDown or KeyUp around it as
                    // a real keystroke in Silverlight would have, so handlers that watch KeyDown
                    // see nothing of typed text.
                    target.RaiseRoutedEvent(UIElement.TextInputEvent, new TextCompositionEventArgs(c.ToString()));

                    while (_dispatcher.Pending > 0)
                    {
                        _dispatcher.RunOne(0);
                    }
                }
            }
            finally
            {
                _typed.Set();
            }
        }

        // drag ID TARGET: the mouse button pressed on the element, moved on it and then on the target, released there.
        static void Drag(string[] words)
        {
            UIElement source = words.Length == 2 ? Find(words[0]) as UIElement : null;
            UIElement target = words.Length == 2 ? Find(words[1]) as UIElement : null;

            if (source == null || target == null)
            {
                Error("usage: drag ID TARGET (elements' ids)");
                return;
            }

            // The four events carry no position and ignore UIElement.Captured. The target
            // therefore gets the move and the release even when the source has captured the mouse,
            // where Silverlight would send both to the capturing source. Unlike ButtonUp, this
            // command never releases the capture afterwards.
            source.RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs());
            source.RaiseRoutedEvent(UIElement.MouseMoveEvent, new MouseEventArgs());
            target.RaiseRoutedEvent(UIElement.MouseMoveEvent, new MouseEventArgs());
            target.RaiseRoutedEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs());
        }

        // focus [ID]: moves the keyboard focus to the element, then prints which element has it.
        static void FocusCommand(string[] words)
        {
            Control control = words.Length == 1 ? Find(words[0]) as Control : null;

            if (words.Length > 1 || (words.Length == 1 && (control == null || !control.Focus())))
            {
                Error("usage: focus [ID] (a visible, enabled control)");
                return;
            }

            FrameworkElement focused = FocusManager.GetFocusedElement() as FrameworkElement;
            Console.WriteLine("focus: {0}", focused == null ? "none" : focused.GetType().Name + (Frame.GetId(focused) != null ? " #" + Frame.GetId(focused) : "") + (string.IsNullOrEmpty(focused.Name) ? "" : " name=" + focused.Name));
        }

        // Ctrl (or Control), Shift, Alt and Apple (Command), in any case and order.
        static bool TryParseModifiers(IEnumerable<string> words, out ModifierKeys modifiers)
        {
            modifiers = ModifierKeys.None;

            foreach (string word in words)
            {
                switch (word.ToLowerInvariant())
                {
                    case "ctrl":
                    case "control":
                        modifiers |= ModifierKeys.Control;
                        break;
                    case "shift":
                        modifiers |= ModifierKeys.Shift;
                        break;
                    case "alt":
                        modifiers |= ModifierKeys.Alt;
                        break;
                    case "apple":
                        modifiers |= ModifierKeys.Apple;
                        break;
                    default:
                        return false;
                }
            }

            return true;
        }

        // Key names ignore case; "5" is D5, and Esc, Return, Backspace and Control are accepted.
        static bool TryParseKey(string text, out Key key)
        {
            string name = text.Length == 1 && char.IsDigit(text[0]) ? "D" + text : text;
            string[] aliases = { "Esc", "Escape", "Return", "Enter", "Backspace", "Back", "Control", "Ctrl" };
            int alias = Array.FindIndex(aliases, a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));

            if (alias >= 0 && alias % 2 == 0)
            {
                name = aliases[alias + 1];
            }

            return Enum.TryParse(name, true, out key) && !name.All(char.IsDigit) && Enum.IsDefined(typeof(Key), key);
        }

        #endregion

        #region Tree

        static IEnumerable<UIElement> Roots()
        {
            if (Application.Current != null && Application.Current.RootVisual != null)
            {
                yield return Application.Current.RootVisual;
            }

            foreach (UIElement root in Popup.OpenRoots.ToList())
            {
                yield return root;
            }
        }

        static IEnumerable<DependencyObject> Descendants(DependencyObject d)
        {
            yield return d;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                foreach (DependencyObject descendant in Descendants(VisualTreeHelper.GetChild(d, i)))
                {
                    yield return descendant;
                }
            }
        }

        // The element and its parents up to the root (visual parent, else logical).
        static IEnumerable<UIElement> Ancestors(UIElement element)
        {
            for (UIElement e = element; e != null; e = VisualTreeHelper.GetParent(e) as UIElement ?? (e is FrameworkElement ? ((FrameworkElement)e).Parent as UIElement : null))
            {
                yield return e;
            }
        }

        // By Frame.Id, then by x:Name (the topmost window's first), then by caption, across the page
        // and the open windows; "ID@N" is the Nth element (from 1, in the printed order) that ID names.
        static DependencyObject Find(string id)
        {
            List<DependencyObject> all = Roots().SelectMany(Descendants).ToList();
            int at = id.LastIndexOf('@'), n;

            if (at > 0 && int.TryParse(id.Substring(at + 1), out n))
            {
                string name = id.Substring(0, at);

                return all.Where(d => Frame.GetId(d) == name || (d is FrameworkElement && ((FrameworkElement)d).Name == name) || (d is ContentControl && Equals(((ContentControl)d).Content, name))).ElementAtOrDefault(n - 1);
            }

            return all.FirstOrDefault(d => Frame.GetId(d) == id)
                ?? all.LastOrDefault(d => d is FrameworkElement && ((FrameworkElement)d).Name == id)
                ?? all.LastOrDefault(d => d is ContentControl && Equals(((ContentControl)d).Content, id))
                ?? ServerContentLoader.Current.GetVisualObjectById(id);
        }

        // The page in the window's size, then each open popup or window at its own size.
        static void Layout()
        {
            foreach (UIElement root in Roots().ToList())
            {
                root.UpdateLayout(root == Application.Current.RootVisual ? _window : new Size(double.PositiveInfinity, double.PositiveInfinity));
            }
        }

        static void PrintTree(bool always)
        {
            object focus = FocusManager.GetFocusedElement();

            if (focus != _lastFocus)
            {
                _lastFocus = focus;
                Console.WriteLine("focus: {0}", focus == null ? "none" : Frame.GetId((DependencyObject)focus) ?? (focus is FrameworkElement && ((FrameworkElement)focus).Name != "" ? ((FrameworkElement)focus).Name : focus.GetType().Name));
            }

            StringBuilder text = new StringBuilder();

            foreach (UIElement root in Roots())
            {
                Print(text, root, 0);
            }

            string tree = text.ToString();

            if (always || tree != _lastTree)
            {
                _lastTree = tree;
                Console.Write("--- page ---\n" + tree + "--- end ---\n");
            }
        }

        /// <summary>
        /// One line per element: type, #Frame.Id, name=, then what a user reads; a collapsed
        /// element is marked and its children left out.
        /// </summary>
        static void Print(StringBuilder text, DependencyObject d, int depth)
        {
            FrameworkElement element = d as FrameworkElement;
            string id = Frame.GetId(d);
            string name = element != null ? element.Name : d is Inline ? ((Inline)d).Name : null;
            text.Append(' ', depth * 2).Append(d.GetType().Name);

            if (!string.IsNullOrEmpty(id))
            {
                text.Append(" #").Append(id);
            }

            if (!string.IsNullOrEmpty(name))
            {
                text.Append(" name=").Append(name);
            }

            string shown = d is TextBlock ? ((TextBlock)d).Text : d is TextBox ? ((TextBox)d).Text : d is Run ? ((Run)d).Text : null;
            Value(text, "Text", shown);
            Value(text, "Content", d is ContentControl && ((ContentControl)d).Content is IConvertible ? Convert.ToString(((ContentControl)d).Content) : null);
            Value(text, "Source", d is Image && ((Image)d).Source != null ? ((Image)d).Source.ToString() : null);

            Value(text, "Background", d is Control && ((Control)d).Background != null ? ((Control)d).Background.ToString() : null);

            if (d is Control && !((Control)d).IsEnabled)
            {
                text.Append(" IsEnabled=False");
            }

            if (d is ChildWindow && ((ChildWindow)d).Title != null)
            {
                Value(text, "Title", ((ChildWindow)d).Title.ToString());
            }

            if (d is ToggleButton)
            {
                Value(text, "IsChecked", Convert.ToString(((ToggleButton)d).IsChecked) ?? "null");
            }

            ItemsControl itemsControl = d as ItemsControl;
            List<object> items = itemsControl != null ? itemsControl.ShownItems.Select(i => Member(i, itemsControl.DisplayMemberPath)).ToList() : new List<object>();
            Value(text, "Items", items.Count > 0 && items.All(i => i is string) ? string.Join("|", items) : null);

            if (d is Selector)
            {
                Value(text, "Selected", Convert.ToString(Member(((Selector)d).SelectedItem, itemsControl.DisplayMemberPath) ?? ((Selector)d).SelectedValue));
            }

            Dictionary<string, string> states = d is Control ? (Dictionary<string, string>)d.GetValue(VisualStateManager.CurrentStatesProperty) : null;
            Value(text, "States", states != null ? string.Join("|", states.Values) : null);

            Value(text, "Played", d is MediaElement && ((MediaElement)d).PlayCount > 0 ? ((MediaElement)d).PlayCount.ToString() : null);

            if (d is RangeBase)
            {
                Value(text, "Value", Convert.ToString(((RangeBase)d).Value, System.Globalization.CultureInfo.InvariantCulture));
            }

            if (d is UIElement && ((UIElement)d).Visibility == Visibility.Collapsed)
            {
                text.Append(" [collapsed]\n");
                return;
            }

            text.Append('\n');

            if (d is TextBlock)
            {
                foreach (Inline inline in ((TextBlock)d).Inlines)
                {
                    Print(text, inline, depth + 1);
                }
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                Print(text, VisualTreeHelper.GetChild(d, i), depth + 1);
            }
        }

        // The item's member of that name (DisplayMemberPath), else the item.
        static object Member(object item, string name)
        {
            PropertyInfo property = item != null && !string.IsNullOrEmpty(name) ? item.GetType().GetProperty(name) : null;

            return property != null ? property.GetValue(item) : item;
        }

        static void Value(StringBuilder text, string name, string value)
        {
            if (value != null)
            {
                text.Append(' ').Append(name).Append("=\"").Append(MessageBox.OneLine(value)).Append('"');
            }
        }

        #endregion
    }
}
