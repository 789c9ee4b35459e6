/*
 * Tests the zip helper, the form translator and the error log against real files and controls.
 * Zipper packs a folder under its own name, unpacks into a target, records a skipped or failing
 * entry in LastException and releases the archive after a failure. Translations replaces control,
 * tooltip and nested menu texts from the language table, and t returns empty for an unknown key.
 * The error log is a shared file in SettingsFolder that keeps growing, so only the bytes each call
 * appends are checked.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ElneFen;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static Tests.TestFiles;

namespace Tests
{
	/// <summary>
	/// The tools: zip, translations and the error log.
	/// </summary>
	public class ToolsTests
	{
		[Fact]
		public void Zipper_ZipsAFolderAndUnzipsInsideOnly()
		{
			string folder = NewFolder();
			string data = Path.Combine(folder, "lists");
			Directory.CreateDirectory(Path.Combine(data, "sub"));
			File.WriteAllText(Path.Combine(data, "a.lst"), "A");
			File.WriteAllText(Path.Combine(data, "sub", "b.lst"), "B");
			string zip = Path.Combine(folder, "lists.zip");
			Assert.True(new Zipper(zip).ZipDirectory(data));
			using (ZipFile file = new ZipFile(zip))
			{
				Assert.NotNull(file.GetEntry("lists/a.lst"));
				Assert.NotNull(file.GetEntry("lists/sub/b.lst"));
				// Exactly two entries means only the two files were stored.
				Assert.Equal(2, file.Count);
			}
			string target = Path.Combine(folder, "out") + Path.DirectorySeparatorChar;
			Assert.True(new Zipper(zip).UnZip(target));
			Assert.Equal("B", File.ReadAllText(Path.Combine(target, "lists", "sub", "b.lst")));

			string evil = Path.Combine(folder, "evil.zip");
			using (ZipOutputStream stream = new ZipOutputStream(File.Create(evil)))
			{
				foreach (string name in new[] { "../escaped.lst", "kept.lst" })
				{
					stream.PutNextEntry(new ZipEntry(name));
					stream.Write(new byte[] { 65 }, 0, 1);
				}
			}
			Zipper zipper = new Zipper(evil);
			// An entry named to leave the target is not written, yet UnZip still succeeds and
			// records the problem in LastException.
			Assert.True(zipper.UnZip(target));
			Assert.NotNull(zipper.LastException);
			Assert.False(File.Exists(Path.Combine(folder, "escaped.lst")));
			Assert.True(File.Exists(Path.Combine(target, "kept.lst")));

			// A file that another reader holds open is read; a missing one fails and frees the zip.
			string a = Path.Combine(data, "a.lst");
			// FileShare.Read lets Zip open the file while this handle is open.
			using (new FileStream(a, FileMode.Open, FileAccess.Read, FileShare.Read))
				Assert.True(new Zipper(zip, a).Zip());
			zipper = new Zipper(zip, new[] { a, Path.Combine(folder, "missing.lst") });
			Assert.False(zipper.Zip());
			Assert.IsType<FileNotFoundException>(zipper.LastException);
			// FileShare.None throws if any handle is still open, so this proves the failed Zip
			// released the archive.
			File.Open(zip, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
		}

		[Fact]
		public void Translations_FromTheLanguageTable()
		{
			using (Form form = new Form())
			{
				form.Name = "frmMain";
				form.Text = "Lists";
				Button save = new Button { Name = "btnSave", Text = "Save" };
				Panel panel = new Panel { Name = "pnlInner" };
				Label inner = new Label { Name = "lblInner", Text = "Inside" };
				panel.Controls.Add(inner);
				MenuStrip menu = new MenuStrip { Name = "mnuMain", Text = "Menu" };
				ToolStripMenuItem file = new ToolStripMenuItem("File") { Name = "mnuFile" };
				ToolStripMenuItem open = new ToolStripMenuItem("Open") { Name = "mnuOpen" };
				file.DropDownItems.Add(open);
				menu.Items.Add(file);
				form.Controls.AddRange(new Control[] { save, panel, menu });
				ToolTip tip = new ToolTip();

				Translations.TranslateForm(form, tip);
				Assert.Equal("Listes", form.Text);
				Assert.Equal("Enregistrer", save.Text);
				Assert.Equal("Enregistre la liste", tip.GetToolTip(save));
				Assert.Equal("Dedans", inner.Text);
				// The menu strip's own text is expected to stay unchanged.
				Assert.Equal("Menu", menu.Text);
				Assert.Equal("Fichier", file.Text);
				Assert.Equal("Ouvrir", open.Text);
			}
			Assert.Equal("A propos", Translations.t("MsgAbout"));
			Assert.Equal("OR", Translations.t("ItemOR"));
			Assert.Equal(string.Empty, Translations.t("NoSuchCaption"));
		}

		private static string Appended(string file, Action action)
		{
			// The file's length before the action is where new text starts, or 0 if the file is
			// missing.
			long start = File.Exists(file) ? new FileInfo(file).Length : 0;
			action();
			byte[] all = File.ReadAllBytes(file);
			return Encoding.UTF8.GetString(all, (int)start, all.Length - (int)start);
		}

		private static int Count(string text, string part)
		{
			// Splitting yields one more piece than matches: "x-x" split on "x" gives 3 pieces, so
			// 2.
			return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
		}

		[Fact]
		public void ErrorLog_AppendsEachEntryOnce()
		{
			string log = Path.Combine(SettingsFolder, "ListError.txt");
			// A Guid makes the message unique, so older entries in the log cannot be counted.
			string message = "entry " + Guid.NewGuid();
			string added = Appended(log, () => ErrorHandler.LogErrorAndException(message, string.Empty, null));
			Assert.Equal(1, Count(added, message));
			// Each entry ends with exactly one separator line.
			Assert.Equal(1, Count(added, "-----" + Environment.NewLine));

			added = Appended(log, () => ErrorHandler.LogErrorAndException(message, "ListSource", new Exception("boom")));
			// The exception message follows the logged message after a "\n".
			Assert.Equal(1, Count(added, message + "\nboom"));
			Assert.Contains("ListSource", added);
		}
	}
}
