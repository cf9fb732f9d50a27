// Runs HotTreeHack.exe under mono on the test command's display and drives it with xdotool, as a user would.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

public class Form1Tests
{
	const int Entries = 21192;

	// Tries again for up to 30 s: xdotool exits with an X error when a window closes while it searches.
	static void Xdo(params string[] args)
	{
		using var p = Process.Start("timeout", ["30", "sh", "-c", "until xdotool \"$@\"; do sleep 0.2; done", "sh", .. args]);
		p.WaitForExit();
		Assert.Equal(0, p.ExitCode);
	}

	// A file whose entry i is i's four bytes three times over, so that no two entries are alike.
	static string MakeIndex(out byte[] original)
	{
		original = new byte[Entries * 12];
		for (int i = 0; i < original.Length; i += 4)
			BitConverter.GetBytes(i / 12).CopyTo(original, i);
		string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "my.mul");
		File.WriteAllBytes(file, original);
		return file;
	}

	// Starts the program, clicks its button once it is shown and waits for the file dialog.
	static Process Open()
	{
		// Root writes even into read-only folders, so mono is started without that right, as a user's would be.
		string exe = Path.Combine(AppContext.BaseDirectory, "HotTreeHack.exe");
		var p = Environment.UserName == "root" ? Process.Start("setpriv", ["--bounding-set=-dac_override", "mono", exe]) : Process.Start("mono", exe);
		Xdo("search", "--sync", "--onlyvisible", "--name", "A Sexy Tree Hack", "search", "--sync", "--onlyvisible", "--name", "Make my trees sexy", "mousemove", "--window", "%1", "10", "10", "click", "1");
		Xdo("search", "--sync", "--onlyvisible", "--name", "Select your ArtIdx.mul file", "sleep", "1");
		return p;
	}

	// Whether the program exits within the wait; it is killed if not.
	static bool Patch(string file, int wait = 30000)
	{
		using var p = Open();
		Xdo("type", file);
		Xdo("key", "Return");
		Xdo("search", "--sync", "--onlyvisible", "--name", "^OK$", "sleep", "1");
		Xdo("key", "Return");
		if (p.WaitForExit(wait)) return true;
		p.Kill();
		return false;
	}

	static string Backup(string file) => Path.Combine(Path.GetDirectoryName(file), "artidx.mul.BEFORE_TREE_SEXY_HACK");

	static string Entry(byte[] file, int n) => Convert.ToBase64String(file, n * 12, 12);

	[Fact]
	public void PatchCopiesTheTwoSourceEntriesAndKeepsABackup()
	{
		string file = MakeIndex(out var original);
		Assert.True(Patch(file));

		var now = File.ReadAllBytes(file);
		Assert.Equal(original.Length, now.Length);
		var trees = new List<int>();
		var leaves = new List<int>();
		string tree = Entry(original, 20055), leaf = Entry(original, 20830);
		for (int i = 0; i < Entries; i++)
		{
			string e = Entry(now, i);
			if (e == Entry(original, i)) continue;
			if (e == tree) trees.Add(i);
			else if (e == leaf) leaves.Add(i);
			else Assert.Fail($"entry {i} holds bytes of no source entry");
		}
		Assert.Equal(44, trees.Count);
		Assert.Equal(106, leaves.Count);
		Assert.Contains(19614, trees);
		Assert.Contains(21181, trees);
		Assert.Contains(19662, leaves);
		Assert.Contains(21191, leaves);
		Assert.Equal(original, File.ReadAllBytes(Backup(file)));
	}

	[Fact]
	public void SecondRunKeepsTheFirstBackup()
	{
		string file = MakeIndex(out var original);
		Assert.True(Patch(file));
		Assert.True(Patch(file));
		Assert.Equal(original, File.ReadAllBytes(Backup(file)));
	}

	[Fact]
	public void FailedBackupLeavesTheFileAsItWas()
	{
		string file = MakeIndex(out var original);
		File.SetUnixFileMode(Path.GetDirectoryName(file), UnixFileMode.UserRead | UnixFileMode.UserExecute);
		Assert.False(Patch(file, 2000));
		Assert.Equal(original, File.ReadAllBytes(file));
	}

	[Fact]
	public void CancelLeavesTheFileAsItWas()
	{
		string file = MakeIndex(out var original);
		using var p = Open();
		Xdo("key", "Escape");
		Assert.False(p.WaitForExit(2000));
		p.Kill();
		p.WaitForExit();
		Assert.Equal(original, File.ReadAllBytes(file));
		Assert.False(File.Exists(Backup(file)));
	}
}
