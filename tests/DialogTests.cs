/*
 * Builds the editor's Glade windows and dialogs and uses reflection to check that each field
 * marked with the Glade widget attribute was filled. It also drives dialogs by clicking their
 * buttons. All tests in the fixture share one GTK init and one temporary gallery folder, which is
 * removed at teardown. The OK-button tests read their results from static fields on the editor
 * type, so each test clears the flag first to show that the click set it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Gtk;
using NUnit.Framework;
using Editor = global::AmicEditor.AmicEditor;

namespace AmicEditor.Tests {
	/// <summary>
	/// The Glade resources bind every [Widget] field, and the OK buttons publish their results.
	/// </summary>
	[TestFixture]
	public class DialogTests {
		string dir;

		[TestFixtureSetUp]
		public void InitGtk() {
			Application.Init();
			dir = GalleryTests.NewGalleryFolder();
		}

		[TestFixtureTearDown]
		public void RemoveFolder() {
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Reads a private instance field by name, and the other fixtures use it too. A wrong name
		/// gives a null FieldInfo, so the call throws NullReferenceException instead of failing an
		/// assertion.
		/// </summary>
		internal static object Field(object o, string name) {
			return o.GetType().GetField(name, BindingFlags.NonPublic|BindingFlags.Instance).GetValue(o);
		}

		static void AssertBound(object o) {
			foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.NonPublic|BindingFlags.Instance)) {
				// Only fields that carry the Glade widget attribute are checked. Any such field
				// that Autoconnect left null fails the test, with the field name as the message.
				if (f.IsDefined(typeof(Glade.WidgetAttribute), false))
					Assert.IsNotNull(f.GetValue(o), f.Name);
			}
		}

		/// <summary>
		/// Clicks the button from inside the dialog's own loop; a guard ends the loop if OK does not.
		/// </summary>
		static void ClickWhileShown(object dialog, System.Action show, string button) {
			// quit stays true unless the guard fires, so the assertion can tell a dialog closed by
			// the click from one ended by the timeout.
			bool quit = true;
			// The callback is queued before show, so it runs once the loop is idle. Returning
			// false makes it click only once.
			GLib.Idle.Add(delegate { ((Button)Field(dialog, button)).Click(); return false; });
			// After 5000 ms the guard records the failure and quits the loop, so a dialog that
			// ignores OK cannot hang the run.
			uint guard = GLib.Timeout.Add(5000, delegate { quit = false; Application.Quit(); return false; });
			show();
			// Removing the guard once show returns keeps it from quitting a later test's loop.
			GLib.Source.Remove(guard);
			Assert.IsTrue(quit, "the dialog stayed open");
		}

		[Test]
		public void MainWindowBindsEveryWidget() {
			// The object is created without running its constructor, so only the Glade binding is
			// exercised on a bare instance.
			object editor = FormatterServices.GetUninitializedObject(typeof(Editor));
			new Glade.XML(typeof(Editor).Assembly, "GalleryPicts.glade", "WinGallery", null).Autoconnect(editor);
			AssertBound(editor);
			((Window)Field(editor, "WinGallery")).Destroy();
		}

		[Test]
		public void ChooserDialogsBindEveryWidget() {
			// Neither none.png nor none.wav exists in the folder; these tests only check that
			// construction binds the widgets.
			SaveFileWindow image = new SaveFileWindow(dir+"/none.png");
			AssertBound(image);
			((Dialog)Field(image, "ChooseFile")).Destroy();
			SaveSoundWindow sound = new SaveSoundWindow(dir+"/none.wav");
			AssertBound(sound);
			((Dialog)Field(sound, "ChooseFile")).Destroy();
		}

		/// <summary>
		/// Drains pending GTK events fifty times with a 10 ms sleep between rounds, about half a
		/// second in all. This lets the chooser's signals from SetFilename be handled before the
		/// field is read.
		/// </summary>
		static void Pump() {
			for (int i = 0; i < 50; i++) {
				while (Application.EventsPending()) Application.RunIteration();
				System.Threading.Thread.Sleep(10);
			}
		}

		[Test]
		public void ImageChooserTakesNoFolderAfterAnImage() {
			// A real PNG is copied under a new name to give the chooser an image. Later, dir/xsd
			// is the schema folder, so the second selection is a folder.
			File.Copy(GalleryTests.Data("default/notfound.png"), dir+"/red.png", true);
			SaveFileWindow image = new SaveFileWindow(dir+"/none.png");
			FileChooserWidget chooser = (FileChooserWidget)Field(image, "ImgSelectorWidget");
			chooser.SetFilename(dir+"/red.png");
			Pump();
			// ImageIsValid can only be read after Pump, because it changes in response to the
			// chooser's events.
			Assert.IsTrue((bool)Field(image, "ImageIsValid"));
			chooser.SetFilename(dir+"/xsd");
			Pump();
			Assert.IsFalse((bool)Field(image, "ImageIsValid"));
			((Dialog)Field(image, "ChooseFile")).Destroy();
		}

		[Test]
		public void NewThemeOkPublishesTheTheme() {
			NewThemeDialog dlg = new NewThemeDialog(new Themes(dir));
			AssertBound(dlg);
			((Entry)Field(dlg, "ThemeName")).Text = "Photos";
			((TextView)Field(dlg, "Desc")).Buffer.Text = "Photographs";
			// The static is cleared first so the assertion proves this click set it, not an
			// earlier test.
			Editor.CreateNewTheme = false;

			ClickWhileShown(dlg, dlg.Show, "BtOk");
			Assert.IsTrue(Editor.CreateNewTheme);
			Assert.AreEqual("Photos", Editor.CreatedThemeName);
			Assert.AreEqual("Photographs", Editor.CreatedThemeDesc);
		}

		[Test]
		public void NewCathegoryOkPublishesTheCategory() {
			NewCathegoryDialog dlg = new NewCathegoryDialog(new Gallery(dir));
			AssertBound(dlg);
			((Entry)Field(dlg, "CatName")).Text = "Toys";
			((ColorButton)Field(dlg, "CatColor")).Color = new Gdk.Color(0x0a, 0x80, 0xff);
			((FontButton)Field(dlg, "CatFont")).SetFontName("Serif 14");
			Editor.CreateNewCat = false;

			ClickWhileShown(dlg, dlg.Show, "BtOk");
			Assert.IsTrue(Editor.CreateNewCat);
			Assert.AreEqual("Toys", Editor.CreatedCathegoryName);
			Assert.AreEqual("Serif 14", Editor.CreatedCathegoryFont);
			// The colours are compared through ToString, so the check is on the text form of the
			// colour and not on object equality.
			Assert.AreEqual(new Gdk.Color(0x0a, 0x80, 0xff).ToString(), Editor.CreatedCathegoryColor.ToString());
		}
	}
}
