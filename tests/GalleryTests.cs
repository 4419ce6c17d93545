/*
 * Exercises category and theme storage directly against files in a temporary folder, reloading
 * through a new Gallery or Themes to check what was written. Each test gets its own folder from
 * NewGalleryFolder, which the other fixtures also use, and the folder is deleted with its contents
 * afterwards. The tests cover loading hand-written category XML, round trips of colours and markup
 * characters, and deleting, renaming and removing categories. They also cover adding themes and
 * rejecting a theme without a description.
 */
using System;
using System.IO;
using NUnit.Framework;

namespace AmicEditor.Tests {
	/// <summary>
	/// Category and theme files on disk: each test works in a new folder holding the shipped schemas.
	/// </summary>
	[TestFixture]
	public class GalleryTests {
		string dir;

		internal static string Data(string file) {
			// Test data is resolved from the test assembly's base directory, one level up, under
			// data/.
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../data/"+file);
		}

		/// <summary>
		/// A new folder with both shipped schemas in its xsd/ folder.
		/// </summary>
		internal static string NewGalleryFolder() {
			// A GUID in N format gives each call a unique folder, so leftover or concurrent
			// folders never collide.
			string folder = Path.Combine(Path.GetTempPath(), "amic-"+Guid.NewGuid().ToString("N"));
			// CreateDirectory also creates the missing parent folder.
			Directory.CreateDirectory(folder+"/xsd");
			File.Copy(Data("gallery/xsd/cathegory.xsd"), folder+"/xsd/cathegory.xsd");
			File.Copy(Data("themes/xsd/themes.xsd"), folder+"/xsd/themes.xsd");
			return folder;
		}

		[SetUp]
		public void NewFolder() {
			dir = NewGalleryFolder();
		}

		[TearDown]
		public void RemoveFolder() {
			Directory.Delete(dir, true);
		}

		static Gdk.Color Rgb(byte r, byte g, byte b) {
			return new Gdk.Color(r, g, b);
		}

		static Pictogram Pict(string name) {
			Pictogram p = new Pictogram();
			p.pictname = name;
			return p;
		}

		Cathegory Load(string name) {
			return new Gallery(dir).GetPictogramsFrom(name);
		}

		[Test]
		public void GalleryLoadsEachValidCategoryFile() {
			// Food is complete: apple has two themed images, a styled caption and a sound, while
			// bread has empty images and empty action elements.
			File.WriteAllText(dir+"/Food.xml", @"<?xml version=""1.0"" encoding=""utf-8""?>
<cathegory><cathegoryname>Food</cathegoryname><defaultColor>#00ff00</defaultColor>
<defaultFont>Serif 14</defaultFont><defaultFontColor>#0000ff</defaultFontColor><pictograms>
<pictogram><pictname>apple</pictname><background>#ffff00</background><images>
<image><theme>Default</theme><source>apple.png</source></image>
<image><theme>Photos</theme><source>apple_photo.png</source></image></images>
<caption fontface=""Serif"" size=""14"" typeface=""Bold Normal"" color=""#ff0000"">An apple</caption>
<action><speech>apple</speech><sound>apple.wav</sound></action></pictogram>
<pictogram><pictname>bread</pictname><background>#ffffff</background><images/>
<caption fontface=""Sans"" size=""10"" typeface=""Normal Normal"" color=""#000000"">Bread</caption>
<action><speech/><sound/></action></pictogram></pictograms></cathegory>");
			// Broken is not well-formed, and Invalid is well-formed but lacks the elements Food
			// has. A count of one requires that both are skipped without failing the load.
			File.WriteAllText(dir+"/Broken.xml", "<cathegory><cathegoryname>Broken</cathegoryname>");
			File.WriteAllText(dir+"/Invalid.xml", "<cathegory><cathegoryname>Invalid</cathegoryname></cathegory>");

			Gallery gallery = new Gallery(dir);
			Assert.AreEqual(1, gallery.getCathegories().Count);
			Cathegory food = gallery.GetPictogramsFrom("Food");
			Assert.AreEqual(2, food.numpicts);
			// TransformColor turns a colour's ToString text into the #rrggbb form written in the
			// file.
			Assert.AreEqual("#00ff00", food.TransformColor(food.BackgroundColor.ToString()));
			Assert.AreEqual("#0000ff", food.TransformColor(food.DefaultFontColor.ToString()));
			Assert.AreEqual("Serif 14", food.DefaultFont);

			Pictogram apple = food.GetPictogram("apple");
			Assert.AreEqual("apple_photo.png", apple.getImageFromTheme("Photos"));
			Assert.AreEqual(2, apple.images.Count);
			Assert.AreEqual("An apple", apple.caption);
			Assert.AreEqual(new string[] {"Serif", "14", "Bold Normal"}, new string[] {apple.fontface, apple.fontsize, apple.typeface});
			Assert.AreEqual("#ff0000", food.TransformColor(apple.fontcolor.ToString()));
			Assert.AreEqual("#ffff00", food.TransformColor(apple.background.ToString()));
			Assert.AreEqual("apple.wav", apple.actionSound);
			Assert.AreEqual(0, food.GetPictogram("bread").images.Count);
		}

		[Test]
		public void SavedCategoryComesBackWithItsColours() {
			// The name passed ends in .xml, yet the category reloads as Toys and cat.file is
			// Toys.xml, so the extension is not doubled.
			Cathegory cat = new Cathegory("Toys.xml", Rgb(0x0a,0x80,0xff), Rgb(0xff,0x80,0x00), "Sans 12", dir);
			Pictogram ball = Pict("ball");
			ball.background = Rgb(0xff,0x80,0x00);
			// Low components such as 0x01 and 0x0f check that each channel is written as two hex
			// digits.
			ball.fontcolor = Rgb(0x01,0x0f,0x10);
			ball.caption = "A ball";
			ball.actionSpeech = "ball";
			ball.setImageTheme("ball.png", "Default");
			cat.AddPictogram(ball);
			Assert.IsTrue(cat.Save());

			Cathegory back = Load("Toys");
			Assert.AreEqual("Toys.xml", cat.file);
			Assert.AreEqual("#0a80ff", back.TransformColor(back.BackgroundColor.ToString()));
			Assert.AreEqual("#ff8000", back.TransformColor(back.DefaultFontColor.ToString()));
			Pictogram p = back.GetPictogram("ball");
			Assert.AreEqual("#ff8000", back.TransformColor(p.background.ToString()));
			Assert.AreEqual("#010f10", back.TransformColor(p.fontcolor.ToString()));
			Assert.AreEqual("ball.png", p.getImageFromTheme("Default"));
			Assert.AreEqual("A ball", p.caption);
			Assert.AreEqual("ball", p.actionSpeech);
		}

		[Test]
		public void NamesWithMarkupComeBack() {
			// An ampersand and angle brackets in the category, pictogram and caption text must
			// survive a save and load as plain characters.
			Cathegory cat = new Cathegory("Fruit & Veg", Rgb(0,0,0), Rgb(0,0,0), "Sans 12", dir);
			Pictogram salt = Pict("salt <fine>");
			salt.caption = "Salt & pepper";
			cat.AddPictogram(salt);
			Assert.IsTrue(cat.Save());

			Assert.AreEqual("Salt & pepper", Load("Fruit & Veg").GetPictogram("salt <fine>").caption);
		}

		[Test]
		public void DelRemovesTheLastMatchAndCountsOnlyRemovals() {
			Cathegory cat = new Cathegory("Toys", Rgb(0,0,0), Rgb(0,0,0), "Sans 12", dir);
			// Two pictograms share the name ball. Del removes the later one, so the first instance
			// stays and numpicts drops from three to two.
			Pictogram first = Pict("ball");
			cat.AddPictogram(first);
			cat.AddPictogram(Pict("ball"));
			cat.AddPictogram(Pict("doll"));

			cat.Del("ball");
			Assert.AreEqual(2, cat.numpicts);
			Assert.AreSame(first, cat.GetPictogram("ball"));
			// Deleting a name that is not present leaves the count unchanged.
			cat.Del("kite");
			Assert.AreEqual(2, cat.numpicts);
			Assert.IsTrue(cat.ExistsPicWithName("doll"));
			cat.Del("doll");
			Assert.IsFalse(cat.ExistsPicWithName("doll"));
		}

		[Test]
		public void RenameMovesTheFileAndTheName() {
			// The constructor alone is relied on to create the Toys category file, without any
			// call to Save.
			new Cathegory("Toys", Rgb(0,0,0), Rgb(0,0,0), "Sans 12", dir);
			Gallery gallery = new Gallery(dir);

			// Renaming a category to its own name returns false.
			Assert.IsFalse(gallery.Rename("Toys", "Toys"));
			Assert.IsTrue(gallery.Rename("Toys", "Games"));
			Assert.IsFalse(File.Exists(dir+"/Toys.xml"));
			Assert.IsTrue(gallery.Exists("Games"));
			Assert.IsNotNull(Load("Games"));

			// Renaming a category that does not exist returns true but creates no file.
			Assert.IsTrue(gallery.Rename("Kites", "Planes"));
			Assert.IsFalse(File.Exists(dir+"/Planes.xml"));
		}

		[Test]
		public void RemoveDeletesTheFileAndTheCategory() {
			new Cathegory("Toys", Rgb(0,0,0), Rgb(0,0,0), "Sans 12", dir);
			Gallery gallery = new Gallery(dir);

			gallery.Remove("Toys");
			Assert.IsFalse(gallery.Exists("Toys"));
			Assert.IsFalse(File.Exists(dir+"/Toys.xml"));
		}

		[Test]
		public void ThemesAddedAreReadBack() {
			Themes themes = new Themes(dir);
			Assert.AreEqual(0, themes.getThemes().Count);
			Assert.IsTrue(themes.Add(new Theme("Photos", "Photographs")));

			Themes back = new Themes(dir);
			Assert.AreEqual(1, back.getThemes().Count);
			Assert.AreEqual("Photographs", back.getThemes()[0].description);
			Assert.IsTrue(back.Exists("Photos"));

			// A themes file whose only theme has just a name loads as an empty list.
			File.WriteAllText(dir+"/themes.xml", "<themes><theme><name>Photos</name></theme></themes>");
			Assert.AreEqual(0, new Themes(dir).getThemes().Count);
		}
	}
}
