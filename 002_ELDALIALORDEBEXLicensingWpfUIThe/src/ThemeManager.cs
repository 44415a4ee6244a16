/*
 * Switches WPF windows between a dark and a light look at run time, keeping the chosen theme in
 * one static property that every window shares. SetTheme records the theme and passes it to each
 * open window through ApplyTheme. ApplyTheme swaps the window's merged XAML theme dictionary, sets
 * the window's brushes, walks the logical tree to restyle known control types, and then colours
 * the native title bar through DWM. Brushes are frozen statics built once and shared by all
 * windows. Title bar colours need a native handle, so when a window has none yet that step is
 * deferred until its source is initialised.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using ELDALIA.LORDEBEX.Help.Wpf.UI.Theming;

namespace ELDALIA.LORDEBEX.Licensing.Wpf.UI.Theming;

/// <summary>
/// Gestionnaire central des thèmes UI de l'application.
/// Fournit les thèmes dark et light.
/// </summary>
public static class ThemeManager
{
    /// <summary>
    /// Desktop Window Manager import. Every call site discards the returned HRESULT, so an
    /// attribute that the running Windows build rejects is silently skipped.
    /// </summary>
    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

    /// <summary>
    /// Thème actuellement appliqué.
    /// </summary>
    public static AppTheme CurrentTheme { get; private set; } = AppTheme.Dark;

    // ═══════════════════════════════════════════════════════════════════════════
    // COULEURS DARK THEME
    // ═══════════════════════════════════════════════════════════════════════════
    private static readonly SolidColorBrush DarkBackground = CreateFrozenBrush(32, 32, 32);
    /// <summary>
    /// Used only as the pressed-state background of dark buttons. At 25 per channel it is one step
    /// darker than the 32-per-channel DarkBackground.
    /// </summary>
    private static readonly SolidColorBrush DarkButtonPressed = CreateFrozenBrush(25, 25, 25);

    /// <summary>
    /// Fills dark text inputs, combo boxes, date pickers and checkbox squares, and also serves as
    /// the hover background of dark buttons.
    /// </summary>
    private static readonly SolidColorBrush DarkControl = CreateFrozenBrush(45, 45, 45);
    private static readonly SolidColorBrush DarkBorder = CreateFrozenBrush(70, 70, 70);
    private static readonly SolidColorBrush DarkText = CreateFrozenBrush(255, 255, 255);
    /// <summary>
    /// Hyperlinks get this colour whether or not they sit in a title bar, because IsTitleBarElement
    /// never matches a Hyperlink.
    /// </summary>
    private static readonly SolidColorBrush DarkHyperlink = CreateFrozenBrush(120, 180, 255);

    // ═══════════════════════════════════════════════════════════════════════════
    // COULEURS LIGHT THEME
    // ═══════════════════════════════════════════════════════════════════════════
    private static readonly SolidColorBrush LightBackground = CreateFrozenBrush(250, 250, 250);
    /// <summary>
    /// Light inputs are pure white, which sets them apart from the 250-per-channel window
    /// background.
    /// </summary>
    private static readonly SolidColorBrush LightInput = CreateFrozenBrush(255, 255, 255);
    private static readonly SolidColorBrush LightBorder = CreateFrozenBrush(173, 173, 173);
    private static readonly SolidColorBrush LightText = CreateFrozenBrush(32, 32, 32);
    private static readonly SolidColorBrush LightHyperlink = CreateFrozenBrush(0, 102, 204);
    /// <summary>
    /// Used only by the hover and pressed triggers of the light button style.
    /// </summary>
    private static readonly SolidColorBrush LightButtonHover = CreateFrozenBrush(229, 243, 255);
    private static readonly SolidColorBrush LightButtonPressed = CreateFrozenBrush(204, 228, 247);
    // ═════════════════════════════════════════════════════════════════
    // APPLICATION DES THÈMES
    // ═════════════════════════════════════════════════════════════════
    /// <summary>
    /// Applique le thème courant à une fenêtre.
    /// </summary>
    public static void ApplyTheme(Window window)
    {
        // Throws before any work is done, so a null argument never leaves a window half-styled.
        ArgumentNullException.ThrowIfNull(window);

        // Content styling always runs before the title bar step, and the title bar step may be
        // postponed until the window has a native handle.
        var isDark = CurrentTheme == AppTheme.Dark;
        if (isDark)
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
    /// Change le thème de l'application et applique à toutes les fenêtres ouvertes.
    /// </summary>
    public static void SetTheme(AppTheme theme)
    {
        // The value is stored before the Application check, so even with no running Application
        // the change sticks and later ApplyTheme calls use it.
        CurrentTheme = theme;

        if (Application.Current == null)
        {
            return;
        }

        // Application.Windows lists the windows of the application's thread, and each gets the
        // full restyle. Window properties belong to that thread, so SetTheme must be called from
        // it.
        foreach (Window window in Application.Current.Windows)
        {
            ApplyTheme(window);
        }
    }

    /// <summary>
    /// Applique le thème dark à une fenêtre.
    /// </summary>
    public static void ApplyDarkTheme(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);

        // Removes any merged Dark.xaml or Light.xaml before adding this one, so repeated switches
        // never stack both dictionaries on the window.
        ReplaceThemeDictionary(window, "UI/Theming/Dark.xaml");

        // These are local values on the window, so they outrank style setters for these two
        // properties.
        window.Background = DarkBackground;
        window.Foreground = DarkText;

        // Walks only the window's logical descendants; the window itself never goes through the
        // per-element switch.
        StyleElements(window, isDark: true);
    }

    /// <summary>
    /// Applique le thème light à une fenêtre.
    /// </summary>
    public static void ApplyLightTheme(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);

        // Same sequence as the dark variant; only the dictionary path and the brushes differ.
        ReplaceThemeDictionary(window, "UI/Theming/Light.xaml");

        window.Background = LightBackground;
        window.Foreground = LightText;

        StyleElements(window, isDark: false);
    }

    /// <summary>
    /// Restylise récursivement les éléments visuels selon le thème.
    /// </summary>
    private static void StyleElements(DependencyObject parent, bool isDark)
    {
        // LogicalTreeHelper yields plain objects, and non-DependencyObject content such as a
        // string is skipped. Elements that exist only in a control template's visual tree are
        // never reached by this walk.
        foreach (var child in LogicalTreeHelper.GetChildren(parent))
        {
            if (child is not DependencyObject depObj)
            {
                continue;
            }

            if (isDark)
            {
                StyleElementForDarkTheme(depObj);
            }
            else
            {
                StyleElementForLightTheme(depObj);
            }

            // Recursion happens after the child is styled, so every logical descendant is visited,
            // including children of panels and Hyperlinks inside text containers.
            StyleElements(depObj, isDark);
        }
    }

    /// <summary>
    /// Indique si l'élément est marqué (Tag) comme faisant partie de la barre de titre.
    /// </summary>
    private static bool IsTitleBarElement(DependencyObject element)
    {
        // Compares the Tag's string form with the value returned by StringDecoder.ae, ignoring
        // case. An element that is not a FrameworkElement, such as a Hyperlink, never counts as a
        // title-bar element.
        return element is FrameworkElement frameworkElement
            && string.Equals(frameworkElement.Tag?.ToString(), StringDecoder.ae(-1215957658), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Restylise un élément visuel en thème sombre.
    /// </summary>
    private static void StyleElementForDarkTheme(DependencyObject depObj)
    {
        // Marked elements keep their own foreground, but their backgrounds and borders are still
        // themed.
        var isTitleBar = IsTitleBarElement(depObj);

        // Case order matters. Button, the input types, Label, DatePicker and CheckBox are all
        // Controls, so each must come before the Control fallback or it would only get a
        // background and foreground. CheckBox derives from ToggleButton, not Button, so it reaches
        // its own case.
        switch (depObj)
        {
            case Button button:
                ApplyDarkButtonStyle(button, isTitleBar);
                break;

            case TextBox textBox:
                textBox.Background = DarkControl;
                textBox.BorderBrush = DarkBorder;
                textBox.CaretBrush = DarkText;
                if (!isTitleBar)
                {
                    textBox.Foreground = DarkText;
                }

                break;

            case PasswordBox passwordBox:
                passwordBox.Background = DarkControl;
                passwordBox.BorderBrush = DarkBorder;
                if (!isTitleBar)
                {
                    passwordBox.Foreground = DarkText;
                }

                break;

            case ComboBox comboBox:
                comboBox.Background = DarkControl;
                comboBox.BorderBrush = DarkBorder;
                if (!isTitleBar)
                {
                    comboBox.Foreground = DarkText;
                }

                break;

            // A transparent background lets the label show whatever panel colour lies behind it.
            case Label label:
                label.Background = Brushes.Transparent;
                if (!isTitleBar)
                {
                    label.Foreground = DarkText;
                }

                break;

            // TextBlock is not a Control and has no border, so only its foreground changes.
            case TextBlock textBlock:
                if (!isTitleBar)
                {
                    textBlock.Foreground = DarkText;
                }

                break;

            case Hyperlink hyperlink:
                hyperlink.Foreground = DarkHyperlink;
                break;

            // Every nested panel is forced to the window background, overriding any panel colour
            // set locally in XAML.
            case Panel panel:
                panel.Background = DarkBackground;
                break;

            case DatePicker datePicker:
                StyleDatePickerForDarkTheme(datePicker);
                break;

            case CheckBox checkBox:
                StyleCheckBoxForDarkTheme(checkBox);
                break;

            // Menus, menu items and separators keep their existing look. Without this empty case
            // they would fall into the Control branch below.
            case Menu or MenuItem or Separator:
                break;

            // Fallback for any Control not matched above, such as a ListBox or a UserControl.
            // Non-Control, non-Panel elements like Border or Image are left unchanged.
            case Control control:
                control.Background = DarkBackground;
                if (!isTitleBar)
                {
                    control.Foreground = DarkText;
                }

                break;
        }
    }

    /// <summary>
    /// Restylise un élément visuel en thème clair.
    /// </summary>
    private static void StyleElementForLightTheme(DependencyObject depObj)
    {
        // Mirrors the dark switch case for case with light brushes, so the same ordering
        // constraints apply.
        var isTitleBar = IsTitleBarElement(depObj);

        switch (depObj)
        {
            case Button button:
                ApplyLightButtonStyle(button, isTitleBar);
                break;

            case TextBox textBox:
                // Inputs use white LightInput, not the window's LightBackground.
                textBox.Background = LightInput;
                textBox.BorderBrush = LightBorder;
                textBox.CaretBrush = LightText;
                if (!isTitleBar)
                {
                    textBox.Foreground = LightText;
                }

                break;

            case PasswordBox passwordBox:
                passwordBox.Background = LightInput;
                passwordBox.BorderBrush = LightBorder;
                if (!isTitleBar)
                {
                    passwordBox.Foreground = LightText;
                }

                break;

            case ComboBox comboBox:
                comboBox.Background = LightInput;
                comboBox.BorderBrush = LightBorder;
                if (!isTitleBar)
                {
                    comboBox.Foreground = LightText;
                }

                break;

            case Label label:
                label.Background = Brushes.Transparent;
                if (!isTitleBar)
                {
                    label.Foreground = LightText;
                }

                break;

            case TextBlock textBlock:
                if (!isTitleBar)
                {
                    textBlock.Foreground = LightText;
                }

                break;

            case Hyperlink hyperlink:
                hyperlink.Foreground = LightHyperlink;
                break;

            case Panel panel:
                panel.Background = LightBackground;
                break;

            case DatePicker datePicker:
                StyleDatePickerForLightTheme(datePicker);
                break;

            case CheckBox checkBox:
                StyleCheckBoxForLightTheme(checkBox);
                break;

            // Left untouched for the same reason as in the dark switch.
            case Menu or MenuItem or Separator:
                break;

            case Control control:
                control.Background = LightBackground;
                if (!isTitleBar)
                {
                    control.Foreground = LightText;
                }

                break;
        }
    }

    /// <summary>
    /// Applique un style dark à un bouton programmatique.
    /// </summary>
    public static void StyleDarkButton(Button button)
    {
        // This public entry never treats the button as a title-bar element, so the button always
        // gets a foreground setter, even when its Tag would mark it.
        ArgumentNullException.ThrowIfNull(button);
        ApplyDarkButtonStyle(button, isTitleBar: false);
    }

    /// <summary>
    /// Applique un style dark à un bouton avec support isTitleBar.
    /// </summary>
    private static void ApplyDarkButtonStyle(Button button, bool isTitleBar)
    {
        // A new Style is built on every call and replaces whatever Style the button had, including
        // one from XAML. Local Background or Foreground values on the button still win over these
        // setters and triggers.
        var style = new Style(typeof(Button));
        style.Setters.Add(new Setter(Control.BackgroundProperty, DarkBackground));
        style.Setters.Add(new Setter(Control.BorderBrushProperty, DarkBorder));
        style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1)));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(10, 4, 10, 4)));
        style.Setters.Add(new Setter(FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Hand));

        // Without a Foreground setter, a title-bar button keeps its local or inherited foreground.
        if (!isTitleBar)
        {
            style.Setters.Add(new Setter(Control.ForegroundProperty, DarkText));
        }

        // Both triggers set Background. A pressed button normally also has the mouse over it, and
        // the pressed trigger, added later, wins that conflict, so a press shows
        // DarkButtonPressed.
        var hoverTrigger = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hoverTrigger.Setters.Add(new Setter(Control.BackgroundProperty, DarkControl));
        var pressedTrigger = new Trigger { Property = ButtonBase.IsPressedProperty, Value = true };
        pressedTrigger.Setters.Add(new Setter(Control.BackgroundProperty, DarkButtonPressed));
        style.Triggers.Add(hoverTrigger);
        style.Triggers.Add(pressedTrigger);

        button.Style = style;
    }

    /// <summary>
    /// Applique un style light à un bouton programmatique.
    /// </summary>
    public static void StyleLightButton(Button button)
    {
        ArgumentNullException.ThrowIfNull(button);
        ApplyLightButtonStyle(button, isTitleBar: false);
    }

    /// <summary>
    /// Applique un style light à un bouton avec support isTitleBar.
    /// </summary>
    private static void ApplyLightButtonStyle(Button button, bool isTitleBar)
    {
        // Same structure as the dark button style; only the brush choices differ.
        var style = new Style(typeof(Button));
        style.Setters.Add(new Setter(Control.BackgroundProperty, LightBackground));
        style.Setters.Add(new Setter(Control.BorderBrushProperty, LightBorder));
        style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1)));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(10, 4, 10, 4)));
        style.Setters.Add(new Setter(FrameworkElement.CursorProperty, System.Windows.Input.Cursors.Hand));

        if (!isTitleBar)
        {
            style.Setters.Add(new Setter(Control.ForegroundProperty, LightText));
        }

        // Light hover is 229,243,255 and pressed is 204,228,247. The pressed trigger is added
        // second, so it overrides hover while the button is held.
        var hoverTrigger = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hoverTrigger.Setters.Add(new Setter(Control.BackgroundProperty, LightButtonHover));
        var pressedTrigger = new Trigger { Property = ButtonBase.IsPressedProperty, Value = true };
        pressedTrigger.Setters.Add(new Setter(Control.BackgroundProperty, LightButtonPressed));
        style.Triggers.Add(hoverTrigger);
        style.Triggers.Add(pressedTrigger);

        button.Style = style;
    }

    /// <summary>
    /// Applique un style dark à tous les boutons descendants d'un conteneur.
    /// </summary>
    public static void StyleDarkButtons(DependencyObject parent)
    {
        // Only buttons change; every other element keeps its current styling.
        ArgumentNullException.ThrowIfNull(parent);
        StyleButtons(parent, true);
    }

    /// <summary>
    /// Applique un style light à tous les boutons descendants d'un conteneur.
    /// </summary>
    public static void StyleLightButtons(DependencyObject parent)
    {
        ArgumentNullException.ThrowIfNull(parent);
        StyleButtons(parent, false);
    }

    /// <summary>
    /// Applique récursivement un style dark ou light aux boutons d'un conteneur.
    /// </summary>
    private static void StyleButtons(DependencyObject parent, bool isDark)
    {
        // Same logical-tree walk as StyleElements but limited to buttons, and title-bar tags are
        // ignored here.
        foreach (var child in LogicalTreeHelper.GetChildren(parent))
        {
            if (child is not DependencyObject depObj)
            {
                continue;
            }

            if (depObj is Button button)
            {
                if (isDark)
                {
                    StyleDarkButton(button);
                }
                else
                {
                    StyleLightButton(button);
                }
            }

            // Recursion continues below each button too, so buttons nested in a button's content
            // are also restyled.
            StyleButtons(depObj, isDark);
        }
    }

    /// <summary>
    /// Applique la couleur de barre de titre sombre sur Windows.
    /// </summary>
    public static void ApplyDarkTitleBar(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        // WindowInteropHelper.Handle is zero until the native window exists, for example before
        // the window is first shown.
        var handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero)
        {
            // Defers the colouring to SourceInitialized. Each deferred call adds another handler
            // and none is removed. If both the dark and light variants are deferred before the
            // window opens, the handlers run in subscription order, and the last one sets the
            // final colours.
            window.SourceInitialized += (_, _) =>
            {
                // The handle is read again here because the one captured above was zero.
                var h = new WindowInteropHelper(window).Handle;
                if (h != IntPtr.Zero)
                {
                    SetDarkTitleBarColors(h);
                }
            };
            return;
        }

        // The native window already exists, so the colours are applied at once.
        SetDarkTitleBarColors(handle);
    }

    /// <summary>
    /// Applique la couleur de barre de titre claire sur Windows.
    /// </summary>
    public static void ApplyLightTitleBar(Window window)
    {
        ArgumentNullException.ThrowIfNull(window);
        var handle = new WindowInteropHelper(window).Handle;
        if (handle == IntPtr.Zero)
        {
            // Same deferral as the dark variant, including the accumulation of handlers.
            window.SourceInitialized += (_, _) =>
            {
                var h = new WindowInteropHelper(window).Handle;
                if (h != IntPtr.Zero)
                {
                    SetLightTitleBarColors(h);
                }
            };
            return;
        }

        // The handle already exists, so the light colours apply immediately.
        SetLightTitleBarColors(handle);
    }

    // ═════════════════════════════════════════════════════════════════
    // STYLING DES CONTROLES RICHES (DatePicker, CheckBox)
    // ═════════════════════════════════════════════════════════════════

    private static void StyleDatePickerForDarkTheme(DatePicker dp)
    {
        // Dark date pickers use the same field, border and text brushes as a dark TextBox.
        StyleDatePickerCore(dp, DarkControl, DarkBorder, DarkText);
    }

    private static void StyleDatePickerForLightTheme(DatePicker dp)
    {
        StyleDatePickerCore(dp, LightInput, LightBorder, LightText);
    }

    /// <summary>
    /// Sets the picker's own brushes first, then registers a style for the text box inside its
    /// template.
    /// </summary>
    private static void StyleDatePickerCore(DatePicker dp, SolidColorBrush background, SolidColorBrush border, SolidColorBrush foreground)
    {
        dp.Background = background;
        dp.Foreground = foreground;
        dp.BorderBrush = border;

        // Style interne du DatePickerTextBox pour éviter le "glitch" noir
        var tbStyle = new Style(typeof(DatePickerTextBox));
        tbStyle.Setters.Add(new Setter(Control.BackgroundProperty, background));
        tbStyle.Setters.Add(new Setter(Control.ForegroundProperty, foreground));
        tbStyle.Setters.Add(new Setter(Control.BorderBrushProperty, border));
        tbStyle.Setters.Add(new Setter(TextBoxBase.CaretBrushProperty, foreground));

        // Stored under the type key in the picker's own resources, so it acts as an implicit style
        // for the DatePickerTextBox in the template. Reassigning the same key replaces the
        // previous theme's style instead of adding a second one.
        dp.Resources[typeof(DatePickerTextBox)] = tbStyle;
    }

    private static void StyleCheckBoxForDarkTheme(CheckBox cb)
    {
        // Checkbox squares use the input brushes, and the label text uses the theme text colour.
        StyleCheckBoxCore(cb, DarkControl, DarkBorder, DarkText);
    }

    private static void StyleCheckBoxForLightTheme(CheckBox cb)
    {
        StyleCheckBoxCore(cb, LightInput, LightBorder, LightText);
    }

    /// <summary>
    /// Builds a complete replacement template, so the default checkbox visuals are no longer used
    /// at all.
    /// </summary>
    private static void StyleCheckBoxCore(CheckBox cb, SolidColorBrush boxBg, SolidColorBrush boxBorder, SolidColorBrush textFg)
    {
        // These local values outrank the identical style setters below, so the style setters only
        // matter once the local values are cleared.
        cb.Foreground = textFg;
        cb.Background = Brushes.Transparent;

        var style = new Style(typeof(CheckBox));
        style.Setters.Add(new Setter(Control.ForegroundProperty, textFg));
        style.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));

        // Template tree: a Grid holding a 14x14 bordered square at the left and a ContentPresenter
        // beside it.
        var template = new ControlTemplate(typeof(CheckBox));
        var grid = new FrameworkElementFactory(typeof(Grid));

        var border = new FrameworkElementFactory(typeof(Border));
        border.Name = "checkBoxBorder";
        border.SetValue(FrameworkElement.WidthProperty, 14.0);
        border.SetValue(FrameworkElement.HeightProperty, 14.0);
        // The 6-unit right margin on the 14-wide box forms the gap that the content offset below
        // accounts for.
        border.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 0));
        border.SetValue(Border.BackgroundProperty, boxBg);
        border.SetValue(Border.BorderBrushProperty, boxBorder);
        border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        border.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
        border.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

        var checkIndicator = new FrameworkElementFactory(typeof(TextBlock));
        checkIndicator.Name = "checkIndicator";
        // The indicator glyph starts collapsed, and only the checked trigger makes it visible.
        checkIndicator.SetValue(TextBlock.TextProperty, "\u2713");
        checkIndicator.SetValue(TextBlock.ForegroundProperty, textFg);
        checkIndicator.SetValue(TextBlock.FontSizeProperty, 12.0);
        checkIndicator.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
        checkIndicator.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        checkIndicator.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        checkIndicator.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
        border.AppendChild(checkIndicator);

        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        // The left offset is 20, which is the 14-unit box plus its 6-unit margin, so the content
        // begins right after the gap.
        content.SetValue(FrameworkElement.MarginProperty, new Thickness(20, 0, 0, 0));
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        // TemplateBinding forwards the checkbox's Content into the presenter.
        content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
        // The content text colour is fixed to textFg when the template is built, so changing the
        // checkbox Foreground later does not recolour it until the checkbox is restyled.
        content.SetValue(TextElement.ForegroundProperty, textFg);

        grid.AppendChild(border);
        grid.AppendChild(content);

        template.VisualTree = grid;

        // Matches only IsChecked == true. Unchecked and indeterminate (null) both leave the glyph
        // hidden.
        var checkedTrigger = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
        checkedTrigger.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Visible, "checkIndicator"));
        template.Triggers.Add(checkedTrigger);

        // Disabled
        var triggerDisabled = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
        // The opacity lands on the template root, so a disabled checkbox dims as a whole.
        triggerDisabled.Setters.Add(new Setter(UIElement.OpacityProperty, 0.45));
        template.Triggers.Add(triggerDisabled);

        // The template travels inside the style, so each theme switch replaces both together.
        style.Setters.Add(new Setter(Control.TemplateProperty, template));

        cb.Style = style;
    }

    /// <summary>
    /// Remplace les dictionnaires de thème (.xaml non-compilé) dans la hiérarchie MergedDictionaries.
    /// Supprime les dictionnaires Dark.xaml / Light.xaml existants, puis ajoute le nouveau.
    /// </summary>
    private static void ReplaceThemeDictionary(Window window, string themePath)
    {
        // Removal runs before the add, so the window holds at most one theme dictionary from this
        // code at a time.
        RemoveExistingThemeDictionaries(window);

        // The assembly name is needed to build the pack URI; a null name throws rather than
        // producing a broken path.
        var assemblyName = typeof(ThemeManager).Assembly.GetName().Name
            ?? throw new InvalidOperationException("Nom d'assembly invalide.");

        // For an assembly named X and the path UI/Theming/Dark.xaml, this gives
        // "/X;component/UI/Theming/Dark.xaml". Setting Source loads the file right away, so a path
        // missing from the assembly makes the next line throw.
        var uriString = $"/{assemblyName};component/{themePath}";
        var themeDictionary = new ResourceDictionary { Source = new Uri(uriString, UriKind.Relative) };

        // Added last, so its keys take precedence over any earlier merged dictionary when a
        // resource is looked up.
        window.Resources.MergedDictionaries.Add(themeDictionary);
    }

    /// <summary>
    /// Supprime tous les dictionnaires de thème (.xaml non-compilé) de la fenêtre.
    /// </summary>
    private static void RemoveExistingThemeDictionaries(Window window)
    {
        // Only window-level dictionaries are scanned; application-level ones are left alone.
        var dicts = window.Resources.MergedDictionaries;

        // Iterates backwards so that RemoveAt never shifts an entry that has not yet been checked.
        for (var index = dicts.Count - 1; index >= 0; index--)
        {
            // Dictionaries defined inline have no Source and are always kept.
            var source = dicts[index].Source?.OriginalString;

            if (string.IsNullOrWhiteSpace(source))
            {
                continue;
            }

            // Case-insensitive suffix test. Any merged file whose path ends in Dark.xaml or
            // Light.xaml is removed, whatever folder or assembly it comes from.
            var isThemeDictionary =
                source.EndsWith("Dark.xaml", StringComparison.OrdinalIgnoreCase) ||
                source.EndsWith("Light.xaml", StringComparison.OrdinalIgnoreCase);

            if (isThemeDictionary)
            {
                dicts.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// Crée un SolidColorBrush gelé à partir de composantes RGB.
    /// </summary>
    private static SolidColorBrush CreateFrozenBrush(byte r, byte g, byte b)
    {
        // Freezing makes the brush immutable and usable from any thread. That lets every window
        // share the one instance held in these static fields.
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }

    private static void SetDarkTitleBarColors(nint hwnd)
    {
        // These are DWM window attribute ids. The dark-mode attribute takes 1 to turn dark mode on
        // and 0 to turn it off.
        const int USE_IMMERSIVE_DARK_MODE = 20;
        // The id named legacy is set alongside 20, so a Windows build that recognises only one of
        // the two still switches.
        const int DARK_MODE_LEGACY = 19;
        const int DWMWA_CAPTION_COLOR = 35;
        const int DWMWA_TEXT_COLOR = 36;

        var value = 1;
        _ = DwmSetWindowAttribute(hwnd, USE_IMMERSIVE_DARK_MODE, ref value, sizeof(int));
        _ = DwmSetWindowAttribute(hwnd, DARK_MODE_LEGACY, ref value, sizeof(int));

        // The caption and text colour attributes exist only from build 22000; earlier builds get
        // just the dark-mode flag.
        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000))
        {
            // DWM colours are COLORREF values in 0x00BBGGRR order. With equal channels, 0x202020
            // matches DarkBackground's 32,32,32 and 0xFFFFFF matches DarkText.
            var captionColor = 0x202020;
            var textColor = 0xFFFFFF;
            _ = DwmSetWindowAttribute(hwnd, DWMWA_CAPTION_COLOR, ref captionColor, sizeof(int));
            _ = DwmSetWindowAttribute(hwnd, DWMWA_TEXT_COLOR, ref textColor, sizeof(int));
        }
    }

    private static void SetLightTitleBarColors(nint hwnd)
    {
        const int USE_IMMERSIVE_DARK_MODE = 20;
        const int DARK_MODE_LEGACY = 19;
        const int DWMWA_CAPTION_COLOR = 35;
        const int DWMWA_TEXT_COLOR = 36;

        // Zero clears both dark-mode attributes, so the frame returns to its light rendering.
        var value = 0;
        _ = DwmSetWindowAttribute(hwnd, USE_IMMERSIVE_DARK_MODE, ref value, sizeof(int));
        _ = DwmSetWindowAttribute(hwnd, DARK_MODE_LEGACY, ref value, sizeof(int));

        // Same build gate as the dark variant; older builds keep the default caption colours.
        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000))
        {
            var captionColor = 0xFFFFFF; // Blanc
            var textColor = 0x000000;    // Noir
            _ = DwmSetWindowAttribute(hwnd, DWMWA_CAPTION_COLOR, ref captionColor, sizeof(int));
            _ = DwmSetWindowAttribute(hwnd, DWMWA_TEXT_COLOR, ref textColor, sizeof(int));
        }
    }
}
