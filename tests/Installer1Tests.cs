/*
 * Tests drive Installer1's Commit and Install against real files. Stage puts copies of the
 * packaged msi at both spellings of each architecture's path. Commit runs the installer while a
 * WinForms timer answers each message box and records its caption. Started polls for a ".started"
 * marker beside the slash path. All tests share one file system, so each Commit test calls Stage
 * first to reset it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using runJalvemexUSBInstaller;
using Xunit;

// One class: xunit runs classes in parallel, and the boxes must not overlap.
public class Installer1Tests
{
    // Mono reads "c:\temp\X.msi" as one file name in the current folder, and starts /temp/X.msi.
    static string[] Places(string arch)
    {
        // Index 1 is the path Started checks for its marker.
        return new[] { "c:\\temp\\JalvemexModulesDrivers_" + arch + ".msi", "/temp/JalvemexModulesDrivers_" + arch + ".msi" };
    }

    static void Stage(params string[] archs)
    {
        Directory.CreateDirectory("/temp");
        // Without the folder, the missing-package test can check that Commit makes it again; a
        // non-recursive Delete throws if the folder holds anything.
        if (Directory.Exists("c:\\temp")) Directory.Delete("c:\\temp");
        foreach (string arch in new[] { "x86", "x64" })
            foreach (string place in Places(arch))
            {
                // Deleting a missing file does not throw. Clearing old ".started" markers means
                // Started sees only this run's launch.
                File.Delete(place);
                File.Delete(place + ".started");
                if (Array.IndexOf(archs, arch) >= 0)
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalvemexModulesDrivers.msi"), place);
            }
    }

    static bool Started(string arch)
    {
        // Waits at most 30 × 100 ms, about three seconds, before giving up.
        for (int i = 0; i < 30 && !File.Exists(Places(arch)[1] + ".started"); i++)
            Thread.Sleep(100);
        return File.Exists(Places(arch)[1] + ".started");
    }

    // Runs Commit, answering each box in turn (OK when no answer is left); gives the captions of the boxes shown.
    static List<string> Commit(params DialogResult[] answers)
    {
        var captions = new List<string>();
        var left = new Queue<DialogResult>(answers);
        // A Forms timer ticks through the message loop that the modal box runs, so ticks fire
        // while Commit is blocked inside a box.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += delegate
        {
            foreach (Form box in Application.OpenForms)
                if (box.Visible)
                {
                    captions.Add(box.Text);
                    // Setting DialogResult closes the modal box; the break answers just one box
                    // per tick.
                    box.DialogResult = left.Count > 0 ? left.Dequeue() : DialogResult.OK;
                    break;
                }
        };
        timer.Start();
        new Installer1().Commit(new Hashtable());
        timer.Stop();
        return captions;
    }

    [Theory]
    [InlineData(1, "x86")]
    [InlineData(2)]
    public void MissingPackagesAreWarnedAndNothingStarts(int warnings, params string[] staged)
    {
        Stage(staged);
        // With x86 staged, only x64's package is missing, giving one warning; with none staged,
        // two.
        Assert.Equal(Enumerable.Repeat("Warning", warnings), Commit());
        Assert.True(Directory.Exists("c:\\temp"));
        Assert.False(Started("x86"));
    }

    [Theory]
    [InlineData("x86", DialogResult.OK, DialogResult.Yes)]
    [InlineData("x64", DialogResult.OK, DialogResult.No, DialogResult.Yes)]
    [InlineData(null, DialogResult.Cancel, DialogResult.Yes)]
    public void TheChosenArchitectureIsStarted(string chosen, params DialogResult[] answers)
    {
        Stage("x86", "x64");
        // The first box is captioned Note; with Cancel as the first answer, neither architecture
        // starts.
        Assert.Equal("Note", Commit(answers)[0]);
        Assert.Equal(chosen == "x86", Started("x86"));
        Assert.Equal(chosen == "x64", Started("x64"));
    }

    [Fact]
    public void AFailureToMakeTheFolderIsShownAndTheChecksGoOn()
    {
        Stage();
        // A plain file named c:\temp makes creating the folder fail. The two boxes with empty
        // captions come before the two warnings.
        File.WriteAllText("c:\\temp", "");
        try
        {
            Assert.Equal(new[] { "", "", "Warning", "Warning" }, Commit());
        }
        finally
        {
            // Stage only removes a directory, so the file has to go here.
            File.Delete("c:\\temp");
        }
    }

    [Fact]
    public void InstallReplacesDotRasByTheUpdatedCopy()
    {
        string folder = Path.GetDirectoryName(typeof(Installer1).Assembly.Location);
        Directory.CreateDirectory(Path.Combine(folder, "Temporary"));
        File.WriteAllText(Path.Combine(folder, "DotRas.dll"), "old");
        File.WriteAllText(Path.Combine(folder, "Temporary", "DotRas.dll"), "new");
        new Installer1().Install(new Hashtable());
        Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "DotRas.dll")));
        Assert.False(Directory.Exists(Path.Combine(folder, "Temporary")));
        // A second run with no Temporary folder must leave the updated DLL in place.
        new Installer1().Install(new Hashtable());
        Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "DotRas.dll")));
    }
}
