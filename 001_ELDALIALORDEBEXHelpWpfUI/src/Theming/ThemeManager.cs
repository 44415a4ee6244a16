/*
 * Applies a light or dark look to WPF windows by walking their logical tree, assigning brushes and
 * building styles and templates in code, and swapping a merged theme resource dictionary. The
 * chosen theme lives in one static field that every entry point reads, and SetTheme re-applies it
 * to each open window. For each window, ApplyTheme runs the content pass and then the title-bar
 * pass, which passes DWM attributes through DwmSetWindowAttribute. The title-bar pass is deferred
 * until the window has a native handle. All brushes are shared, frozen statics, so the same
 * instances are reused across windows and calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace ELDALIA.LORDEBEX.Help.Wpf.UI.Theming;

public static partial class ThemeManager
{
    /// <summary>
    /// DWM window attribute ids passed as the attribute argument of DwmSetWindowAttribute; both
    /// dark-mode ids are written on every title-bar update.
    /// </summary>
    private const int DwmwaUseImmersiveDarkModeBefore20H1 = 19;
    private const int DwmwaUseImmersiveDarkMode = 20;
    private const int DwmwaCaptionColor = 35;
    private const int DwmwaTextColor = 36;

    /// <summary>
    /// Process-wide theme state read by ApplyTheme; starts as Dark, so windows themed before any
    /// SetTheme call get the dark palette.
    /// </summary>
    private static AppTheme _currentTheme = AppTheme.Dark;

    /// <summary>
    /// Dark palette shared by every themed window; a brush is reused across windows and calls
    /// rather than created per element.
    /// </summary>
    private static readonly SolidColorBrush DarkWindowBrush = CreateFrozenBrush(32, 32, 32);
    private static readonly SolidColorBrush DarkPanelBrush = CreateFrozenBrush(25, 25, 25);
    private static readonly SolidColorBrush DarkControlBrush = CreateFrozenBrush(45, 45, 45);
    private static readonly SolidColorBrush DarkBorderBrush = CreateFrozenBrush(70, 70, 70);
    private static readonly SolidColorBrush DarkTextBrush = CreateFrozenBrush(255, 255, 255);
    private static readonly SolidColorBrush DarkAccentBrush = CreateFrozenBrush(120, 180, 255);

    /// <summary>
    /// Light palette; hover and pressed brushes exist only here because the dark button reuses its
    /// control and panel brushes for those states.
    /// </summary>
    private static readonly SolidColorBrush LightWindowBrush = CreateFrozenBrush(250, 250, 250);
    private static readonly SolidColorBrush LightPanelBrush = CreateFrozenBrush(255, 255, 255);
    private static readonly SolidColorBrush LightTextBrush = CreateFrozenBrush(32, 32, 32);
    private static readonly SolidColorBrush LightBorderBrush = CreateFrozenBrush(173, 173, 173);
    private static readonly SolidColorBrush LightAccentBrush = CreateFrozenBrush(0, 102, 204);
    private static readonly SolidColorBrush LightButtonHoverBrush = CreateFrozenBrush(229, 243, 255);
    private static readonly SolidColorBrush LightButtonPressedBrush = CreateFrozenBrush(204, 228, 247);

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(
        IntPtr hwnd,
        int attribute,
        ref int value,
        int size);

    public static AppTheme CurrentTheme => _currentTheme;

    /// <summary>
    /// Themes both the window content and the native title bar for the stored theme, so it can be
    /// called on any window, including one not yet shown.
    /// </summary>
    public static void ApplyTheme(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);

        var dark = CurrentTheme == AppTheme.Dark;

        if (dark)
        {
            ApplyDarkTheme(window);
            ApplyDarkTitleBar(window);
        }
        else
        {
            ApplyLightTheme(window);
            ApplyLightTitleBar(window);
        }
    }

    /// <summary>
    /// Stores the theme first, so even without a running Application the choice is kept and applied
    /// by later ApplyTheme calls.
    /// </summary>
    public static void SetTheme(AppTheme theme)
    {
        _currentTheme = theme;

        if (Application.Current == null)
        {
            return;
        }

        // Re-applies to every window the Application currently lists; windows created afterwards
        // are themed only when ApplyTheme is called on them.
        foreach (Window window in Application.Current.Windows)
        {
            ApplyTheme(window);
        }
    }

    public static void ApplyDarkTheme(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);

        // Swapping the merged dictionary first lets resources the window looks up pick the new
        // theme before the direct brush assignments below.
        ApplyThemeResources(window, "Themes/DarkResources.xaml");

        window.Background = DarkWindowBrush;
        window.Foreground = DarkTextBrush;

        // The window itself is styled by the two assignments above; the tree walk starts at its
        // children.
        ApplyThemeToChildren(window, true);
    }

    public static void ApplyLightTheme(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);

        ApplyThemeResources(window, "Themes/LightResources.xaml");

        window.Background = LightWindowBrush;
        window.Foreground = LightTextBrush;

        ApplyThemeToChildren(window, false);
    }

    /// <summary>
    /// Depth-first walk over the logical tree: each child is styled before its own children, so a
    /// nested Panel gets its background before its contents are visited. Template-generated visuals
    /// are not part of this tree and are not reached.
    /// </summary>
    private static void ApplyThemeToChildren(DependencyObject parent, bool dark)
    {
        foreach (var child in LogicalTreeHelper.GetChildren(parent))
        {
            // Logical children can be plain content such as strings; those are skipped and not
            // descended into.
            if (child is not DependencyObject dependencyObject)
            {
                continue;
            }

            if (dark)
            {
                ApplyDarkThemeToDependencyObject(dependencyObject);
            }
            else
            {
                ApplyLightThemeToDependencyObject(dependencyObject);
            }

            ApplyThemeToChildren(dependencyObject, dark);
        }
    }

    /// <summary>
    /// An element whose Tag reads "NoDark" in any casing keeps its own foreground; backgrounds and
    /// borders are still themed. Only FrameworkElement is checked, so a Hyperlink never matches and
    /// always gets the accent brush.
    /// </summary>
    private static bool ShouldSkipThemeStyling(DependencyObject dependencyObject)
    {
        return dependencyObject is FrameworkElement frameworkElement &&
            string.Equals(frameworkElement.Tag?.ToString(), "NoDark", StringComparison.OrdinalIgnoreCase);
    }

    private static void ApplyDarkThemeToDependencyObject(DependencyObject dependencyObject)
    {
        var skipForeground = ShouldSkipThemeStyling(dependencyObject);

        // Case order matters: Button, DatePicker, CheckBox, Label, Menu, MenuItem and Separator
        // are all Controls and must match before the Control catch-all.
        switch (dependencyObject)
        {
            // Buttons get a full Style instead of local values, so the hover and pressed triggers
            // can still change the background.
            case Button button:
                StyleDarkButtonCore(button, skipForeground);
                break;

            case TextBox textBox:
                textBox.Background = DarkControlBrush;
                textBox.BorderBrush = DarkBorderBrush;
                textBox.CaretBrush = DarkTextBrush;

                if (!skipForeground)
                {
                    textBox.Foreground = DarkTextBrush;
                }
                break;

            case PasswordBox passwordBox:
                passwordBox.Background = DarkControlBrush;
                passwordBox.BorderBrush = DarkBorderBrush;

                if (!skipForeground)
                {
                    passwordBox.Foreground = DarkTextBrush;
                }
                break;

            case ComboBox comboBox:
                comboBox.Background = DarkControlBrush;
                comboBox.BorderBrush = DarkBorderBrush;

                if (!skipForeground)
                {
                    comboBox.Foreground = DarkTextBrush;
                }
                break;

            case Label label:
                label.Background = Brushes.Transparent;

                if (!skipForeground)
                {
                    label.Foreground = DarkTextBrush;
                }
                break;

            case TextBlock textBlock:
                if (!skipForeground)
                {
                    textBlock.Foreground = DarkTextBrush;
                }
                break;

            // Hyperlink ignores the skip flag and always takes the accent brush.
            case Hyperlink hyperlink:
                hyperlink.Foreground = DarkAccentBrush;
                break;

            case Panel panel:
                panel.Background = DarkWindowBrush;
                break;

            // DatePicker and CheckBox are themed without consulting the skip flag, so "NoDark"
            // does not preserve their foreground.
            case DatePicker datePicker:
                StyleDarkDatePicker(datePicker);
                break;

            case CheckBox checkBox:
                StyleDarkCheckBox(checkBox);
                break;

            // Menus, menu items and separators are deliberately left untouched so the Control case
            // does not repaint them.
            case Menu:
            case MenuItem:
            case Separator:
                break;

            // Catch-all for any other Control, such as a ListBox, which gets the window background
            // and text brush as local values.
            case Control control:
                control.Background = DarkWindowBrush;

                if (!skipForeground)
                {
                    control.Foreground = DarkTextBrush;
                }
                break;
        }
    }

    /// <summary>
    /// Mirrors the dark pass case for case with the light palette; keep the two switches in step
    /// when adding a control type.
    /// </summary>
    private static void ApplyLightThemeToDependencyObject(DependencyObject dependencyObject)
    {
        var skipForeground = ShouldSkipThemeStyling(dependencyObject);

        switch (dependencyObject)
        {
            case Button button:
                StyleLightButtonCore(button, skipForeground);
                break;

            case TextBox textBox:
                textBox.Background = LightPanelBrush;
                textBox.BorderBrush = LightBorderBrush;
                textBox.CaretBrush = LightTextBrush;

                if (!skipForeground)
                {
                    textBox.Foreground = LightTextBrush;
                }
                break;

            case PasswordBox passwordBox:
                passwordBox.Background = LightPanelBrush;
                passwordBox.BorderBrush = LightBorderBrush;

                if (!skipForeground)
                {
                    passwordBox.Foreground = LightTextBrush;
                }
                break;

            case ComboBox comboBox:
                comboBox.Background = LightPanelBrush;
                comboBox.BorderBrush = LightBorderBrush;

                if (!skipForeground)
                {
                    comboBox.Foreground = LightTextBrush;
                }
                break;

            case Label label:
                label.Background = Brushes.Transparent;

                if (!skipForeground)
                {
                    label.Foreground = LightTextBrush;
                }
                break;

            case TextBlock textBlock:
                if (!skipForeground)
                {
                    textBlock.Foreground = LightTextBrush;
                }
                break;

            case Hyperlink hyperlink:
                hyperlink.Foreground = LightAccentBrush;
                break;

            case Panel panel:
                panel.Background = LightWindowBrush;
                break;

            case DatePicker datePicker:
                StyleLightDatePicker(datePicker);
                break;

            case CheckBox checkBox:
                StyleLightCheckBox(checkBox);
                break;

            case Menu:
            case MenuItem:
            case Separator:
                break;

            case Control control:
                control.Background = LightWindowBrush;

                if (!skipForeground)
                {
                    control.Foreground = LightTextBrush;
                }
                break;
        }
    }

    /// <summary>
    /// Public entry always applies the text brush; only the tree pass honours the "NoDark" tag.
    /// </summary>
    public static void StyleDarkButton(Button button)
    {
        ArgumentNullException.ThrowIfNull(button);

        StyleDarkButtonCore(button, false);
    }

    /// <summary>
    /// Builds a new Style each call and assigns it, replacing any Style the button already had.
    /// Style triggers outrank style setters, so hover and pressed backgrounds override the base
    /// one. A local Background set on the button elsewhere would outrank both.
    /// </summary>
    private static void StyleDarkButtonCore(Button button, bool skipForeground)
    {
        var buttonStyle = new Style(typeof(Button));

        buttonStyle.Setters.Add(new Setter(
            Control.BackgroundProperty,
            DarkWindowBrush));

        buttonStyle.Setters.Add(new Setter(
            Control.BorderBrushProperty,
            DarkBorderBrush));

        buttonStyle.Setters.Add(new Setter(
            Control.BorderThicknessProperty,
            new Thickness(1)));

        buttonStyle.Setters.Add(new Setter(
            Control.PaddingProperty,
            new Thickness(10, 4, 10, 4)));

        buttonStyle.Setters.Add(new Setter(
            Control.CursorProperty,
            Cursors.Hand));

        if (!skipForeground)
        {
            buttonStyle.Setters.Add(new Setter(
                Control.ForegroundProperty,
                DarkTextBrush));
        }

        var mouseHoverTrigger = new Trigger
        {
            Property = UIElement.IsMouseOverProperty,
            Value = true
        };

        mouseHoverTrigger.Setters.Add(new Setter(
            Control.BackgroundProperty,
            DarkControlBrush));

        var pressedTrigger = new Trigger
        {
            Property = ButtonBase.IsPressedProperty,
            Value = true
        };

        pressedTrigger.Setters.Add(new Setter(
            Control.BackgroundProperty,
            DarkPanelBrush));

        // Pressed is added after hover; when both are true, as while the mouse is held down over
        // the button, the later trigger wins and the pressed brush shows.
        buttonStyle.Triggers.Add(mouseHoverTrigger);
        buttonStyle.Triggers.Add(pressedTrigger);

        button.Style = buttonStyle;
    }

    public static void StyleLightButton(Button button)
    {
        ArgumentNullException.ThrowIfNull(button);

        StyleLightButtonCore(button, false);
    }

    /// <summary>
    /// Same structure as the dark button, with the light palette and its dedicated hover and
    /// pressed brushes.
    /// </summary>
    private static void StyleLightButtonCore(Button button, bool skipForeground)
    {
        var buttonStyle = new Style(typeof(Button));

        buttonStyle.Setters.Add(new Setter(
            Control.BackgroundProperty,
            LightWindowBrush));

        buttonStyle.Setters.Add(new Setter(
            Control.BorderBrushProperty,
            LightBorderBrush));

        buttonStyle.Setters.Add(new Setter(
            Control.BorderThicknessProperty,
            new Thickness(1)));

        buttonStyle.Setters.Add(new Setter(
            Control.PaddingProperty,
            new Thickness(10, 4, 10, 4)));

        buttonStyle.Setters.Add(new Setter(
            Control.CursorProperty,
            Cursors.Hand));

        if (!skipForeground)
        {
            buttonStyle.Setters.Add(new Setter(
                Control.ForegroundProperty,
                LightTextBrush));
        }

        var mouseHoverTrigger = new Trigger
        {
            Property = UIElement.IsMouseOverProperty,
            Value = true
        };

        mouseHoverTrigger.Setters.Add(new Setter(
            Control.BackgroundProperty,
            LightButtonHoverBrush));

        var pressedTrigger = new Trigger
        {
            Property = ButtonBase.IsPressedProperty,
            Value = true
        };

        pressedTrigger.Setters.Add(new Setter(
            Control.BackgroundProperty,
            LightButtonPressedBrush));

        buttonStyle.Triggers.Add(mouseHoverTrigger);
        buttonStyle.Triggers.Add(pressedTrigger);

        button.Style = buttonStyle;
    }

    /// <summary>
    /// Restyles only the buttons beneath parent, leaving other elements and parent itself as they
    /// are.
    /// </summary>
    public static void StyleDarkButtons(DependencyObject parent)
    {
        ArgumentNullException.ThrowIfNull(parent);

        StyleThemeButtons(parent, true);
    }

    public static void StyleLightButtons(DependencyObject parent)
    {
        ArgumentNullException.ThrowIfNull(parent);

        StyleThemeButtons(parent, false);
    }

    /// <summary>
    /// Recursion continues below a Button too, so buttons nested in a button's logical content are
    /// also styled.
    /// </summary>
    private static void StyleThemeButtons(DependencyObject parent, bool dark)
    {
        foreach (var child in LogicalTreeHelper.GetChildren(parent))
        {
            var dependencyObject = child as DependencyObject;

            if (dependencyObject == null)
            {
                continue;
            }

            if (dependencyObject is Button button)
            {
                if (dark)
                {
                    StyleDarkButton(button);
                }
                else
                {
                    StyleLightButton(button);
                }
            }

            StyleThemeButtons(dependencyObject, dark);
        }
    }

    /// <summary>
    /// Turns on immersive dark mode for the native frame and, on newer builds, sets explicit
    /// caption and caption-text colours.
    /// </summary>
    public static void ApplyDarkTitleBar(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);

        var hwnd = new WindowInteropHelper(window).Handle;

        // Before SourceInitialized the window has no HWND; the call re-runs itself from that event
        // once the handle exists.
        if (hwnd == IntPtr.Zero)
        {
            window.SourceInitialized += (_, _) =>
            {
                ApplyDarkTitleBar(window);
            };

            return;
        }

        // Passed by reference as a 4-byte BOOL; 1 enables dark mode.
        var useDarkMode = 1;

        DwmSetWindowAttribute(
            hwnd,
            DwmwaUseImmersiveDarkMode,
            ref useDarkMode,
            sizeof(int));

        // The same flag is also written under the older attribute id, so builds that only know
        // that id still switch.
        DwmSetWindowAttribute(
            hwnd,
            DwmwaUseImmersiveDarkModeBefore20H1,
            ref useDarkMode,
            sizeof(int));

        // Caption and text colours are only set from build 22000 up; on earlier builds only the
        // dark-mode flag is sent.
        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000))
        {
            // DWM reads these as COLORREF values with red in the low byte; each byte here is
            // equal, so the order does not change the colour.
            var captionColor = 0x202020;
            var textColor = 0xFFFFFF;

            DwmSetWindowAttribute(
                hwnd,
                DwmwaCaptionColor,
                ref captionColor,
                sizeof(int));

            DwmSetWindowAttribute(
                hwnd,
                DwmwaTextColor,
                ref textColor,
                sizeof(int));
        }
    }

    /// <summary>
    /// Same sequence as the dark title bar, with the flag cleared and light caption colours.
    /// </summary>
    public static void ApplyLightTitleBar(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);

        var hwnd = new WindowInteropHelper(window).Handle;

        if (hwnd == IntPtr.Zero)
        {
            window.SourceInitialized += (_, _) =>
            {
                ApplyLightTitleBar(window);
            };

            return;
        }

        // 0 clears dark mode so the frame returns to the light look after a dark one.
        var useDarkMode = 0;

        DwmSetWindowAttribute(
            hwnd,
            DwmwaUseImmersiveDarkMode,
            ref useDarkMode,
            sizeof(int));

        DwmSetWindowAttribute(
            hwnd,
            DwmwaUseImmersiveDarkModeBefore20H1,
            ref useDarkMode,
            sizeof(int));

        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000))
        {
            var captionColor = 0xFFFFFF;
            var textColor = 0x000000;

            DwmSetWindowAttribute(
                hwnd,
                DwmwaCaptionColor,
                ref captionColor,
                sizeof(int));

            DwmSetWindowAttribute(
                hwnd,
                DwmwaTextColor,
                ref textColor,
                sizeof(int));
        }
    }

    private static void StyleDarkDatePicker(DatePicker datePicker)
    {
        StyleDatePicker(
            datePicker,
            DarkControlBrush,
            DarkBorderBrush,
            DarkTextBrush);
    }

    private static void StyleLightDatePicker(DatePicker datePicker)
    {
        StyleDatePicker(
            datePicker,
            LightPanelBrush,
            LightBorderBrush,
            LightTextBrush);
    }

    /// <summary>
    /// Colours the DatePicker directly, then covers its inner text box through an implicit style.
    /// </summary>
    private static void StyleDatePicker(
        DatePicker datePicker,
        Brush background,
        Brush borderBrush,
        Brush foreground)
    {
        datePicker.Background = background;
        datePicker.Foreground = foreground;
        datePicker.BorderBrush = borderBrush;

        // The inner text box comes from the DatePicker template, so it cannot be reached by the
        // logical-tree walk.
        var textBoxStyle = new Style(typeof(DatePickerTextBox));

        textBoxStyle.Setters.Add(new Setter(
            Control.BackgroundProperty,
            background));

        textBoxStyle.Setters.Add(new Setter(
            Control.ForegroundProperty,
            foreground));

        textBoxStyle.Setters.Add(new Setter(
            Control.BorderBrushProperty,
            borderBrush));

        textBoxStyle.Setters.Add(new Setter(
            TextBoxBase.CaretBrushProperty,
            foreground));

        // Keying by the type makes it an implicit style found by resource lookup from inside the
        // template. The indexer replaces an earlier entry, so repeated theme switches do not throw
        // on a duplicate key.
        datePicker.Resources[typeof(DatePickerTextBox)] = textBoxStyle;
    }

    private static void StyleDarkCheckBox(CheckBox checkBox)
    {
        StyleCheckBox(
            checkBox,
            DarkControlBrush,
            DarkBorderBrush,
            DarkTextBrush);
    }

    private static void StyleLightCheckBox(CheckBox checkBox)
    {
        StyleCheckBox(
            checkBox,
            LightPanelBrush,
            LightBorderBrush,
            LightTextBrush);
    }

    /// <summary>
    /// Replaces the CheckBox template entirely with a small box, a check glyph and the content. The
    /// local Foreground and Background set first outrank the style setters, which cover the same
    /// values.
    /// </summary>
    private static void StyleCheckBox(
        CheckBox checkBox,
        Brush background,
        Brush borderBrush,
        Brush foreground)
    {
        checkBox.Foreground = foreground;
        checkBox.Background = Brushes.Transparent;

        var checkBoxStyle = new Style(typeof(CheckBox));

        checkBoxStyle.Setters.Add(new Setter(
            Control.ForegroundProperty,
            foreground));

        checkBoxStyle.Setters.Add(new Setter(
            Control.BackgroundProperty,
            Brushes.Transparent));

        var template = new ControlTemplate(typeof(CheckBox));

        // The Grid overlays box and content in one cell; they are separated by margins, not
        // columns.
        var gridFactory = new FrameworkElementFactory(typeof(Grid));

        var borderFactory = new FrameworkElementFactory(typeof(Border));
        // Named so the checked trigger can target the glyph inside it through TargetName.
        borderFactory.Name = "PART_CheckBoxBorder";
        borderFactory.SetValue(FrameworkElement.WidthProperty, 14d);
        borderFactory.SetValue(FrameworkElement.HeightProperty, 14d);
        borderFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 0));
        borderFactory.SetValue(Border.BackgroundProperty, background);
        borderFactory.SetValue(Border.BorderBrushProperty, borderBrush);
        borderFactory.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        borderFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
        borderFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

        var checkFactory = new FrameworkElementFactory(typeof(TextBlock));
        checkFactory.Name = "PART_CheckBoxCheck";
        checkFactory.SetValue(TextBlock.TextProperty, "✓");
        checkFactory.SetValue(TextBlock.ForegroundProperty, foreground);
        checkFactory.SetValue(TextBlock.FontSizeProperty, 12d);
        checkFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
        checkFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        checkFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        // The glyph starts collapsed; only the checked trigger reveals it, so false and
        // indeterminate (null) both show an empty box.
        checkFactory.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);

        borderFactory.AppendChild(checkFactory);

        var contentFactory = new FrameworkElementFactory(typeof(ContentPresenter));
        // A left margin of 20 clears the 14-wide box plus its 6-pixel right margin, so content
        // starts just past the box.
        contentFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(20, 0, 0, 0));
        contentFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        contentFactory.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
        // The content foreground is fixed to the theme brush rather than bound to the CheckBox, so
        // later Foreground changes on the control do not reach text content.
        contentFactory.SetValue(TextElement.ForegroundProperty, foreground);

        gridFactory.AppendChild(borderFactory);
        gridFactory.AppendChild(contentFactory);
        template.VisualTree = gridFactory;

        var checkedTrigger = new Trigger
        {
            Property = ToggleButton.IsCheckedProperty,
            Value = true
        };

        checkedTrigger.Setters.Add(new Setter(
            UIElement.VisibilityProperty,
            Visibility.Visible,
            "PART_CheckBoxCheck"));

        template.Triggers.Add(checkedTrigger);

        var disabledTrigger = new Trigger
        {
            Property = UIElement.IsEnabledProperty,
            Value = false
        };

        // Without a TargetName this setter acts on the CheckBox itself, dimming box and content
        // together.
        disabledTrigger.Setters.Add(new Setter(
            UIElement.OpacityProperty,
            0.45d));

        template.Triggers.Add(disabledTrigger);

        checkBoxStyle.Setters.Add(new Setter(
            Control.TemplateProperty,
            template));

        checkBox.Style = checkBoxStyle;
    }

    /// <summary>
    /// Builds a pack-style relative URI of the form "/AssemblyName;component/Themes/…" so the
    /// dictionary resolves inside this assembly regardless of the calling assembly.
    /// </summary>
    private static void ApplyThemeResources(Window window, string relativePath)
    {
        // Earlier theme dictionaries are removed first, so switching themes leaves at most the one
        // added here instead of stacking them.
        RemoveThemeResources(window);

        // A null assembly name cannot form the URI, so it becomes an InvalidOperationException.
        var assemblyName = typeof(ThemeManager).Assembly.GetName().Name
            ?? throw new InvalidOperationException("Nom d'assembly introuvable.");

        var packUriValue = "/" + assemblyName + ";component/" + relativePath;

        var dictionary = new ResourceDictionary
        {
            Source = new Uri(packUriValue, UriKind.Relative)
        };

        window.Resources.MergedDictionaries.Add(dictionary);
    }

    /// <summary>
    /// Iterates from the end so RemoveAt does not shift entries not yet visited: with three
    /// entries, removing index 2 still leaves 1 and 0 in place to check.
    /// </summary>
    private static void RemoveThemeResources(Window window)
    {
        var dictionaries = window.Resources.MergedDictionaries;

        for (var index = dictionaries.Count - 1; index >= 0; index--)
        {
            // Dictionaries built in code have no Source and are always kept.
            var source = dictionaries[index].Source?.OriginalString;

            if (string.IsNullOrWhiteSpace(source))
            {
                continue;
            }

            // Matching is by case-insensitive suffix, so any merged dictionary whose source ends
            // in either theme path is removed, whichever window or call added it.
            if (source.EndsWith("Themes/DarkResources.xaml", StringComparison.OrdinalIgnoreCase) ||
                source.EndsWith("Themes/LightResources.xaml", StringComparison.OrdinalIgnoreCase))
            {
                dictionaries.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Frozen brushes are immutable and can be shared by every window and across threads, which
    /// these static fields rely on.
    /// </summary>
    private static SolidColorBrush CreateFrozenBrush(byte red, byte green, byte blue)
    {
        var brush = new SolidColorBrush(
            Color.FromRgb(red, green, blue));

        brush.Freeze();

        return brush;
    }
}
