// Stand-in for Xamarin.Forms' Android renderers and the phone's screen and touch: which pages are
// drawn (appearing, IsPlatformEnabled, layout at the screen's size, web views loading), the page shown
// printed as text with a number on each element that can be acted on, and the commands that act on them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using ElneTo;
using Xamarin.Forms;

namespace DeviceStandIn
{
    class UserError : Exception
    {
        public UserError(string message) : base(message) { }
    }

    /// <summary>What a numbered element does; Hint says how to use it ("a button: tap {N}").</summary>
    class Act { public Action Tap, Pull; public Action<string> Type, Pick; public bool Enabled = true; public string Hint = "a button: tap {N}"; }

    class Screen
    {
        struct Line { public int Depth, Num; public string Text; }

        List<Page> appeared = new List<Page>();
        List<Line> lines = new List<Line>();
        List<Act> acts = new List<Act>();
        bool inert, collecting;

        static Page Main => Application.Current?.MainPage;

        static bool IsPopup(Page page) => page.GetType().FullName == "Rg.Plugins.Popup.Pages.PopupPage" || page.GetType().BaseType?.FullName == "Rg.Plugins.Popup.Pages.PopupPage";

        /// <summary>The pages drawn: the top modal page (and what is under a popup), else MainPage, with the pages inside.</summary>
        static List<Page> Drawn()
        {
            var pages = new List<Page>();
            if (Main == null)
                return pages;
            var modals = Main.Navigation.ModalStack.ToList();
            int first = modals.Count - 1;
            while (first >= 0 && IsPopup(modals[first]))
                first--;
            Collect(first >= 0 ? modals[first] : Main, pages);
            for (int i = first + 1; i < modals.Count; i++)
                Collect(modals[i], pages);
            return pages;
        }

        static void Collect(Page page, List<Page> pages)
        {
            if (page == null)
                return;
            pages.Add(page);
            if (page is MasterDetailPage md)
                Collect(md.Master, pages);
            Collect((page as MasterDetailPage)?.Detail ?? (page as NavigationPage)?.CurrentPage, pages);
        }

        /// <summary>From the top modal page or MainPage down to the page shown (a menu while it is open).</summary>
        static List<Page> ShownChain()
        {
            var chain = new List<Page>();
            for (var page = Main?.Navigation.ModalStack.LastOrDefault() ?? Main; page != null;)
            {
                chain.Add(page);
                page = page is MasterDetailPage md ? (md.IsPresented ? md.Master : md.Detail) : (page as NavigationPage)?.CurrentPage;
            }
            return chain;
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            yield return element;
            foreach (var child in Children(element))
                if (!(child is Page))
                    foreach (var descendant in Descendants(child))
                        yield return descendant;
        }

        static IEnumerable<Element> Children(Element element)
        {
            if (element is ListView list)
            {
                var controller = (IListViewController)list;
                return new[] { controller.HeaderElement }.Concat(Rows(list).Select(r => r.cell)).Concat(new[] { controller.FooterElement }).Where(e => e != null).ToList();
            }
            if (element is ViewCell cell)
                return cell.View == null ? new Element[0] : new Element[] { cell.View };
            return ((IElementController)element).LogicalChildren.ToList();
        }

        /// <summary>A list's cells as its renderer makes them; in a grouped list each group's header has index -1.</summary>
        static List<(Cell cell, int group, int index)> Rows(ListView list)
        {
            var rows = new List<(Cell, int, int)>();
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int g = 0; g < items.Count; g++)
            {
                if (!list.IsGroupingEnabled)
                {
                    rows.Add((items[g], -1, g));
                    continue;
                }
                var group = items.GetGroup(g);
                rows.Add((group.HeaderContent, g, -1));
                for (int i = 0; i < group.Count; i++)
                    rows.Add((group[i], g, i));
            }
            return rows;
        }

        /// <summary>
        /// Brings the drawn pages in step, as a platform does: Disappearing / Appearing when they
        /// change, IsPlatformEnabled and a layout at the screen's size for new elements, web views
        /// loading a new URL. True if anything was done (the app may have more work then).
        /// </summary>
        public bool Sync()
        {
            bool changed = false;
            var drawn = Drawn();
            var before = appeared;
            appeared = drawn;
            foreach (var page in Enumerable.Reverse(before).Where(p => !drawn.Contains(p)))
                Safe(page.SendDisappearing);
            foreach (var page in drawn.Where(p => !before.Contains(p)))
            {
                page.IsPlatformEnabled = true;
                Safe(page.SendAppearing);
            }
            changed = !before.SequenceEqual(drawn);
            foreach (var page in drawn)
                Safe(() => changed |= Draw(page));
            return changed;
        }

        /// <summary>
        /// An exception thrown by the app's code here is only written to the error stream, and the
        /// run goes on. On a phone, an exception left unhandled on the UI thread ends the app.
        /// </summary>
        static void Safe(Action action)
        {
            try { action(); }
            catch (Exception e) { Console.Error.WriteLine("Exception on the UI thread: " + e); }
        }

        static bool Draw(Page page)
        {
            var screen = new Rectangle(0, 0, App.ScreenWidth, App.ScreenHeight);
            var elements = Descendants(page).ToList();
            bool fresh = false;
            foreach (var visual in elements.OfType<VisualElement>())
                if (!visual.IsPlatformEnabled)
                    visual.IsPlatformEnabled = fresh = true;
            if (fresh)
            {
                if (page.Bounds != screen)
                    page.Layout(screen);
                else
                    page.ForceLayout();
                foreach (var element in elements)
                {
                    if (element is ViewCell cell && cell.View != null && cell.View.Width <= 0)
                        cell.View.Layout(new Rectangle(0, 0, screen.Width, cell.Height > 0 ? cell.Height : 60));
                    else if (element is Layout layout && layout.Width > 0)
                        layout.ForceLayout();
                }
            }
            foreach (var web in elements.OfType<WebView>())
                fresh |= Web.Update(web);
            return fresh;
        }

        public List<string> Render()
        {
            lines = new List<Line>();
            acts = new List<Act>();
            inert = false;
            var output = Program.TakeNotes().Select(n => "-- " + n).ToList();
            var dialog = Dialogs.Open.LastOrDefault();
            if (dialog != null)
            {
                var title = Clean(dialog.Title);
                var message = Clean(dialog.Message);
                Out(0, 0, "!! " + title + (title != "" && message != "" ? ": " : "") + message);
                for (int i = 0; i < dialog.Buttons.Count; i++)
                {
                    int choice = i;
                    Out(1, Add(new Act { Tap = () => { Dialogs.Open.Remove(dialog); dialog.Choose(choice); } }), "[" + Clean(dialog.Buttons[i]) + "]");
                }
                inert = true;
            }
            if (ImageUtil.Wanted != null)
                Out(0, 0, "!! The app asks to " + ImageUtil.Wanted + ": files PATH...");
            var chain = ShownChain();
            if (chain.Count == 0)
                Out(0, 0, "== (no page)");
            else
            {
                var page = chain.Last();
                Out(0, 0, "== " + (string.IsNullOrEmpty(page.Title) ? "" : Clean(page.Title) + " ") + "(" + page.GetType().Name + ")");
                foreach (var item in chain.SelectMany(p => p.ToolbarItems).Distinct())
                    Out(1, Add(new Act { Tap = ((IMenuItemController)item).Activate, Enabled = item.IsEnabled }),
                        "[" + (string.IsNullOrEmpty(item.Text) ? Image(item.IconImageSource) : Clean(item.Text)) + "]");
                foreach (var child in Children(page))
                    Walk(child, 1);
            }
            output.AddRange(lines.Select(l => (new string(' ', 2 * l.Depth) + (l.Num > 0 ? l.Num + " " : "") + l.Text).TrimEnd()));
            return output;
        }

        int Add(Act act)
        {
            if (inert || collecting)
                return 0;
            acts.Add(act);
            return acts.Count;
        }

        void Out(int depth, int num, string text) => lines.Add(new Line { Depth = depth, Num = num, Text = text });

        /// <summary>Keeps only the numbered lines that walk adds.</summary>
        List<string> TakeTexts(Action walk)
        {
            int mark = lines.Count;
            walk();
            var texts = lines.Skip(mark).Where(l => l.Num == 0).Select(l => l.Text).Where(t => t != "").ToList();
            var numbered = lines.Skip(mark).Where(l => l.Num != 0).ToList();
            lines.RemoveRange(mark, lines.Count - mark);
            lines.AddRange(numbered);
            return texts;
        }

        void Walk(Element element, int depth)
        {
            if (element is Page || element is VisualElement hidden && !hidden.IsVisible)
                return;
            var tap = Tapper(element);
            if (tap != null)
            {
                int num = collecting ? -1 : Add(new Act { Tap = tap, Enabled = Enabled(element) });
                Out(depth, num, "[" + (OwnText(element) ?? InnerText(element)) + "]" + Off(element));
                TakeTexts(() => { foreach (var child in Children(element)) Walk(child, depth + 1); });
                return;
            }
            if (element is Label label)
                Text(depth, LabelText(label));
            else if (element is Image image)
                Out(depth, 0, "[image " + Image(image.Source) + "]");
            else if (element is ActivityIndicator busy)
                Text(depth, busy.IsRunning ? "[busy]" : null);
            else if (element is WebView web)
            {
                Out(depth, 0, "[web" + (string.IsNullOrEmpty(Web.Shown(web)) ? "" : " " + Web.Shown(web)) + "]");
                foreach (var line in Script(Web.Ran(web)))
                    Out(depth + 1, 0, "js: " + line);
            }
            else if (element is Entry || element is Editor || element is SearchBar)
            {
                var input = (InputView)element;
                var text = input.Text ?? "";
                if (input is Entry entry && entry.IsPassword)
                    text = new string('*', text.Length);
                var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                Out(depth, Add(new Act { Type = t => TypeInto(input, t), Enabled = input.IsEnabled, Hint = "an entry: type {N} TEXT" }),
                    "<" + Clean(placeholder) + ">: " + Clean(text) + Off(input));
            }
            else if (element is Switch toggle)
                Out(depth, Add(new Act { Tap = () => toggle.IsToggled = !toggle.IsToggled, Enabled = toggle.IsEnabled }),
                    (toggle.IsToggled ? "(on) " : "(off) ") + SiblingText(toggle) + Off(toggle));
            else if (element is Picker picker)
            {
                var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                Out(depth, Add(new Act { Pick = c => Choose(picker, c), Enabled = picker.IsEnabled, Hint = "a picker: pick {N} CHOICE (" + string.Join(", ", picker.Items) + ")" }),
                    "{" + Clean(picker.Title) + "}: " + Clean(chosen) + Off(picker));
            }
            else if (element is ListView list)
                List(list, depth);
            else
            {
                // A wrapper of one view (ContentView, ScrollView, Frame, ...) does not indent it.
                var children = Children(element).ToList();
                Text(depth, OwnText(element) ?? (Icon(element) == null ? null : "[image " + Icon(element) + "]"));
                int inner = children.Count(c => c is VisualElement v && v.IsVisible) > 1 ? depth + 1 : depth;
                foreach (var child in children)
                    Walk(child, inner);
            }
        }

        void Text(int depth, string text)
        {
            if (!string.IsNullOrEmpty(text))
                Out(depth, 0, text);
        }

        void List(ListView list, int depth)
        {
            var controller = (IListViewController)list;
            if (controller.HeaderElement != null)
                Walk(controller.HeaderElement, depth + 1);
            if (list.IsPullToRefreshEnabled)
                Out(depth, Add(new Act { Pull = () => Pull(list), Enabled = list.IsEnabled, Hint = "a list: pull {N}" }), "(list)" + (list.IsRefreshing ? " [busy]" : ""));
            else if (list.IsRefreshing)
                Out(depth, 0, "[busy]");
            foreach (var (cell, group, index) in Rows(list))
                Row(list, cell, group, index, depth + 1);
            if (controller.FooterElement != null)
                Walk(controller.FooterElement, depth + 1);
        }

        void Row(ListView list, Cell cell, int group, int index, int depth)
        {
            if (cell == null || index < 0)
            {
                Text(depth, cell == null ? null : "-- " + CellText(cell, depth));
                return;
            }
            var controller = (IListViewController)list;
            Action tap = group < 0 ? () => controller.NotifyRowTapped(index, cell) : () => controller.NotifyRowTapped(group, index, cell);
            int num = Add(new Act { Tap = tap, Enabled = cell.IsEnabled });
            int at = lines.Count;
            var text = CellText(cell, depth + 1);
            lines.Insert(at, new Line { Depth = depth, Num = num, Text = "| " + text + (cell.IsEnabled ? "" : " (disabled)") });
            // Context actions are listed and numbered with their row, so they can be tapped at
            // once. On Android they show only after a long press on the row.
            foreach (var item in cell.ContextActions)
                Out(depth + 1, Add(new Act { Tap = ((IMenuItemController)item).Activate, Enabled = item.IsEnabled }), "[" + Clean(item.Text) + "]");
        }

        string CellText(Cell cell, int depth)
        {
            if (cell is TextCell textCell)
                return string.Join(" · ", new[] { textCell.Text, textCell.Detail }.Select(Clean).Where(t => t != ""));
            if (cell is ViewCell viewCell && viewCell.View != null)
                return string.Join(" · ", TakeTexts(() => Walk(viewCell.View, depth)));
            return "";
        }

        /// <summary>The texts inside a tappable view, else those of tappable views in it, else its images or icon, else its class.</summary>
        string InnerText(Element element)
        {
            int mark = lines.Count;
            bool was = collecting;
            collecting = true;
            foreach (var child in Children(element))
                Walk(child, 0);
            collecting = was;
            var inside = lines.Skip(mark).ToList();
            lines.RemoveRange(mark, lines.Count - mark);
            var words = inside.Where(l => l.Num == 0 && !l.Text.StartsWith("[image ")).Select(l => l.Text).ToList();
            if (words.Count == 0)
                words = inside.Where(l => l.Num != 0).Select(l => l.Text.Substring(1, l.Text.LastIndexOf(']') - 1)).ToList();
            if (words.Count == 0)
                words = inside.Select(l => l.Text.Substring(7, l.Text.Length - 8)).ToList();
            return words.Count > 0 ? string.Join(" ", words) : Icon(element) ?? element.GetType().Name;
        }

        static readonly string[] ClickEvents = { "Clicked", "OnClicked", "Click", "Tap", "Tapped" };

        /// <summary>What a tap on the element does: a button's click, its tap gestures, or a click event that has handlers.</summary>
        static Action Tapper(Element element)
        {
            if (element is Button button)
                return ((IButtonController)button).SendClicked;
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                return () => { foreach (var t in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) t.SendTapped(view); };
            // Views whose renderer raises a click event of their own (001's BasicButton, GestureFrame, ...).
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (var name in ClickEvents)
            {
                FieldInfo field = null;
                for (var type = element.GetType(); type != null && field == null; type = type.BaseType)
                    field = type.GetEvent(name, all | BindingFlags.DeclaredOnly) == null ? null : type.GetField(name, all | BindingFlags.DeclaredOnly);
                if (!(field?.GetValue(element) is Delegate handlers))
                    continue;
                var raise = new[] { "Raise" + name, "On" + name, "Send" + name }
                    .Select(m => element.GetType().GetMethod(m, all, null, Type.EmptyTypes, null)).FirstOrDefault(m => m != null);
                if (raise != null)
                    return () => raise.Invoke(element, null);
                return () => handlers.DynamicInvoke(handlers.Method.GetParameters()
                    .Select(p => p.ParameterType.IsInstanceOfType(element) ? element : p.ParameterType == typeof(EventArgs) ? EventArgs.Empty
                        : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            }
            return null;
        }

        /// <summary>The image of a view drawn by its own renderer (as BasicButton's LeftIcon).</summary>
        static string Icon(Element element)
        {
            var icon = element.GetType().GetProperties().Where(p => typeof(ImageSource).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
                .Select(p => p.GetValue(element) as ImageSource).FirstOrDefault(i => i != null);
            return icon == null ? null : Image(icon);
        }

        static bool Enabled(Element element) => !(element is VisualElement visual) || visual.IsEnabled;
        static string Off(Element element) => Enabled(element) ? "" : " (disabled)";

        static string OwnText(Element element)
        {
            if (element is Label label)
                return LabelText(label);
            var property = element.GetType().GetProperties().FirstOrDefault(p => p.Name == "Text" && p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0);
            var text = Clean((string)property?.GetValue(element));
            return text == "" ? null : text;
        }

        static string LabelText(Label label) =>
            Clean(label.FormattedText != null && label.FormattedText.Spans.Count > 0 ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);

        static string SiblingText(View view) =>
            string.Join(" ", ((IElementController)view.Parent)?.LogicalChildren.OfType<Label>().Where(l => l.IsVisible).Select(LabelText).Where(t => t != "") ?? new string[0]);

        static string Image(ImageSource source) =>
            source is FileImageSource file ? System.IO.Path.GetFileName(file.File) : source is UriImageSource uri ? uri.Uri?.ToString() : source is FontImageSource font ? Clean(font.Glyph) : source == null ? "none" : source.GetType().Name;

        /// <summary>One line of text: line breaks become spaces, icon-font glyphs (private use) become \uXXXX.</summary>
        /// <summary>
        /// The script a web view ran after loading, shortened: the pushes onto one array joined into one
        /// push (in the order of the first), the other statements counted.
        /// </summary>
        static IEnumerable<string> Script(string script)
        {
            if (string.IsNullOrEmpty(script))
                yield break;
            var pushes = Regex.Matches(script, @"([\w.\[\]]+)\.push\(([^()]*)\);");
            foreach (var push in pushes.GroupBy(m => m.Groups[1].Value))
                yield return push.Key + ".push(" + string.Join(", ", push.Select(m => m.Groups[2].Value)) + ")";
            var rest = Regex.Replace(script, @"([\w.\[\]]+)\.push\(([^()]*)\);", "").Split(';').Count(st => st.Trim() != "");
            yield return (pushes.Count > 0 ? rest + " more statements" : rest + " statements") + " (" + script.Length + " chars in all)";
        }

        static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            var clean = new StringBuilder();
            foreach (char c in Regex.Replace(text, @"\s*[\r\n]+\s*", " "))
                clean.Append(c >= '\uE000' && c <= '\uF8FF' ? "\\u" + ((int)c).ToString("X4") : c.ToString());
            return clean.ToString().Trim();
        }

        static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
            .GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        static void Focus(VisualElement view, bool focused) => ((IElementController)view).SetValueFromRenderer(IsFocusedKey, focused);

        /// <summary>As the keyboard does: focus, the text, then Done (focus leaves, Completed; a search bar searches).</summary>
        static void TypeInto(InputView input, string text)
        {
            Focus(input, true);
            // The whole text is set in one step, so TextChanged fires once. Typing on a phone's
            // keyboard changes Text, and raises TextChanged, at each keystroke, adding to the text
            // already there rather than replacing it.
            input.Text = text;
            if (input is SearchBar search)
                ((ISearchBarController)search).OnSearchButtonPressed();
            Focus(input, false);
            if (input is Entry entry)
                ((IEntryController)entry).SendCompleted();
            else if (input is Editor editor)
                ((IEditorController)editor).SendCompleted();
        }

        static void Choose(Picker picker, string choice)
        {
            int index = picker.Items.IndexOf(choice);
            if (index < 0)
                index = picker.Items.ToList().FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new UserError("no choice " + choice + " (choices: " + string.Join(", ", picker.Items) + ")");
            Focus(picker, true);
            picker.SelectedIndex = index;
            Focus(picker, false);
        }

        static void Pull(ListView list)
        {
            if (list.RefreshCommand?.CanExecute(null) == false)
                throw new UserError("the list cannot be refreshed now");
            ((IElementController)list).SetValueFromRenderer(ListView.IsRefreshingProperty, true);
            ((IListViewController)list).SendRefreshing();
        }

        /// <summary>The phone's back button: closes a dialog or the menu, else the page handles it, else the top modal page is popped.</summary>
        static void Back()
        {
            var dialog = Dialogs.Open.LastOrDefault();
            if (dialog != null)
            {
                Dialogs.Open.Remove(dialog);
                dialog.Cancel();
                return;
            }
            var modal = Main.Navigation.ModalStack.LastOrDefault();
            if (modal == null && Main is MasterDetailPage md && md.IsPresented)
                md.IsPresented = false;
            else if (!(modal ?? Main).SendBackButtonPressed() && modal != null)
                Main.Navigation.PopModalAsync();
        }

        public string Run(string command)
        {
            var parts = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return null;
            try
            {
                var verb = parts[0].ToLowerInvariant();
                if (Dialogs.Open.Count > 0 && verb != "tap" && verb != "back" && verb != "files")
                    throw new UserError("a dialog is open: tap one of its buttons, or back");
                switch (verb)
                {
                    case "tap": Get(parts, a => a.Tap).Tap(); break;
                    case "type": Get(parts, a => a.Type).Type(parts.Length > 2 ? parts[2] : ""); break;
                    case "pick": Get(parts, a => a.Pick).Pick(parts.Length > 2 ? parts[2] : ""); break;
                    case "pull": Get(parts, a => a.Pull).Pull(); break;
                    case "back": Back(); break;
                    case "menu":
                        if (!(Main is MasterDetailPage md))
                            throw new UserError("this page has no menu");
                        md.IsPresented = !md.IsPresented;
                        break;
                    case "files":
                        if (ImageUtil.Wanted == null)
                            throw new UserError("the app has not asked for pictures");
                        ImageUtil.Answer(Regex.Matches(command.Substring(parts[0].Length), "\"([^\"]*)\"|(\\S+)")
                            .Select(m => System.IO.Path.GetFullPath(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)).ToList());
                        break;
                    default:
                        throw new UserError("unknown command " + parts[0] + " (tap N, type N TEXT, pick N CHOICE, pull N, back, menu, files PATH..., quit)");
                }
            }
            catch (UserError e) { return e.Message; }
            catch (Exception e) { Console.Error.WriteLine("Exception on the UI thread: " + (e is TargetInvocationException t ? t.InnerException : e)); }
            return null;
        }

        Act Get(string[] parts, Func<Act, Delegate> does)
        {
            if (parts.Length < 2 || !int.TryParse(parts[1], out int num))
                throw new UserError(parts[0] + " needs the number of an element");
            if (num < 1 || num > acts.Count)
                throw new UserError("no element " + parts[1] + " on the screen");
            var act = acts[num - 1];
            if (does(act) == null)
                throw new UserError(num + " is " + act.Hint.Replace("{N}", num.ToString()));
            // A disabled element is refused with a message here. On a phone, a tap on a disabled
            // view does nothing.
            if (!act.Enabled)
                throw new UserError(num + " is disabled");
            return act;
        }
    }
}
