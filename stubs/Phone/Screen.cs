// Part of the phone stand-in: draws the app's current screen as numbered text lines, as a phone's
// renderers would draw it, and carries out a person's typed taps on it.
using System.Globalization;
using System.Reflection;
using System.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CheckBox = XLabs.Forms.Controls.CheckBox;

namespace PririDor.Phone;

public record Item(int Number, string Text, Element Element, object Target);

public static class Screen
{
    static readonly List<object> dialogs = new();
    static readonly PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    static List<Item> items = new();
    static List<Page> tabs = new();

    /// <summary>The pages that make up the screen, from MainPage to the top one.</summary>
    public static List<Page> Shown { get; private set; } = new();

    static Screen()
    {
        MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Screen), Page.AlertSignalName, (page, alert) => dialogs.Add(alert));
        MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Screen), Page.ActionSheetSignalName, (page, sheet) => dialogs.Add(sheet));
    }

    public static IReadOnlyList<Item> Items => items;

    public static object Dialog => dialogs.FirstOrDefault();

    public static bool WaitsOnPerson() => dialogs.Count > 0;

    /// <summary>The page on top: the top popup, else the current page of MainPage.</summary>
    public static Page Top(out MultiPage<Page> tabbed, out CarouselPage carousel)
    {
        tabbed = null;
        carousel = null;
        Page page = Application.Current.MainPage;
        var chain = new List<Page>();
        while (page != null)
        {
            chain.Add(page);
            if (page is NavigationPage navigation)
                page = navigation.CurrentPage;
            else if (page is TabbedPage tabbedPage)
                page = (tabbed = tabbedPage).CurrentPage;
            else if (page is CarouselPage carouselPage)
                page = (carousel = carouselPage).CurrentPage;
            else
                break;
        }
        if (PopupNavigation.PopupStack.Count > 0)
        {
            chain.Add(page = PopupNavigation.PopupStack[^1]);
            tabbed = null;
            carousel = null;
        }
        // A page gets its platform once it is shown, which also sends its pending alerts.
        foreach (var shown in chain)
            platformEnabled.SetValue(shown, true);
        Shown = chain;
        return page;
    }

    public static string Draw()
    {
        items = new List<Item>();
        var text = new StringBuilder();
        var page = Top(out var tabbed, out var carousel);
        if (page == null)
            return "(no page)";
        text.AppendLine($"== {page.Title ?? tabbed?.Title ?? (carousel ?? page).GetType().Name} ==");
        var toolbar = page.ToolbarItems.Concat(tabbed?.ToolbarItems ?? Enumerable.Empty<ToolbarItem>()).ToList();
        if (toolbar.Count > 0)
            text.AppendLine("toolbar: " + string.Join("  ", toolbar.Select(t => $"{Add(t.Text, null, t)}. {t.Text}")));
        tabs = tabbed?.Children.ToList() ?? carousel?.Children.Cast<Page>().ToList() ?? new List<Page>();
        if (tabs.Count > 0)
            text.AppendLine((tabbed != null ? "tabs: " : "slides: ") + string.Join("  ", tabs.Select((t, i) => $"{i + 1}{((tabbed?.CurrentPage ?? carousel.CurrentPage) == t ? "*" : "")} {t.Title}".TrimEnd())));
        Walk(page, "", Names(), text);
        switch (Dialog)
        {
            case AlertArguments alert:
                text.AppendLine($"alert: {alert.Title}: {alert.Message}  choices: {string.Join(" | ", new[] { alert.Accept, alert.Cancel }.Where(c => c != null))}");
                break;
            case ActionSheetArguments sheet:
                text.AppendLine($"action sheet: {sheet.Title}  choices: {string.Join(" | ", sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(c => c != null))}");
                break;
        }
        return text.ToString().TrimEnd();
    }

    static int Add(string text, Element element, object target = null)
    {
        items.Add(new Item(items.Count + 1, text, element, target ?? element));
        return items.Count;
    }

    // The x:Name of an element is the name of the page's field that holds it.
    static Dictionary<Element, string> Names() => Shown.SelectMany(page => page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
        .Select(f => (f.Name, Value: f.GetValue(page) as Element))).Where(f => f.Value != null).GroupBy(f => f.Value).ToDictionary(g => g.Key, g => g.First().Name);

    static bool HasTap(Element element) => element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static string Source(ImageSource source) => source switch
    {
        FileImageSource file => file.File,
        UriImageSource uri => uri.Uri?.ToString(),
        null => "",
        _ => "picture"
    };

    static void Walk(Element element, string indent, Dictionary<Element, string> names, StringBuilder text)
    {
        if (element is VisualElement visual && !visual.IsVisible)
            return;
        void Line(string line) => text.AppendLine($"{indent}{Add(line, element)}. {line}");
        var tap = HasTap(element) ? " [tap]" : "";
        switch (element)
        {
            case Label label:
                if (!string.IsNullOrEmpty(label.Text) || tap != "")
                    Line($"label \"{label.Text}\"{tap}");
                return;
            case Entry entry:
                names.TryGetValue(entry, out var name);
                Line($"entry {name} ({entry.Placeholder}): {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}{(entry.IsEnabled ? "" : " (disabled)")}".Replace("  ", " "));
                return;
            case Button button:
                Line($"button \"{button.Text?.Trim()}\"{(button.IsEnabled ? "" : " (disabled)")}");
                return;
            case Picker picker:
                Line($"picker {picker.Title}: {string.Join(", ", picker.Items.Select((p, i) => $"{i} {p}"))}  selected: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "none")}");
                return;
            case DatePicker date:
                Line($"date {date.Date:yyyy-MM-dd}");
                return;
            case TimePicker time:
                Line($"time {time.Time:hh\\:mm}");
                return;
            case CheckBox box:
                var boxText = (box.Checked ? box.CheckedText : box.UncheckedText) is { Length: > 0 } shown ? shown : box.DefaultText;
                Line($"[{(box.Checked ? "x" : " ")}] {boxText}".TrimEnd());
                return;
            case Image image:
                // A named image is one its page sets, so it is shown even with no tap.
                if (names.TryGetValue(image, out var imageName))
                    Line($"image {imageName}: {Source(image.Source)}{tap}");
                else if (tap != "")
                    Line($"image {Source(image.Source)}{tap}");
                return;
            case ActivityIndicator busy:
                if (busy.IsRunning)
                    Line("busy...");
                return;
            case ListView list:
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (var i = 0; i < rows.Count; i++)
                {
                    var cell = rows[i];
                    text.AppendLine($"{indent}{Add("row", list, (list, i, cell))}. row");
                    if (cell is ViewCell viewCell)
                        Walk(viewCell.View, indent + "    ", names, text);
                }
                return;
            case View view when tap != "":
                var inner = view.Descendants().OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)).ToList();
                if (inner.Count == 0)
                    inner = view.Descendants().OfType<Image>().Select(i => Source(i.Source)).ToList();
                Line(string.Join(" | ", inner) + tap);
                return;
        }
        foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            Walk(child, indent, names, text);
    }

    /// <summary>Carries out one typed command; answers why it could not, or null.</summary>
    public static string Do(string command)
    {
        var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return null;
        var verb = words[0];
        if (Dialog != null && verb != "answer")
            return "answer the open alert first";
        switch (verb)
        {
            case "answer":
                return Answer(command.Trim().Length > 7 ? command.Trim()[7..] : "");
            case "back":
                return Back();
            case "tab":
                if (words.Length < 2 || !int.TryParse(words[1], out var tab) || tab < 1 || tab > tabs.Count)
                    return "no such tab";
                if (tabs[tab - 1].Parent is TabbedPage tabbed)
                    tabbed.CurrentPage = tabs[tab - 1];
                else
                    ((CarouselPage)tabs[tab - 1].Parent).CurrentPage = (ContentPage)tabs[tab - 1];
                return null;
        }
        if (words.Length < 2 || !int.TryParse(words[1], out var number) || number < 1 || number > items.Count)
            return $"no item {(words.Length > 1 ? words[1] : "")} on this screen";
        var item = items[number - 1];
        var argument = words.Length > 2 ? words[2] : "";
        switch (verb)
        {
            case "tap":
                return Tap(item);
            case "type" when item.Element is Entry entry:
                if (!entry.IsEnabled)
                    return "that entry is disabled";
                // Typing sets the whole text in one assignment, so TextChanged fires once with the
                // full string. On a phone, Xamarin.Forms' entry renderer changes Text, and fires
                // TextChanged, at each keystroke.
                entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                entry.Text = argument;
                entry.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                return null;
            case "pick" when item.Element is Picker picker:
                if (!int.TryParse(argument, out var index) || index < 0 || index >= picker.Items.Count)
                    return "no such choice";
                picker.SelectedIndex = index;
                return null;
            case "date" when item.Element is DatePicker date:
                if (!DateTime.TryParseExact(argument, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                    return "a date is yyyy-MM-dd";
                date.Date = day;
                return null;
            case "time" when item.Element is TimePicker time:
                if (!TimeSpan.TryParseExact(argument, "hh\\:mm", CultureInfo.InvariantCulture, out var clock))
                    return "a time is HH:mm";
                time.Time = clock;
                return null;
            case "type" or "pick" or "date" or "time":
                return $"item {number} takes no {verb}";
        }
        return $"unknown command {verb}";
    }

    static string Tap(Item item)
    {
        switch (item.Target)
        {
            case ToolbarItem toolbarItem:
                ((IMenuItemController)toolbarItem).Activate();
                return null;
            case ValueTuple<ListView, int, Cell> row:
                row.Item1.NotifyRowTapped(row.Item2, row.Item3);
                return null;
            case Button button:
                if (!button.IsEnabled)
                    return "that button is disabled";
                ((IButtonController)button).SendClicked();
                return null;
            case CheckBox box:
                box.Checked = !box.Checked;
                return null;
            case View view when HasTap(view):
                foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    gesture.SendTapped(view);
                return null;
        }
        return "nothing to tap there";
    }

    static string Answer(string choice)
    {
        switch (Dialog)
        {
            case AlertArguments alert when choice == alert.Accept || choice == alert.Cancel:
                dialogs.Remove(alert);
                alert.SetResult(choice == alert.Accept);
                return null;
            case ActionSheetArguments sheet when sheet.Buttons.Contains(choice) || choice == sheet.Cancel || choice == sheet.Destruction:
                dialogs.Remove(sheet);
                sheet.SetResult(choice);
                return null;
            case null:
                return "no alert is open";
        }
        return "that is not one of the choices";
    }

    static string Back()
    {
        if (PopupNavigation.PopupStack.Count > 0)
        {
            PopupNavigation.PopAsync();
            return null;
        }
        Top(out _, out _);
        var last = Shown.OfType<NavigationPage>().LastOrDefault();
        // Back pops the last NavigationPage directly and skips Page.OnBackButtonPressed. Android's
        // back button reaches that method through SendBackButtonPressed, so a page's override of
        // it is never asked here. With one page left, this stub refuses, while Android's back
        // button leaves the app's screen.
        if (last == null || last.Navigation.NavigationStack.Count < 2)
            return "nothing to go back to";
        last.PopAsync();
        return null;
    }
}
