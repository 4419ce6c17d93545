/*
 * Lets the user pick an image for a pictogram with a 150 by 150 preview, and returns the chosen
 * path in AmicEditor.SelectedImageFile. The path given to the constructor is preselected, and its
 * folder serves as the gallery image folder. On OK, a file from elsewhere is copied there after
 * asking, and the copy's path is returned. Show runs a nested main loop that ends when a handler
 * calls Application.Quit; Cancel ends it without setting SelectedImageFile.
 */
using System;
using System.IO;
using Gtk;
using Gdk;
using Glade;
using Mono.Unix;

namespace AmicEditor {
	public class SaveFileWindow : Gtk.Dialog
	{	
		#pragma warning disable 169
		#region Designer control widgets
		[Widget] private Gtk.Dialog ChooseFile;
		[Widget] private Gtk.Button btCancel;
		[Widget] private Gtk.Button BtOk;
		/// <summary>
		/// Autoconnect replaces this instance with the Glade widget of the same name.
		/// </summary>
		[Widget] private Gtk.FileChooserWidget ImgSelectorWidget = new Gtk.FileChooserWidget(FileChooserAction.Open);
		[Widget] private Gtk.Image ImgSel;
		private string orig_img=string.Empty;
		/// <summary>
		/// Set by the selection handler; OK refuses to close the dialog while this is false.
		/// </summary>
		private bool ImageIsValid;
		#endregion		
		#pragma warning restore 169

		public SaveFileWindow (string path) {

			Application.Init ();

			Glade.XML gxml = new Glade.XML (null, "SaveFileWindow.glade", "ChooseFile", null);
			Console.WriteLine(path);
			gxml.Autoconnect (this);			
			
			orig_img=path;

			ImgSelectorWidget.SetFilename(path);
			
			btCancel.Clicked += new EventHandler (HandleBtCancelClicked);
			BtOk.Clicked += new EventHandler (HandleBtOkClicked);
		
			ImgSelectorWidget.SelectionChanged += new EventHandler (HandleImgSelectorWidgetSelectionChanged);

		}	
		
		void HandleImgSelectorWidgetSelectionChanged (object sender, EventArgs e)
		{
			Console.WriteLine("there");
			Gtk.Image img = new Gtk.Image();
		if (File.Exists(ImgSelectorWidget.Filename)) 
 { 
     Console.WriteLine("Selector: "+ImgSelectorWidget.Filename);
     try {
      Magic m = new Magic(); 
      // Magic decides whether the selected file counts as an image.
      if(m.isImageFile(ImgSelectorWidget.Filename)) { 
 img = new Gtk.Image(ImgSelectorWidget.Filename);
 ImageIsValid=true;
	Console.WriteLine("LA IMATGE ES CORRECTA");
     } else { 
        ImageIsValid=false;
	Console.WriteLine("LA IMATGE NO ES BONA");
     } 
 } catch (System.Exception ex) {
      Console.WriteLine ("Selteria Amic Exception: "+ex);
 }
} else {
// A missing file, a folder or no selection shows a placeholder and is not a valid image.
ImageIsValid=false;
img = new Gtk.Image("rsrc/image-missing.png");
}
try {
		int width = 150;
		int height = 150;
		// Scales to a fixed 150 by 150 without keeping the aspect ratio. An empty Gtk.Image has no
		// pixbuf, so for a non-image file this throws and is logged, and the old preview stays.
		img.Pixbuf=img.Pixbuf.ScaleSimple(width,height,InterpType.Bilinear);
		ImgSel.Pixbuf=img.Pixbuf;
} catch (System.Exception ex) {
      Console.WriteLine ("Selteria Amic Exception: "+ex);
 }


		}



		private void HandleBtOkClicked (object sender, EventArgs e)
		{

			if (ImageIsValid) {
			try {
				// Compares the folder of the selection with that of the original path. For
				// example, "/home/u/cat.png" against "/gal/img/x.png" gives img "/cat.png", with
				// its leading slash, and target "/gal/img/cat.png". A path with no '/' makes
				// Substring throw, which the catch below logs.
				if ((ImgSelectorWidget.Filename.Substring(0,ImgSelectorWidget.Filename.LastIndexOf("/")))!=(orig_img.Substring(0,orig_img.LastIndexOf("/")))) {
				int startindex=ImgSelectorWidget.Filename.LastIndexOf("/");
				int totallength=ImgSelectorWidget.Filename.Length;
				int restlength=totallength-startindex;
				string img=ImgSelectorWidget.Filename.Substring(startindex,restlength);

				string path=orig_img.Substring(0,orig_img.LastIndexOf("/"));
				if (File.Exists(path+img)) {
					MessageDialog imported = new MessageDialog (ChooseFile, 
    				   DialogFlags.DestroyWithParent,
				   MessageType.Warning, 
		      		   ButtonsType.YesNo,
				   Catalog.GetString("The image is already in the Gallery. Do you want to overwrite it?"));
					ResponseType response_imported = (ResponseType)imported.Run ();
					imported.Destroy();
					// Answering No leaves the dialog open for another choice.
					if (response_imported==ResponseType.Yes ) {
						// File.Copy does not overwrite, so the existing image is deleted first.
						File.Delete(path+img);
						Console.WriteLine("Copiant "+ImgSelectorWidget.Filename+" a "+path+img);
						File.Copy(ImgSelectorWidget.Filename,path+img);
						AmicEditor.SelectedImageFile=path+img;
						Application.Quit();
						ChooseFile.Destroy();
						
					}
				} else {
					MessageDialog notimported = new MessageDialog (ChooseFile, 
    				   DialogFlags.DestroyWithParent,
				   MessageType.Question, 
		      		   ButtonsType.YesNo,
				   Catalog.GetString("The image is not included in the Gallery. Do you want to import it there?"));
					ResponseType response_notimported = (ResponseType)notimported.Run ();
					notimported.Destroy();
					if (response_notimported==ResponseType.Yes ) {
						Console.WriteLine("Copiant "+ImgSelectorWidget.Filename+" a "+path+img);
						File.Copy(ImgSelectorWidget.Filename,path+img);
						AmicEditor.SelectedImageFile=path+img;
						Application.Quit();
						ChooseFile.Destroy();
					}
				}
				} else {
				// A file already in the gallery folder is used where it is, with no copy.
				AmicEditor.SelectedImageFile=ImgSelectorWidget.Filename;
						Application.Quit();
						ChooseFile.Destroy();
				}
			} catch (System.Exception ex) {
      Console.WriteLine ("SelteRia-Amic Exception: "+ex);
 }
				
			} else {
				MessageDialog wrongimage = new MessageDialog (ChooseFile, 
    				   DialogFlags.DestroyWithParent,
				   MessageType.Warning, 
		      		   ButtonsType.Close,
				   Catalog.GetString("You need to select a valid image file."));
				wrongimage.Run ();
				wrongimage.Destroy();

			}
		}

		private void HandleBtCancelClicked (object sender, EventArgs e)
		{
			Application.Quit();
			ChooseFile.Destroy();
		}

		public void Show () {
			ChooseFile.ShowAll ();
			Application.Run ();
		}
	}
}
