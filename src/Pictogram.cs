/*
 * One pictogram: its caption, font, colours, actions and a list of images keyed by theme. Add and
 * Copy store fresh PictImage objects rather than the ones passed in, so a copy's image list can be
 * edited without touching the original.
 */
using System;
using System.Collections.Generic;

namespace AmicEditor {
	public class Pictogram {
		
		/// <summary>
		/// Defaults are a white background, a black Sans 10 Regular caption, empty texts and no
		/// images.
		/// </summary>
		public Pictogram()
		{
			pictname = string.Empty;
			background = new Gdk.Color(255,255,255);
			caption = string.Empty;
			fontface = "Sans";
			fontsize = "10";
			typeface = "Regular";
			fontcolor = new Gdk.Color(0,0,0);
			actionSpeech = string.Empty;
			actionSound = string.Empty;
			actionParent = string.Empty;
			actionChild = string.Empty;
			
			images = new List <PictImage>();
		}

		public string pictname
		{
			get;set;
		}
	
		public Gdk.Color background
		{
			get;set;
		}
	
		public List<PictImage> images
		{
			get;set;	
		}	

		public string caption
		{
			get;set;
		}
	
		public string fontface
		{
			get;set;
		}
	
		public string fontsize
		{
			get;set;
		}	
	
		public string typeface
		{
			get;set;
		}

		public Gdk.Color fontcolor
		{
			get;set;
		}

		public string actionSpeech
		{
			get;set;
		}	

		public string actionSound
		{
			get;set;
		}
		
		public string actionParent
		{
			get;set;
		}
		
		public string actionChild
		{
			get;set;
		}
		
		public bool ExistsImage(PictImage _img) {
			foreach (PictImage image in images) {
				if ((image.theme==_img.theme)&&(image.source==_img.source)) {
					return true;
				}
			}			
			return false;
		}

		/// <summary>
		/// The stored PictImage shares the pixbuf but is a new object, so later changes to the
		/// argument do not reach it.
		/// </summary>
		public void Add(PictImage _imatge)
		{
			PictImage img = new PictImage();
			img.image=_imatge.image;
			img.source=_imatge.source;
			img.theme=_imatge.theme;
			images.Add (img);
			Console.WriteLine("Afisc " + img.source + " al tema " + img.theme);
			Console.WriteLine("Hi ha: "+images.Count+" pictogrames!");
		}
	
		public string getImageFromTheme(string _theme) {
			foreach (PictImage image in images) {
				if (image.theme==_theme) {
					return image.source;
				}
			}
			return null;
		}

		/// <summary>
		/// Updates the source of the first image with that theme, even to an empty string, and
		/// returns it. With no such theme it appends a new image, using "notfound.png" when the
		/// file is empty.
		/// </summary>
		public string setImageTheme(string _file, string _theme) {
			foreach (PictImage image in images) {
				if (image.theme==_theme) {
					image.source=_file;
					return image.source;
				}
			}
			PictImage img = new PictImage();
			img.image=null;
			if (_file!=string.Empty)
				img.source=_file;
			else
				img.source="notfound.png";
			img.theme=_theme;
			images.Add(img);	
			return img.source;
		}		

		/// <summary>
		/// Images go through Add into a new list; strings and colours are assigned.
		/// </summary>
		public Pictogram Copy(){
			Pictogram copy = new Pictogram();

			copy.pictname=this.pictname;
			copy.background=this.background;
			copy.images=new List<PictImage>();
			foreach (PictImage image in images) copy.Add(image);
			copy.caption=this.caption;
			copy.fontface=this.fontface;
			copy.fontsize=this.fontsize;
			copy.typeface=this.typeface;
			copy.fontcolor=this.fontcolor;
			copy.actionSpeech=this.actionSpeech;
			copy.actionSound=this.actionSound;
			copy.actionParent=this.actionParent;
			copy.actionChild=this.actionChild;
			return copy;
		}
	}
}
