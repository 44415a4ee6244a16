using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Resources.Extensions;
using Xunit;

namespace ELDALIA.LORDEBEX.Tests;

/// <summary>
/// Each part's built assembly holds every resource that its code loads by name.
/// </summary>
public class ResourceTests
{
    [Fact]
    public void HelpPartHoldsItsThemeDictionariesAndTheWindowsImages()
    {
        var assembly = LoadLibrary("001_ELDALIALORDEBEXHelpWpfUI", "ELDALIA.LORDEBEX.Help.Wpf.UI");

        var parts = ComponentResourceNames(assembly);
        Assert.Contains("themes/darkresources.baml", parts);
        Assert.Contains("themes/lightresources.baml", parts);

        // Only the names are read: the images themselves need System.Drawing, which runs on Windows.
        using var images = new DeserializingResourceReader(
            assembly.GetManifestResourceStream("ELDALIA.LORDEBEX.Help.Wpf.UI.Properties.Resources.resources")!);
        var imageNames = Names(images);
        foreach (var name in new[] { "product_logo", "logo_error", "logo_question", "logo_info" })
        {
            Assert.Contains(name, imageNames);
        }
    }

    [Fact]
    public void LicensingPartHoldsItsThemeDictionaries()
    {
        var assembly = LoadLibrary("002_ELDALIALORDEBEXLicensingWpfUIThe", "ELDALIA.LORDEBEX.Licensing.Wpf.UI");

        var parts = ComponentResourceNames(assembly);
        Assert.Contains("ui/theming/dark.xaml", parts);
        Assert.Contains("ui/theming/light.xaml", parts);
    }

    private static Assembly LoadLibrary(string part, string name)
    {
        var pattern = typeof(ResourceTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .Single(attribute => attribute.Key == "LibraryOutput").Value!;
        return Assembly.LoadFile(Path.GetFullPath(string.Format(pattern, part, name)));
    }

    /// <summary>
    /// Names in the assembly's "g" resources, which pack URIs of the form
    /// /Assembly;component/path resolve against, lower-cased as WPF stores them.
    /// </summary>
    private static string[] ComponentResourceNames(Assembly assembly)
    {
        var name = assembly.GetName().Name + ".g.resources";
        using var reader = new ResourceReader(assembly.GetManifestResourceStream(name)!);
        return Names(reader);
    }

    private static string[] Names(IResourceReader reader)
    {
        var names = new List<string>();
        for (var entries = reader.GetEnumerator(); entries.MoveNext();)
        {
            names.Add((string)entries.Key);
        }
        return names.ToArray();
    }
}
