/*
 * Runs a GTK# editor for a pictogram gallery. The constructor reads directory paths from a
 * key=value config file, loads the gallery and themes from those directories, builds the window
 * from a Glade file and wires the handlers, then blocks in the GTK main loop. Selecting a category
 * row loads it into PictogramsActual and rebuilds the icon view. Selecting an icon sets CurrentPic
 * and a copy, SelectedPic, which the detail panel edits; Save writes the form back into CurrentPic
 * and saves the category. Copy, cut and paste share Copied, CopyOrCut and CatFromCut, and dialogs
 * report back through the static properties, which are read right after each dialog's Show call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Glade;
using Gtk;
using Mono.Unix;

namespace AmicEditor
{
	public class AmicEditor
	{
		/// <summary>
		/// Column indexes into IconStore. Column 0 holds the category name, column 1 the pictogram
		/// name (the label and the sort key) and column 2 the scaled thumbnail.
		/// </summary>
		private const int COL_DISPLAY_NAME = 1;
		private const int COL_PIXBUF = 2;
		
		/// <summary>
		/// Row of the category tree last reported by the selection handler, written through the out
		/// parameter of GetSelected.
		/// </summary>
		TreeIter iterSelected;
		
		//
		//Original GUI
		//
		[Widget] private Window WinGallery;
		[Widget] private Button BtAddCathegory, BtRemoveCathegory;
		
		[Widget] private Button BtNew, BtDel, BtImport, BtCopy, BtCut, BtPaste;
		
		[Widget] private EventBox eventboxPict;
		[Widget] private MenuBar menubar1;	
		
		[Widget] private ComboBoxEntry ComboBoxTheme;
		[Widget] private Button BtNewTheme;
		[Widget] private Button BtRestore;
		[Widget] private Button BtSave;
		[Widget] private Entry InputTextName;
		[Widget] private ComboBoxEntry ComboBoxClass;
		[Widget] private Entry InputTextCaption;
		[Widget] private FontButton btnFont;
		[Widget] private ColorButton BtnFontColor; 
		[Widget] private ColorButton BtnBackground; 
		[Widget] private ComboBoxEntry InputComboTheme; 
		[Widget] private Button BtImgSel;
		[Widget] private Button BtSndSel;
		[Widget] private Image PictImageToShow;
		[Widget] private Entry InputTextToSpeech;
		[Widget] private Image imgSound, imgSpeech;
		[Widget] private TreeView treeCategoryView;
		/// <summary>
		/// Used at startup as the default-image button icon and later rebuilt by RefreshImageTheme.
		/// Only its scaled Pixbuf is handed to PictImageToShow.
		/// </summary>
		private Image MiImage;
		[Widget] private Button BtImgDefault;
		[Widget] private HBox BoxIconView;
		
		/// <summary>
		/// sw is created once by InitIconView. IconStore and iconView are replaced on every
		/// AddPictogramsToView call, so handlers must read them through these fields rather than
		/// keep earlier references.
		/// </summary>
		private ScrolledWindow sw;
		private VBox vboxIcons;
		private ListStore IconStore;
		private IconView iconView;
		
		//
		//AmicModel
		//
		private Gallery MyGallery;
		private Themes MyThemes;			
		private Cathegory PictogramsActual;
		/// <summary>
		/// CurrentPic is the pictogram object looked up in PictogramsActual, and only Save changes
		/// it. SelectedPic is a Copy of it that receives image changes, so Restore can drop those
		/// changes by copying again.
		/// </summary>
		private Pictogram CurrentPic;
		private Pictogram SelectedPic;
		/// <summary>
		/// Pictogram taken by Copy when Cut or Copy is pressed; Paste adds a further Copy of it.
		/// </summary>
		private Pictogram Copied;
		//
		//ConfFile
		//
		private string dir_resources = string.Empty;
		/// <summary>
		/// Each directory is set by LoadConf from the key of the same name. File paths are then
		/// formed as directory + "/" + file name.
		/// </summary>
		private string dir_img = string.Empty;
		private string dir_audio = string.Empty;
		private string dir_xml = string.Empty;
		private string dir_gallery = string.Empty;
		private string dir_themes = string.Empty;
		private string dir_rsrc = string.Empty;
		private string dir_default = string.Empty;
		//
		//Copied & Cutted
		//
		private int CopyOrCut = 0;
		/// <summary>
		/// CopyOrCut above is 0 when nothing is pending, 1 after Copy and 2 after Cut. CatFromCut
		/// names the category that a cut pictogram is deleted from when it is pasted.
		/// </summary>
		private string CatFromCut = string.Empty;
		//
		//Selected
		//
		private string CatActual = string.Empty;
		private Gdk.Color CatColor = new Gdk.Color(0,0,0);
		//
		//First time executing 
		//
		private bool first_execution = true;
		
		//
		//Propertys 
		
		//When creating new Cat
		public static bool CreateNewCat {get; set;}
		/// <summary>
		/// Read by HandleBtAddCathegoryClicked when CreateNewCat is true. Being static, they can be
		/// set by code that holds no reference to this instance.
		/// </summary>
		public static String CreatedCathegoryName {get; set;}
		public static Gdk.Color CreatedCathegoryColor {get; set;}
		public static Gdk.Color CreatedCathegoryFontColor {get; set;}
		public static String CreatedCathegoryFont {get; set;}
		
		//Creating new Theme
		public static bool CreateNewTheme {get; set;}
		/// <summary>
		/// Read by HandleBtNewThemeClicked, which resets CreateNewTheme to false after adding the
		/// theme.
		/// </summary>
		public static String CreatedThemeName {get; set;}
		public static String CreatedThemeDesc {get; set;}
		
		//Save
		public static String SelectedImageFile {get; set;}
		/// <summary>
		/// The image and sound handlers compare these with the path they gave the file window. An
		/// unchanged value, or a file that doesn't exist, is treated as a cancel.
		/// </summary>
		public static String SelectedSoundFile {get; set;}

		/// <summary>
		/// Constructing the editor runs the whole application, because the constructor ends in
		/// Application.Run.
		/// </summary>
		public static void Main (string[] args)
		{
			new AmicEditor(args);
		}
		
		/// <summary>
		/// LoadConf must come first because Gallery and Themes are built from its directory fields.
		/// Autoconnect must run before any [Widget] field is touched.
		/// </summary>
		public AmicEditor (string[] args)
		{
			Application.Init ();
			
			// Sets the translation domain used by the Catalog.GetString messages in the save
			// dialogs.
			Catalog.Init ("selteria-amic-editor", "/usr/share/locale/");
			//
			//Loading Conf
			//
			LoadConf();
			//
			//Loading Gallery
			//
			MyGallery = new Gallery(dir_gallery);
			
			//
			//Loading Theme
			//
			MyThemes = new Themes(dir_themes);
			
			//
			//Loading Glade file
			//
			Glade.XML gxml = new Glade.XML (null, "GalleryPicts.glade", "WinGallery", null);
			// Fills the [Widget] fields from the widgets of the same names in the Glade file;
			// until this call they are null.
			gxml.Autoconnect (this);

			// Uses Default.png from dir_rsrc as the default-image button icon, or a stock icon
			// when that file is absent.
			if (File.Exists(dir_rsrc+ "/Default.png" ))
			{			
				MiImage = new Image(dir_rsrc+ "/Default.png" );
				BtImgDefault.Image = MiImage;
			}
			else
			{
				MiImage = new Image(Gtk.Stock.Remove, Gtk.IconSize.Button);
				BtImgDefault.Image = MiImage;
			}
			BtImgSel.Image = new Image(Gtk.Stock.File, Gtk.IconSize.Button);
			BtImgSel.ImagePosition = Gtk.PositionType.Right;
			
			// Handlers are attached before the combos are filled, so the SetActiveIter calls in
			// InitComboThemes already fire the theme Changed handlers. Those handlers only act on
			// PictogramsActual and SelectedPic, which are still null at this point.
			AddEventListeners();
			//
			//Loading Themes to ComboBox
			//
			InitComboThemes();
			//
			//Loading Cathegories
			//
			AddCathegoriesToView();
			//
			//Loading IconView
			//
			InitIconView();
			
			WinGallery.ShowAll();
			
			// Blocks until EventTancarFinestra calls Application.Quit.
			Application.Run ();
		}
		
		
		/* User Interface Methods  */
		public void InitComboThemes()
		{
			// Both theme combos share one store, so their lists stay identical. ComboBoxTheme
			// picks the theme used for the thumbnails, and InputComboTheme picks the theme whose
			// image the detail panel edits.
			Gtk.ListStore combostore = new Gtk.ListStore (typeof (string), typeof (string), typeof(string));
			// Clear removes previously packed renderers, so calling this again after a theme is
			// added does not stack renderers.
			ComboBoxTheme.Clear();
			InputComboTheme.Clear();
			
			CellRendererText cell = new CellRendererText ();
			ComboBoxTheme.PackStart (cell, true);
			InputComboTheme.PackStart (cell, true);
			ComboBoxTheme.AddAttribute (cell, "text", 0);
			InputComboTheme.AddAttribute (cell, "text", 0);
			
			ComboBoxTheme.Model = combostore;
			InputComboTheme.Model = combostore;
			ComboBoxTheme.TextColumn = 0;
			InputComboTheme.TextColumn = 0;
			
			foreach(Theme theme in MyThemes.themes)
			{
				combostore.AppendValues (theme.name, theme.description);
			}
			// Activates the first theme in both combos, which fires their Changed handlers.
			TreeIter iter;
			ComboBoxTheme.Model.GetIterFirst(out iter);
			InputComboTheme.Model.GetIterFirst(out iter);
			ComboBoxTheme.SetActiveIter(iter);
			InputComboTheme.SetActiveIter(iter);
			
		}
		
		/// <summary>
		/// Reads the file line by line. Each line containing '=' is split on '=', and parts[1] goes
		/// to the field whose name equals parts[0]. Unknown keys and lines without '=' are ignored,
		/// and nothing is trimmed, so "dir_img = /x" would not match. For example, "dir_img=/x/img"
		/// sets dir_img to "/x/img", while in "k=a=b" only "a" is kept. If the file can't be
		/// opened, the exception leaves the constructor.
		/// </summary>
		protected void LoadConf()
		{
			StreamReader sr = File.OpenText("/etc/selteria-amic/amic.conf");
			string line;
			
			while ((line = sr.ReadLine()) != null)
			{
				if (line.IndexOf('=') > -1)
                {
					string[] parts = line.Split('=');
					Console.WriteLine(parts[0]+" val "+parts[1]);
					
					switch (parts[0])
					{
						case "dir_resources":
							dir_resources = parts[1];
							break;
						case "dir_img":
							dir_img = parts[1];
							break;
						case "dir_audio":
							dir_audio = parts[1];
							break;
						case "dir_xml":
							dir_xml = parts[1];
							break;
						case "dir_gallery":
							dir_gallery = parts[1];
							break;
						case "dir_themes":
							dir_themes = parts[1];
							break;
						case "dir_rsrc":
							dir_rsrc = parts[1];
							break;
						case "dir_default":
							dir_default = parts[1];
							break;
					}
				}
			}
			sr.Close();
		}
		
		/// <summary>
		/// Creates the scrolled container that AddPictogramsToView swaps icon views into. It must
		/// run before that method's first call, which reads sw.Children.
		/// </summary>
		public void InitIconView()
		{
			sw = new ScrolledWindow();
			
			sw.ShadowType = ShadowType.EtchedIn;
			sw.SetPolicy (PolicyType.Automatic,PolicyType.Automatic);

			sw.SetSizeRequest (200,200); 	
			BoxIconView.PackStart (sw, true, true, 0);
			
			BoxIconView.SetSizeRequest(300, 300);
			
		}
		
		/// <summary>
		/// Rebuilds the category model from the gallery on every call. Columns, attributes and the
		/// selection handler are added only on the first call, guarded by first_execution, so
		/// repeated calls don't duplicate them. col2 is never appended, so the file value in store
		/// column 2 is kept but not shown.
		/// </summary>
		public void AddCathegoriesToView()
		{	
			List<Cathegory> cats = MyGallery.getCathegories();
			
			TreeViewColumn col = new TreeViewColumn ();
			TreeViewColumn col1 = new TreeViewColumn ();
			TreeViewColumn col2 = new TreeViewColumn ();
			col.Title = "Cathegory name";
			col1.Title = "Pictograms";

			CellRendererText crt = new CellRendererText();
			CellRendererText crt1 = new CellRendererText();
			CellRendererText crt2 = new CellRendererText();
			col.PackStart (crt, true);
			col1.PackStart (crt1, true);
			col2.PackStart (crt2, true);
			if (first_execution)
			{
				treeCategoryView.AppendColumn (col);
				treeCategoryView.AppendColumn (col1);
				first_execution = false;
				col.AddAttribute (crt, "text", 0);
				col1.AddAttribute (crt1, "text", 1);
				col2.AddAttribute (crt2, "text", 2);
				treeCategoryView.Selection.Changed += new EventHandler (HandleTreeCategoryViewSelectionChanged);
			}

			Gtk.ListStore store = new Gtk.ListStore (typeof (string), typeof (string), typeof(string));

			for (int i=0; i<cats.Count; i++)
			{
				store.AppendValues (cats[i].cathegoryname, cats[i].numpicts.ToString(), cats[i].file );
			}
		
			// Only the renderer created on the first call is packed into a displayed column, so
			// that renderer's edits are the ones that reach HandleCategoriaEdited.
			crt.Editable = true;	
			crt.Edited += new EditedHandler(HandleCategoriaEdited);
			// The store is wrapped in a filter with no virtual root. Selection iters therefore
			// belong to the filter, so values are read through the model returned by GetSelected.
			Gtk.TreeModelFilter MyFilteredModel = new Gtk.TreeModelFilter (store, null);
			treeCategoryView.Model = MyFilteredModel;
		}
		
		/// <summary>
		/// With no selection, cat_name stays empty and is still passed to GetPictogramsFrom, and
		/// the icon view is rebuilt only for a non-null result. CurrentPic is cleared and the
		/// detail panel disabled, because no icon is selected for the new category.
		/// </summary>
		void HandleTreeCategoryViewSelectionChanged (object sender, EventArgs e)
		{
			
			TreeModel model;
			string cat_name = string.Empty;
			
			if (((TreeSelection)sender).GetSelected (out model, out iterSelected))
			{
				cat_name = (string) model.GetValue (iterSelected, 0);
			}
			Console.WriteLine("Loading Pictograms from... "+cat_name);
			PictogramsActual = MyGallery.GetPictogramsFrom(cat_name);
			
			if (PictogramsActual != null)
			{
				AddPictogramsToView(PictogramsActual);
			}
			CatActual = cat_name;
			CurrentPic = null;
			SetControlsPictogram(false);
		}
		
		/// <summary>
		/// Enables or disables all detail-panel widgets together. Only
		/// HandleIconViewSelectionChanged passes true, and only while an icon is selected.
		/// </summary>
		public void SetControlsPictogram(bool estat)
		{
			InputTextName.Sensitive = estat;
			ComboBoxClass.Sensitive = estat;
			InputTextCaption.Sensitive = estat;
			btnFont.Sensitive = estat;
			BtnFontColor.Sensitive = estat;
			BtnBackground.Sensitive = estat;
			InputComboTheme.Sensitive = estat;
			BtImgSel.Sensitive = estat;
			eventboxPict.Sensitive = estat;
			BtImgDefault.Sensitive = estat;
			PictImageToShow.Sensitive =estat;
			InputTextToSpeech.Sensitive =estat;
			BtSndSel.Sensitive =estat;
			imgSound.Sensitive =estat;
			imgSpeech.Sensitive =estat;
		}
		
		/// <summary>
		/// Rebuilds the icon view from scratch. It makes a new store sorted by pictogram name, adds
		/// one row per pictogram with a 100x100 thumbnail for the theme active in ComboBoxTheme,
		/// then places a fresh IconView in sw. Passing null leaves an empty view. Exceptions are
		/// only logged, so a failure leaves the view partly rebuilt.
		/// </summary>
		public void AddPictogramsToView(Cathegory Cat)
		{
			IconStore = new ListStore (typeof(string), typeof(string), typeof(Gdk.Pixbuf), typeof(bool));
			// Rows appear alphabetically by pictogram name, whatever their order in the category.
			IconStore.SetSortColumnId (COL_DISPLAY_NAME, SortType.Ascending);
			
			try
			{
				// A ScrolledWindow holds a single child, so the previous view is removed before a
				// new one is added.
				if (sw.Children.Length > 0)
				{
					Widget old = sw.Children[0];
					sw.Remove(old);
				}
				IconStore.Clear();
				if (Cat != null)
				{
					Gdk.Pixbuf pixbuf;
					
					foreach (Pictogram pict in Cat.GetPictograms())
					{
						Console.WriteLine("pict..."+pict.pictname);
						if (pict.images.Count > 0)
						{
							// Keeps the last image whose theme equals the active theme text. For
							// example, with images themed A, B, A and theme A active, index_im
							// ends at 2.
							bool not_found = true;
							int index_im = 0;
							Console.WriteLine("PICTS: "+pict.images.Count);
							for (int i=0; i< pict.images.Count; i++)
							{
								Console.WriteLine("Tema: " +pict.images[i].theme);
								Console.WriteLine("Imatge: " +pict.images[i].source);
								if (pict.images[i].theme == ComboBoxTheme.ActiveText)
								{
									Console.WriteLine("*************************** Trobem el tema "+ pict.images[i].theme+" amb "+pict.images[i].source   );
									index_im = i;
									not_found = false;
								}
							}

							// Uses undefined.png when the pictogram has images but none for this
							// theme, and notfound.png when the matching file is missing from
							// dir_img or the pictogram has no images at all.
							if (not_found)
							{
								Console.WriteLine("NO HI HA IMATGES PER AL TEMA NOU EN AQUEST PICT "+pict.pictname);
								Image image = new Image(dir_default+"/undefined.png" );
								pixbuf = image.Pixbuf;
							}
							else
							{
								if (File.Exists(dir_img + "/" + pict.images[index_im].source ))
								{
									Image image = new Image(dir_img + "/" + pict.images[index_im].source );
									pixbuf =  image.Pixbuf;
								}
								else
								{
									Console.WriteLine("NO EXISTEIX "+ dir_img + "/" + pict.images[index_im].source );
									Image image = new Image(dir_default+"/notfound.png" );
									pixbuf =  image.Pixbuf;
								}
							}				
						} 
						else
						{
							Console.WriteLine("NO HI HA IMATGES PER AL PICTOGRAMA "+pict.pictname);
							Image image = new Image(dir_default+"/notfound.png" );
							pixbuf = image.Pixbuf;
						}
						
						// Every thumbnail is scaled to 100x100 whatever its aspect ratio.
						pixbuf = pixbuf.ScaleSimple(100,100, Gdk.InterpType.Bilinear);
						IconStore.AppendValues (Cat.cathegoryname, pict.pictname, pixbuf, true);
					}
				}
				
				if (iconView != null)
				{
					// The old view was already removed from sw above. Destroying it releases it
					// together with its SelectionChanged handler.
					iconView.Destroy();
				}

				iconView = new IconView(IconStore);
				
				iconView.SelectionMode = SelectionMode.Single;
				iconView.TextColumn = COL_DISPLAY_NAME;
				iconView.PixbufColumn = COL_PIXBUF;			

				iconView.SelectionChanged += new EventHandler(HandleIconViewSelectionChanged);
				
				if (iconView != null)
				{
					sw.Add(iconView);
				}

				iconView.GrabFocus();
				
				iconView.Show();
				sw.Show();
			} catch (Exception e)
			{
				Console.WriteLine("Exception: "+e);
			}
		}
		
		/// <summary>
		/// Reads the pictogram and category names of the first selected item; both stay empty when
		/// nothing is selected. CatActual is overwritten with that category, so clearing the
		/// selection empties it. For a named item, CurrentPic is looked up in PictogramsActual and
		/// the form and preview are refreshed.
		/// </summary>
		void HandleIconViewSelectionChanged (object sender, EventArgs e)
		{
			string nomPictActual = string.Empty;
			string categoria = string.Empty;
			TreePath treepath;
			TreeIter iter;
			
			if (iconView.SelectedItems.Length > 0)
			{
				treepath  =  iconView.SelectedItems[0];
				IconStore.GetIter(out iter, treepath);
			
				nomPictActual = IconStore.GetValue(iter,COL_DISPLAY_NAME).ToString();
				categoria = IconStore.GetValue(iter,0).ToString();
			}
			
			CatActual = categoria;
			Console.WriteLine("nomPictActual= "+ nomPictActual + ", Categoria="+categoria);
			try
			{
				if (nomPictActual != string.Empty)
				{		
					CurrentPic = PictogramsActual.GetPictogram(nomPictActual);
					RefreshInfoPictogram();
					RefreshImageTheme();
				}
			}
			catch (Exception exc)
			{
				Console.WriteLine("Exception: "+exc);
			}
			
			if (iconView.SelectedItems.Length > 0)
			{
				SetControlsPictogram(true);
				
			}
			else
			{
				SetControlsPictogram(false);
			}
		}
		
		/// <summary>
		/// Replaces SelectedPic with a fresh Copy of CurrentPic and fills the form from it, so
		/// image edits touch only the copy until Save. CurrentPic must not be null. The sound label
		/// is blanked when the file is not found under dir_audio, and Save then stores that blank
		/// label as the sound.
		/// </summary>
		public void RefreshInfoPictogram()
		{
				if (SelectedPic != null)
				{
					SelectedPic = null;
				}
				
				SelectedPic = CurrentPic.Copy();	

				InputTextName.Text = SelectedPic.pictname;
				InputTextCaption.Text = SelectedPic.caption;
				InputTextToSpeech.Text = SelectedPic.actionSpeech;
				Console.WriteLine("El SO VAL:"+SelectedPic.actionSound);
				Console.WriteLine("RUTA: "+dir_audio);
				if (SelectedPic.actionSound != string.Empty && File.Exists(dir_audio + "/" + SelectedPic.actionSound))
				{
					Console.WriteLine("Exists: "+dir_audio+"/"+SelectedPic.actionSound);
					BtSndSel.Label = SelectedPic.actionSound;
				}
				else
				{
					Console.WriteLine("Not Exists: "+dir_audio+"/"+SelectedPic.actionSound);
					BtSndSel.Label = string.Empty;
				}
				
				//
				//Demanen totes les categories les injecta en un comboBox
				//
				List<Cathegory> cats = MyGallery.getCathegories();
				// The category combo is rebuilt on each refresh from all gallery categories. Clear
				// stops renderers from piling up.
				Gtk.ListStore combostore = new Gtk.ListStore (typeof (string));
				ComboBoxClass.Clear();
			
				CellRendererText cell = new CellRendererText ();
				ComboBoxClass.PackStart (cell, true);
				ComboBoxClass.AddAttribute (cell, "text", 0);
				ComboBoxClass.Model = combostore;
				ComboBoxClass.TextColumn = 0;
				
				for (int i=0; i<cats.Count; i++)
				{
					combostore.AppendValues(cats[i].cathegoryname);
				}
				
				// Walks the rows and activates the one equal to CatActual; if none matches, no row
				// is activated here.
				TreeIter iter;
				ComboBoxClass.Model.GetIterFirst(out iter);
				do 
				{
	                GLib.Value val = new GLib.Value();
	                ComboBoxClass.Model.GetValue(iter, 0, ref val);
	                if ((val.Val as string).Equals(CatActual)) 
					{
						Console.WriteLine("Cat: "+CatActual);
						ComboBoxClass.SetActiveIter(iter);
						break;
					}
	            } while (ComboBoxClass.Model.IterNext (ref iter));
			
				// Joins family, typeface and size into one name, such as "Sans Bold 12", which the
				// FontButton parses.
				btnFont.SetFontName(SelectedPic.fontface+" "+SelectedPic.typeface+" "+SelectedPic.fontsize);
				Console.WriteLine("Color: "+SelectedPic.fontcolor);
				BtnFontColor.Color = SelectedPic.fontcolor;
				Console.WriteLine("Fons: "+SelectedPic.background);
				BtnBackground.Color = SelectedPic.background;
				
		}
		
		/* Events Methods  */
		private void HandleCategoriaEdited (object o, EditedArgs args)
		{
	 		// Renames the category held in CatActual; the edited row's path is not consulted. The
	 		// tree is rebuilt only when Rename returns true.
	 		if (MyGallery.Rename(CatActual, args.NewText))
			{
				AddCathegoriesToView();
			}
		}
		
		/// <summary>
		/// Removes the category named by CatActual, then rebuilds the tree and empties the icon
		/// view. PictogramsActual and CurrentPic keep their values.
		/// </summary>
		void HandleBtRemoveCathegoryClicked (object sender, EventArgs e)
		{
			if (CatActual != string.Empty)
			{
				Console.WriteLine("Removing Cathegory: "+CatActual);
				MyGallery.Remove(CatActual);
				AddCathegoriesToView();		
				AddPictogramsToView(null);	
			}
		}
		
		/// <summary>
		/// Reads the static Created* values right after dlg.Show(). A category is created only when
		/// CreateNewCat is set.
		/// </summary>
		void HandleBtAddCathegoryClicked (object sender, EventArgs e)
		{
			NewCathegoryDialog dlg = new NewCathegoryDialog(MyGallery);
			dlg.Show();
			if (CreateNewCat)
			{
				Cathegory c = new Cathegory(CreatedCathegoryName, CreatedCathegoryColor, CreatedCathegoryFontColor, CreatedCathegoryFont, dir_gallery);
				MyGallery.Add(c);
				AddCathegoriesToView();		
			}
		}
		
		void HandleBtImportClicked (object sender, EventArgs e)
		{
			Console.WriteLine("Click on Import");
		}
		
		void HandleImgSpeechClientEvent (object o, ClientEventArgs args)
		{
			Console.WriteLine("Click on Image Speech");	
		}
		
		void HandleImgSoundClientEvent (object o, ClientEventArgs args)
		{
			Console.WriteLine("Click on Image Sound");	
		}
		
		/// <summary>
		/// Rejects an empty name, and a changed name already used in PictogramsActual. A different
		/// category in ComboBoxClass needs a Yes answer. It then copies text, sound label,
		/// per-theme images, font and colours into CurrentPic, saves the category and performs the
		/// move if accepted. Finally it reloads the gallery from disk so the tree and icons show
		/// the saved state. Exceptions are logged and stop the save.
		/// </summary>
		void HandleBtSaveClicked (object sender, EventArgs e)
		{
			try
			{
				// The name entry is insensitive when no icon is selected, so nothing is saved
				// then.
				if (InputTextName.State != StateType.Insensitive)
				{
					if (InputTextName.Text == string.Empty)
					{					
						MessageDialog md = new MessageDialog (WinGallery, 
	                                  			DialogFlags.DestroyWithParent,
		                              			MessageType.Error, 
	                                 			ButtonsType.Ok, Catalog.GetString("The Pictogram should have any name. Please, write it before saving."));
						md.Run ();
						md.Destroy();
					}
					else if (InputTextName.Text != SelectedPic.pictname && PictogramsActual.Contains(InputTextName.Text))
					{
						MessageDialog md = new MessageDialog (WinGallery, 
	                                  			DialogFlags.DestroyWithParent,
		                              			MessageType.Error, 
	                                 			ButtonsType.Ok, Catalog.GetString("There can not exists two pictograms with the same name."));
						md.Run ();
						md.Destroy();
					}
					else if (CurrentPic != null)
					{
						bool accept = false;
						if (ComboBoxClass.ActiveText != CatActual)
						{
							MessageDialog md = new MessageDialog (WinGallery, 
		                                  				DialogFlags.DestroyWithParent,
		                              					MessageType.Question, 
		                                 				ButtonsType.YesNo, Catalog.GetString("You will move this pictogram from cathegory ")+CatActual+Catalog.GetString(" to cathegoty ")+ComboBoxClass.ActiveText+Catalog.GetString(". Do you want to continue?"));
							ResponseType result = (ResponseType)md.Run ();
							if (result == ResponseType.Yes)
							{
								accept = true;
							}
							else
							{
								accept = false;	
							}
							md.Destroy();
						}
						
						// Proceeds when the category is unchanged or the move was confirmed; a No
						// answer leaves CurrentPic untouched.
						if (ComboBoxClass.ActiveText == CatActual || (ComboBoxClass.ActiveText != CatActual && accept == true))
						{
							CurrentPic.pictname = InputTextName.Text;
							CurrentPic.caption = InputTextCaption.Text;
							CurrentPic.actionSpeech = InputTextToSpeech.Text;
							CurrentPic.actionSound = BtSndSel.Label;
							Console.WriteLine("<<<<<<<<<<<<<<<<<*!"+BtSndSel.Label+"!>>>>>>>>>>>>>>>>>");
							//
							//Guardem el nom de la imatge que està seleccionada en cada tema (Ho fem a l'inversa)
							//
							foreach (Theme theme in MyThemes.getThemes())
							{
								string img_value  = SelectedPic.getImageFromTheme(theme.name);
								CurrentPic.setImageTheme(img_value, theme.name);
							}
							
							//
							// Obtenim info de la font i la posem al pictograma
							//
							Pango.FontDescription desc = Pango.FontDescription.FromString (btnFont.FontName);
							CurrentPic.fontface = desc.Family;
							CurrentPic.typeface = desc.Weight+" "+desc.Style;
							// Pango sizes are in 1024ths of a point (Pango.Scale); for example
							// 12288 / 1024 gives 12.
							CurrentPic.fontsize = (desc.Size/Pango.Scale.PangoScale).ToString();
							
							CurrentPic.fontcolor = BtnFontColor.Color;
							CurrentPic.background = BtnBackground.Color;
							//
							//Com que no podem canviar de categoria a on pertany el Pictograma Apliquem un save directe
							//							
							Console.WriteLine("Saving... "+ CatActual + ".xml");
							// Saves the source category with CurrentPic already updated, before
							// any move.
							PictogramsActual.Save();
							
							//
							//Si que hem canviat de categoria, executem un move a la categoria indicada
							//
							if (accept)
							{
								// Adds a Copy to the target category, deletes the pictogram from
								// the source by its current (possibly renamed) name, then saves
								// both categories.
								Cathegory catfrom = MyGallery.GetPictogramsFrom(CatActual);
								Cathegory catto 		= MyGallery.GetPictogramsFrom(ComboBoxClass.ActiveText);
								Pictogram pic = CurrentPic.Copy();
								catto.AddPictogram(pic);
								catfrom.Del(CurrentPic.pictname);
								Console.WriteLine("Saving... "+ catto.cathegoryname + ".xml");
								catto.Save();
								catfrom.Save();
							}
							
							//
							//Tornem a generar el IconView amb els nous canvis
							//
							MyGallery = new Gallery(dir_gallery);
							String catAnt = PictogramsActual.cathegoryname;
							AddCathegoriesToView();
							PictogramsActual = MyGallery.GetPictogramsFrom(catAnt);
							AddPictogramsToView(PictogramsActual);
						}
					}
				}
			} catch (Exception exce)
			{
				Console.WriteLine("Excepcio: "+exce);	
			}
		}
		
		/// <summary>
		/// Drops unsaved image edits by rebuilding SelectedPic from CurrentPic, then redraws the
		/// form and the preview.
		/// </summary>
		void HandleBtRestoreClicked (object sender, EventArgs e)
		{
			if (CurrentPic != null && SelectedPic != null)
			{
				RefreshInfoPictogram();
				RefreshImageTheme();
			}
		}
		
		/// <summary>
		/// When the dialog set CreateNewTheme, adds the theme, refills both theme combos and clears
		/// the flag.
		/// </summary>
		void HandleBtNewThemeClicked (object sender, EventArgs e)
		{
			NewThemeDialog dlg = new NewThemeDialog(MyThemes);
			dlg.Show();
			if (CreateNewTheme)
			{
				Theme t = new Theme(CreatedThemeName,CreatedThemeDesc);
				MyThemes.Add(t);
				InitComboThemes();
				CreateNewTheme = false;
			}
		}
		
		/// <summary>
		/// Adds a Copy of Copied to PictogramsActual under a free name: the original name if
		/// unused, otherwise the name plus the first unused integer from 0. For example, "dog" with
		/// "dog" and "dog0" present becomes "dog1". After a cut, the original is deleted from
		/// CatFromCut by its original name. The mode is then reset and the views rebuilt, and the
		/// row named nompictcopiat (the name before renaming) is selected.
		/// </summary>
		void HandleBtPasteClicked (object sender, EventArgs e)
		{
			try
			{
				string nompictcopiat = string.Empty;
				if (CopyOrCut != 0)
				{
					if (PictogramsActual != null && Copied !=null)
					{
						Pictogram newpict = Copied.Copy();
						nompictcopiat = newpict.pictname;
						if (!PictogramsActual.ExistsPicWithName(Copied.pictname))
						{
							newpict.pictname = Copied.pictname;
						}
						else
						{
							int i=0;
							while (PictogramsActual.ExistsPicWithName(Copied.pictname+i.ToString()))
							{
								i++;
							}
							newpict.pictname = Copied.pictname+i.ToString();
						}
						
						PictogramsActual.AddPictogram(newpict);
						PictogramsActual.Save();
						if (CopyOrCut == 2)
						{
							Cathegory Old = MyGallery.GetPictogramsFrom(CatFromCut);
							Old.Del(Copied.pictname);
							AddPictogramsToView(PictogramsActual);
							Old.Save();
						}
					  }
					CopyOrCut = 0;
					string catAnt = PictogramsActual.cathegoryname;
					AddPictogramsToView(PictogramsActual);
					AddCathegoriesToView();
					PictogramsActual = MyGallery.GetPictogramsFrom(catAnt);
					
					TreeIter iter;
					// Walks the icon view created by the AddPictogramsToView call above, comparing
					// the display-name column.
					iconView.Model.GetIterFirst(out iter);
					do 
					{
		                GLib.Value val = new GLib.Value();
						TreePath treepath;
		                iconView.Model.GetValue(iter, COL_DISPLAY_NAME, ref val);
		                if ((val.Val as string).Equals(nompictcopiat)) 
						{
							Console.WriteLine("El nom es..."+nompictcopiat);
							treepath = iconView.Model.GetPath(iter);
							iconView.SelectPath(treepath);
							break;
						}
		            } while (iconView.Model.IterNext (ref iter));
					
				 }
			}  catch (Exception exce)
			{
				Console.WriteLine("Exception: "+exce);	
			}
			
		}
		
		/// <summary>
		/// Only records a copy and the source category name. The pictogram is removed when Paste
		/// runs.
		/// </summary>
		void HandleBtCutClicked (object sender, EventArgs e)
		{
			try
			{
				if (CurrentPic != null)
				{
					Copied = CurrentPic.Copy();
					CopyOrCut = 2;
					CatFromCut = PictogramsActual.cathegoryname;
				}
			} catch (Exception exc)
			{
				Console.WriteLine("Cut Exception: "+exc);	
			}
		}
		
		/// <summary>
		/// Sets mode 1 even when CurrentPic is null, in which case Copied keeps any earlier
		/// pictogram.
		/// </summary>
		void HandleBtCopyClicked (object sender, EventArgs e)
		{
			if (CurrentPic !=null)
			{
				Copied = CurrentPic.Copy();
			}
			CopyOrCut = 1;
		}
		
		/// <summary>
		/// Deletes CurrentPic by name from PictogramsActual and saves. It then rebuilds both views
		/// and selects the first icon, which reloads the form for that icon.
		/// </summary>
		void HandleBtDelClicked (object sender, EventArgs e)
		{
			try
			{
				if (CurrentPic != null && SelectedPic != null && PictogramsActual.numpicts > 0)
				{
					PictogramsActual.Del(CurrentPic.pictname);
					PictogramsActual.Save();
					int numpicts = PictogramsActual.numpicts;
					string catAnt = PictogramsActual.cathegoryname;
					AddPictogramsToView(PictogramsActual);
					
					if (numpicts >= 0)
					{
						AddCathegoriesToView();
						PictogramsActual = MyGallery.GetPictogramsFrom(catAnt);
						TreeIter iter;
						iconView.Model.GetIterFirst(out iter);
						TreePath treepath = iconView.Model.GetPath(iter);
						iconView.SelectPath(treepath);
						Console.WriteLine(numpicts);
					}
				}
			}  catch (Exception exce)
			{
				Console.WriteLine("Excepcio: "+exce);	
			}
		}
		
		/// <summary>
		/// Adds a blank pictogram named "new", or "new" plus the first unused integer from 0; for
		/// example, with "new" and "new0" taken it becomes "new1". It gets the category's
		/// background colour. No Save call is made here.
		/// </summary>
		void HandleBtNewClicked (object sender, EventArgs e)
		{
			if (PictogramsActual != null)
			{
				Pictogram newpict = new Pictogram();
				if (!PictogramsActual.ExistsPicWithName("new"))
				{
					newpict.pictname = "new";
				}
				else
				{
					int i=0;
					while (PictogramsActual.ExistsPicWithName("new"+i.ToString()))
					{
						i++;
					}
					newpict.pictname = "new"+i.ToString();	
				}
				
				newpict.background = PictogramsActual.BackgroundColor;
				PictogramsActual.AddPictogram(newpict);
				String catAnt = PictogramsActual.cathegoryname;
				AddPictogramsToView(PictogramsActual);
				AddCathegoriesToView();
				PictogramsActual = MyGallery.GetPictogramsFrom(catAnt);
			}
		}

		/// <summary>
		/// Quitting the main loop lets Application.Run return, which ends the constructor and Main.
		/// </summary>
		private static void EventTancarFinestra (object obj, DeleteEventArgs args)
		{
			Application.Quit ();
		}

		/// <summary>
		/// Called once from the constructor after Autoconnect, since it needs the widget fields.
		/// Tree and icon view handlers are attached where those models and views are built.
		/// </summary>
		protected void AddEventListeners ()
		{
			WinGallery.DeleteEvent += new DeleteEventHandler (EventTancarFinestra);
			BtNew.Clicked += new EventHandler (HandleBtNewClicked);
			BtImport.Clicked += new EventHandler (HandleBtImportClicked);
		 	BtDel.Clicked += new EventHandler (HandleBtDelClicked);
		 	BtCopy.Clicked += new EventHandler (HandleBtCopyClicked);
		 	BtCut.Clicked += new EventHandler (HandleBtCutClicked);
		 	BtPaste.Clicked += new EventHandler (HandleBtPasteClicked);
		 	
		 	BtAddCathegory.Clicked += new EventHandler (HandleBtAddCathegoryClicked);
		 	BtRemoveCathegory.Clicked += new EventHandler (HandleBtRemoveCathegoryClicked);
		 	
		 	ComboBoxTheme.Changed += new EventHandler (HandleComboBoxThemeChanged);
		 	BtNewTheme.Clicked += new EventHandler(HandleBtNewThemeClicked);
		 	BtRestore.Clicked += new EventHandler(HandleBtRestoreClicked);
		 	BtSave.Clicked += new EventHandler(HandleBtSaveClicked);
		 	BtImgDefault.Clicked += new EventHandler(HandleBtImgDefaultClicked);
		 	InputComboTheme.Changed += new EventHandler (HandleInputComboThemeChanged);
		 	eventboxPict.ButtonPressEvent += new ButtonPressEventHandler (OnImageClick);
		 	
		 	imgSound.ClientEvent += new ClientEventHandler (HandleImgSoundClientEvent);
		 	imgSpeech.ClientEvent += new ClientEventHandler (HandleImgSpeechClientEvent);
		 	
		 	BtImgSel.Clicked += new EventHandler(HandleBtImgSelClicked);
		 	BtSndSel.Clicked += new EventHandler (HandleBtSndSelClicked);
		}
		
		/// <summary>
		/// Opens the sound window at the current sound's path, or at dir_audio when the label is
		/// null. When SelectedSoundFile then differs from that path and exists under dir_audio, the
		/// label and SelectedPic.actionSound are updated. actionSound gets dir_audio joined without
		/// "/", while Save stores the label, not this field, into CurrentPic.
		/// </summary>
		void HandleBtSndSelClicked (object sender, EventArgs e)
		{
			SelectedSoundFile = BtSndSel.Label;  //És nul la primera vegada PERO SI HEM GUARDAT HI HA NOM!!
			try
			{
				string stpath = string.Empty;
				if (SelectedSoundFile != null)
				{
					stpath = dir_audio+"/"+SelectedSoundFile;
				}
				else
				{
					stpath = dir_audio;
				}
				SaveSoundWindow winSave = new SaveSoundWindow(stpath);
				winSave.Show();
				Console.WriteLine("SelectedSoundFile="+SelectedSoundFile);
				Console.WriteLine("Path="+stpath);
				Console.WriteLine("File...="+dir_audio+"/"+SelectedSoundFile);
				if (SelectedSoundFile != stpath && File.Exists(dir_audio+"/"+SelectedSoundFile))
				{
					BtSndSel.Label = SelectedSoundFile;
					SelectedPic.actionSound =dir_audio+SelectedSoundFile;
				}
				else
				{
					Console.WriteLine("Ha donat a cancel·lar: path="+stpath+"SelectedSoundFile: "+SelectedSoundFile);
				}
			} catch (Exception exc)
			{
				Console.WriteLine("Exception: "+exc);	
			}
		}
		
		void HandleBtImgSelClicked (object sender, EventArgs e)
		{
			SeleccionaImatge();
		}
		
		/// <summary>
		/// Opens the file window at dir_img plus the button label. When SelectedImageFile then
		/// differs from that path and exists as given (not joined to dir_img), the label is set to
		/// it and ActualitzaImatge applies it.
		/// </summary>
		private void SeleccionaImatge()
		{
			try
			{
				string stpath = string.Empty;
				if (BtImgSel.Label != null)
				{
					stpath = dir_img+"/"+BtImgSel.Label;
				}
				else
				{
					stpath = dir_img;
				}
				SaveFileWindow winSave = new SaveFileWindow(stpath);
				winSave.Show();
				Console.WriteLine("path: "+stpath+" SelectedImage: *"+SelectedImageFile+"*");
				if (SelectedImageFile != stpath && File.Exists(SelectedImageFile) )
				{
					Console.WriteLine("Cal actualitzar la imatge: "+ SelectedImageFile);
					BtImgSel.Label = SelectedImageFile;
					ActualitzaImatge();
				}
				else
				{
					Console.WriteLine("Ha donat a cancel·lar");
				}
			} catch (Exception exc)
			{
				Console.WriteLine("Exception: "+exc);	
			}
		}
		
		/// <summary>
		/// Button 1 (the left button) on the preview's event box opens the same image picker as
		/// BtImgSel.
		/// </summary>
		private void OnImageClick (object o, ButtonPressEventArgs args)
		{
			if (args.Event.Button == 1)
			{
				try
				{
					SeleccionaImatge();
				} catch (Exception e)
				{
					Console.WriteLine("Excepcio"+e);
				}
			}
			
		}

		/// <summary>
		/// Redraws the thumbnails for the newly chosen theme. The rebuilt view has no selection, so
		/// the detail panel is disabled.
		/// </summary>
		void HandleComboBoxThemeChanged (object sender, EventArgs e)
		{
			if (PictogramsActual != null)
			{
				AddPictogramsToView(PictogramsActual);
			}
			SetControlsPictogram(false);
		}
		
		/// <summary>
		/// Takes the last "/"-separated part of the label as the file name, so "/a/b/c.png" gives
		/// "c.png". It records that name on SelectedPic for InputComboTheme's theme, changing only
		/// the in-memory copy. The thumbnails are drawn from the category's pictograms rather than
		/// SelectedPic, so they reflect saved images. The label ends as the chosen file's base
		/// name.
		/// </summary>
		private void ActualitzaImatge()
		{
			Console.WriteLine("+++++++++++++++++++++++++++++++++++++++++"+SelectedImageFile+"***********+");
			
			string[] parts = BtImgSel.Label.Split('/');
			string fileName = parts[parts.Length-1];
			Console.WriteLine(fileName);

			Console.WriteLine("Obtinc: "+dir_img+"/"+fileName);
			//
			//Only modify PICT en MEMORY
			//
			Console.WriteLine(string.Empty);
			Console.WriteLine("111");
			Console.WriteLine(string.Empty);
			Console.WriteLine(string.Empty);
			Console.WriteLine("Canviant la imatge del tema: "+InputComboTheme.ActiveText + " a la imatge: "+fileName);
			SelectedPic.setImageTheme(fileName, InputComboTheme.ActiveText);
			Console.WriteLine(string.Empty);
			Console.WriteLine("222");
			Console.WriteLine(string.Empty);
			Console.WriteLine(string.Empty);
			
			//
			//Refresquem la IMGMISSATGE del tema actual!!
			//	
			RefreshImageTheme();
			
			//
			//Refresquem els icones
			//
			AddPictogramsToView(PictogramsActual);
			Console.WriteLine("-----------------------------------------------------------"+SelectedImageFile);
			string[] parts2 = SelectedImageFile.Split('/');
			BtImgSel.Label = parts2[parts2.Length-1];
		}
		
		/// <summary>
		/// Changing the edited theme only redraws the preview; nothing is stored.
		/// </summary>
		void HandleInputComboThemeChanged (object sender, EventArgs e)
		{
			//
			//Refresquem la imatge
			//
				RefreshImageTheme();
		}
		
		/// <summary>
		/// Shows SelectedPic's image for InputComboTheme's theme at 150x150. When that theme has no
		/// image, dir_default + "/undefined.png" is stored on SelectedPic, while the file check
		/// below looks for "undefined.png" under dir_img. A missing file shows notfound.png from
		/// dir_default. The image button label becomes the looked-up name.
		/// </summary>
		private void RefreshImageTheme()
		{
			if (SelectedPic != null)
			{
				string theme = InputComboTheme.ActiveText;
				string imagename = SelectedPic.getImageFromTheme(theme);
				if (imagename == string.Empty || imagename == null)
				{
					//
					//Guardem la imatge per defecte en el Tema i Pictograma (ja que si no, no sabríem quina imatge volem utilitzar
					//
					SelectedPic.setImageTheme(dir_default+"/undefined.png", theme);
					imagename = "undefined.png";
				}
				if (File.Exists(dir_img+"/"+imagename))
				{
					Console.WriteLine("Trobe "+ dir_img+"/"+imagename);
					MiImage = new Image(dir_img+"/"+imagename);
				}
				else
				{
					Console.WriteLine("No trobe "+ dir_img+"/"+imagename);
					MiImage = new Image(dir_default+"/notfound.png" );
				}
				int width= 150;
				int height=150;
				MiImage.Pixbuf = MiImage.Pixbuf.ScaleSimple(width,height, Gdk.InterpType.Bilinear);
				PictImageToShow.Pixbuf =  MiImage.Pixbuf;
				BtImgSel.Label = imagename;
			}
		}

		/// <summary>
		/// Sets only the background colour button, to the background of the category chosen in
		/// ComboBoxClass. The pictogram changes only when Save reads the button.
		/// </summary>
		void HandleBtImgDefaultClicked (object sender, EventArgs e)
		{
			if (CatActual != string.Empty && ComboBoxClass.ActiveText != string.Empty)
			{
				Cathegory catseleccionada = MyGallery.GetPictogramsFrom(ComboBoxClass.ActiveText);
				BtnBackground.Color = catseleccionada.BackgroundColor;
			}
		}
		
		/// <summary>
		/// Shows a modal error dialog with one OK button, destroys it, and returns the response
		/// given by Run.
		/// </summary>
		public Gtk.ResponseType Alert (string text)
		{
			MessageDialog md = new MessageDialog (WinGallery, 
	                                  			DialogFlags.DestroyWithParent,
		                              			MessageType.Error, 
	                                 			ButtonsType.Ok, text);
			ResponseType result = (ResponseType)md.Run ();
			md.Destroy();
			return result;
		}
	}
}
