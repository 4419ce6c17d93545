/*
 * Builds a real main editor window over a temporary gallery without calling its constructor.
 * Configuration fields are set by reflection, Glade binds the widgets, and then four setup methods
 * run in a fixed order. Each test gets a fresh folder holding the theme file, two default images
 * and two saved categories: Food with an apple, and Drinks with an apple and milk. Tests select
 * rows through the tree and icon models, click buttons, and then reload the gallery from disk to
 * check what was written.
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
	/// The main window on a gallery of two categories, built in the constructor's order after the
	/// configuration is read, and driven by its buttons.
	/// </summary>
	[TestFixture]
	public class EditorTests {
		string dir;
		Editor editor;

		[TestFixtureSetUp]
		public void InitGtk() {
			Application.Init();
		}

		[SetUp]
		public void Open() {
			dir = GalleryTests.NewGalleryFolder();
			File.Copy(GalleryTests.Data("themes/themes.xml"), dir+"/themes.xml");
			File.Copy(GalleryTests.Data("default/notfound.png"), dir+"/notfound.png");
			File.Copy(GalleryTests.Data("default/undefined.png"), dir+"/undefined.png");
			Cathegory food = new Cathegory("Food", new Gdk.Color(0,0,0), new Gdk.Color(0,0,0), "Sans 12", dir);
			food.AddPictogram(Pict("apple", "Serif", "48", "Bold Normal"));
			food.Save();
			Cathegory drinks = new Cathegory("Drinks", new Gdk.Color(0,0,0), new Gdk.Color(0,0,0), "Sans 12", dir);
			drinks.AddPictogram(Pict("apple", "Sans", "10", "Normal Normal"));
			drinks.AddPictogram(Pict("milk", "Sans", "10", "Normal Normal"));
			drinks.Save();

			// GetUninitializedObject skips the constructor, so the fields the setup steps read are
			// set by hand before those steps run.
			editor = (Editor)FormatterServices.GetUninitializedObject(typeof(Editor));
			// All six directory keys point at the same test folder.
			foreach (string key in new string[] {"dir_gallery", "dir_themes", "dir_img", "dir_audio", "dir_default", "dir_rsrc"})
				Set(key, dir);
			Set("CatActual", string.Empty);
			Set("first_execution", true);
			Set("MyGallery", new Gallery(dir));
			Set("MyThemes", new Themes(dir));
			new Glade.XML(typeof(Editor).Assembly, "GalleryPicts.glade", "WinGallery", null).Autoconnect(editor);
			// The steps run after Autoconnect in the listed order. A name that is not found gives
			// a null MethodInfo, and Invoke then throws NullReferenceException.
			foreach (string step in new string[] {"AddEventListeners", "InitComboThemes", "AddCathegoriesToView", "InitIconView"})
				typeof(Editor).GetMethod(step, BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance).Invoke(editor, null);
		}

		[TearDown]
		public void Close() {
			((Window)DialogTests.Field(editor, "WinGallery")).Destroy();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Font size and typeface stay strings here, the same as the other pictogram fields.
		/// </summary>
		static Pictogram Pict(string name, string face, string size, string type) {
			Pictogram p = new Pictogram();
			p.pictname = name;
			p.fontface = face;
			p.fontsize = size;
			p.typeface = type;
			return p;
		}

		void Set(string name, object value) {
			typeof(Editor).GetField(name, BindingFlags.NonPublic|BindingFlags.Instance).SetValue(editor, value);
		}

		void Click(string button) {
			((Button)DialogTests.Field(editor, button)).Click();
		}

		void SelectCategory(string name) {
			TreeView tree = (TreeView)DialogTests.Field(editor, "treeCategoryView");
			// The callback returns false so the walk continues, and each row whose column 0 equals
			// the name is selected in turn.
			tree.Model.Foreach(delegate(TreeModel m, TreePath path, TreeIter iter) {
				if ((string)m.GetValue(iter, 0) == name) tree.Selection.SelectIter(iter);
				return false;
			});
		}

		void SelectPictogram(string name) {
			IconView icons = (IconView)DialogTests.Field(editor, "iconView");
			icons.Model.Foreach(delegate(TreeModel m, TreePath path, TreeIter iter) {
				// Unlike the category tree, the icon model is matched on column 1.
				if ((string)m.GetValue(iter, 1) == name) icons.SelectPath(path);
				return false;
			});
		}

		string[] Names(string cat) {
			// Builds a new Gallery from disk, so the names show what was actually saved, in stored
			// order.
			return new Gallery(dir).GetPictogramsFrom(cat).GetPictograms().ConvertAll(p => p.pictname).ToArray();
		}

		[Test]
		public void SaveKeepsTheFontSize() {
			SelectCategory("Food");
			SelectPictogram("apple");
			Click("BtSave");
			Pictogram apple = new Gallery(dir).GetPictogramsFrom("Food").GetPictogram("apple");
			// Food's apple was saved with Serif 48, so reloading after Save must give back the
			// same face and size.
			Assert.AreEqual(new string[] {"Serif", "48"}, new string[] {apple.fontface, apple.fontsize});
		}

		[Test]
		public void CutTakesOnlyThePictogramSelectedInTheShownCategory() {
			// An apple selected in Food must not be cut once Drinks is shown. The assertions
			// require both lists to come back unchanged.
			SelectCategory("Food");
			SelectPictogram("apple");
			SelectCategory("Drinks");
			Click("BtCut");
			Click("BtPaste");
			Assert.AreEqual(new string[] {"apple", "milk"}, Names("Drinks"));
			Assert.AreEqual(new string[] {"apple"}, Names("Food"));

			// Cutting Food's apple and pasting it into Drinks, which already has an apple, appends
			// it as apple0 and leaves Food empty.
			SelectCategory("Food");
			SelectPictogram("apple");
			Click("BtCut");
			SelectCategory("Drinks");
			Click("BtPaste");
			Assert.AreEqual(new string[] {"apple", "milk", "apple0"}, Names("Drinks"));
			Assert.AreEqual(new string[0], Names("Food"));
		}
	}
}
