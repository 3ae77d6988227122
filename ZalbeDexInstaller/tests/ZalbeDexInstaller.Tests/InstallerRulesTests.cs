/*
 * Checks three installer rules: which install paths are accepted and in which language they are
 * refused, that each supported language has its own licence text, and how the command line is
 * read.
 */
using Xunit;

namespace ZalbeDex.Installer.Tests;

public class InstallerRulesTests
{
    [Fact]
    public void AnInstallPathMustBeAbsoluteAndIsRefusedInTheChosenLanguage()
    {
        // An absolute path under the temp folder, with a space in one folder name, passes without
        // throwing.
        InstallerEngine.ValidateInstallPath(Path.Combine(Path.GetTempPath(), "ZalbeDex IT", "NASCom"), "de");

        var empty = Assert.Throws<ArgumentException>(() => InstallerEngine.ValidateInstallPath("  ", "de"));
        Assert.Equal("Der Installationspfad ist ungültig.", empty.Message);
        // Each refusal comes in the language passed in: German for the blank path, English for the
        // relative one.
        var relative = Assert.Throws<ArgumentException>(() => InstallerEngine.ValidateInstallPath(Path.Combine("ZalbeDex IT", "NASCom"), "en"));
        Assert.Equal("The installation path is invalid.", relative.Message);
    }

    [Fact]
    public void EachLanguageHasItsOwnLicenceAndAnUnknownOneGetsTheEnglish()
    {
        var texts = Localization.SupportedLanguages.Select(language => Localization.LoadEula(language.Code)).ToList();

        Assert.All(texts, text => Assert.StartsWith("NASCom", text));
        // No two supported languages share a licence text.
        Assert.Equal(texts.Count, texts.Distinct().Count());
        Assert.Contains("Warranty", Localization.LoadEula("en"));
        // Swedish is not supported, so it gets the English text.
        Assert.Equal(Localization.LoadEula("en"), Localization.LoadEula("sv"));
    }

    [Fact]
    public void TheQuietUninstallAndAPlainStartAreToldApart()
    {
        Assert.Equal(new InstallerArguments(Uninstall: true, Quiet: true), InstallerArguments.Parse(["/uninstall", "/quiet"]));
        // Switches are matched regardless of case.
        Assert.Equal(new InstallerArguments(Uninstall: true, Quiet: false), InstallerArguments.Parse(["/UNINSTALL"]));
        Assert.Equal(new InstallerArguments(Uninstall: false, Quiet: false), InstallerArguments.Parse([]));
    }
}
