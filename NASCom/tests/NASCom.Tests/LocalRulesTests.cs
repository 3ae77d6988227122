/*
 * Checks rules of NASCom that need no NAS: when a licence profile counts as activated, how texts
 * fall back across languages, how sizes and type names are shown, and how a mapped-drive entry
 * becomes its root. The language is process-wide, so each test that reads texts first sets the
 * language it needs.
 */
using NASCom.Models;
using NASCom.Services;
using Xunit;

// The language is process-wide state that several tests set, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NASCom.Tests;

public class LocalRulesTests
{
    [Fact]
    public void OnlyAnActivatedProfileWithAllThreeCredentialsIsUsable()
    {
        // Only this profile meets all four conditions, and each false case below changes exactly
        // one of them.
        var complete = new LicenseProfile { IsActivated = true, CustomerName = "Firma", Email = "a@b.example", SerialKey = "KEY" };

        Assert.True(LicenseProfileStore.HasUsableActivation(complete));
        Assert.False(LicenseProfileStore.HasUsableActivation(new LicenseProfile { IsActivated = false, CustomerName = "Firma", Email = "a@b.example", SerialKey = "KEY" }));
        // An email of only spaces counts as missing, just as an empty one does.
        Assert.False(LicenseProfileStore.HasUsableActivation(new LicenseProfile { IsActivated = true, CustomerName = "Firma", Email = " ", SerialKey = "KEY" }));
        Assert.False(LicenseProfileStore.HasUsableActivation(new LicenseProfile { IsActivated = true, CustomerName = "", Email = "a@b.example", SerialKey = "KEY" }));
        Assert.False(LicenseProfileStore.HasUsableActivation(new LicenseProfile { IsActivated = true, CustomerName = "Firma", Email = "a@b.example", SerialKey = "" }));
    }

    [Fact]
    public void TextsComeFromTheCurrentLanguageThenGermanThenTheKey()
    {
        // Under French, DisconnectNas has a French text, Upload has none and falls back to the
        // German one, and a key found in no table comes back unchanged.
        LocalizationService.SetLanguage("fr", false);

        Assert.Equal("Déconnecter", LocalizationService.T("DisconnectNas"));
        Assert.Equal("Hochladen →", LocalizationService.T("Upload"));
        Assert.Equal("NoSuchKey", LocalizationService.T("NoSuchKey"));

        // English has its own text for both keys, so neither falls back to German.
        LocalizationService.SetLanguage("en", false);
        Assert.Equal("Disconnect", LocalizationService.T("DisconnectNas"));
        Assert.Equal("NASCom - NAS file manager", LocalizationService.T("AppTitle"));
    }

    [Fact]
    public void AnUnknownLanguageBecomesEnglish()
    {
        LocalizationService.SetLanguage("sv", false);

        // An unsupported code is not kept: the current language reads as English afterwards.
        Assert.Equal("en", LocalizationService.CurrentLanguage);
    }

    [Fact]
    public void SizesAreShownInTheLargestFittingUnit()
    {
        LocalizationService.SetLanguage("en", false);

        Assert.Equal("0 B", FileEntry.FormatSize(0));
        // 1023 stays in bytes, because the switch to KB comes only at 1024.
        Assert.Equal("1023 B", FileEntry.FormatSize(1023));
        // 1536 is 1.5 × 1024, so one decimal shows; 5 MB is whole and shows no ".0".
        Assert.Equal("1.5 KB", FileEntry.FormatSize(1536));
        Assert.Equal("5 MB", FileEntry.FormatSize(5L * 1024 * 1024));
        // 2L << 40 is 2 × 2^40, two terabytes; 2L << 50 is 2048 × 2^40, and TB is the largest
        // unit, so the number grows instead.
        Assert.Equal("2 TB", FileEntry.FormatSize(2L << 40));
        Assert.Equal("2048 TB", FileEntry.FormatSize(2L << 50));
        // A folder shows no size even when Size is set.
        Assert.Equal("", new FileEntry { Name = "Ordner", FullPath = "/Ordner", IsDirectory = true, Size = 4096 }.SizeDisplay);
    }

    [Fact]
    public void TheTypeColumnFollowsTheLanguage()
    {
        var file = new FileEntry { Name = "bericht.pdf", FullPath = "/bericht.pdf" };
        var folder = new FileEntry { Name = "Fotos", FullPath = "/Fotos", IsDirectory = true };

        // Type is read again after each language change, so the same entries give German names
        // first and then French ones.
        LocalizationService.SetLanguage("de", false);
        Assert.Equal("PDF-Datei", file.Type);
        Assert.Equal("Dateiordner", folder.Type);

        LocalizationService.SetLanguage("fr", false);
        Assert.Equal("Fichier PDF", file.Type);
    }

    [Fact]
    public void AMappedDriveEntryGivesItsRootAndAnythingElseIsRefused()
    {
        // The text after the drive root (spaces and a bracketed label) is dropped, while a name
        // with no drive root, a digit in place of a letter and an empty string are refused.
        Assert.Equal(@"Z:\", NetworkShareConnector.GetDrivePath(@"Z:\  (Daten)"));

        Assert.Throws<ArgumentException>(() => NetworkShareConnector.GetDrivePath("Daten"));
        Assert.Throws<ArgumentException>(() => NetworkShareConnector.GetDrivePath(@"1:\"));
        Assert.Throws<ArgumentException>(() => NetworkShareConnector.GetDrivePath(""));
    }
}
