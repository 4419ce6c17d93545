/*
 * Holds one category of pictograms in memory and reads and writes it as an XML file in the
 * category directory. The long constructor builds a new category and writes its file at once.
 * Gallery instead uses the parameterless constructor followed by Add, which reads the pictograms
 * back through LoadPictograms after a schema check against xsd/cathegory.xsd. Save and
 * LoadPictograms share one element layout, and TransformColor turns each Gdk colour into the
 * "#rrggbb" form that ParseColor reads back. numpicts is a count kept beside the pictograms list,
 * and AddPictogram and Del keep the two in step.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Security;

using Gtk;
using Gdk;
using Glade;

namespace AmicEditor {
	public partial class Cathegory {
		/// <summary>
		/// Leaves name, directory, file and colours unset; Add fills them and loads the file.
		/// </summary>
		public Cathegory() {
			pictograms = new List <Pictogram>();
      			numpicts = 0;
		}

		public Cathegory(string name, Gdk.Color color, Gdk.Color CreatedCathegoryFontColor, string CreatedCathegoryFont, string path) {
			string file_aux=string.Empty;
			string [] separated_name = name.Split('.');

			// A name ending in ".xml" is split into a category name and a file name. For example,
			// "Animals.xml" gives name "Animals" and file "Animals.xml", and plain "Animals" gives
			// the same pair.
			if ((separated_name.Length>0)&&(separated_name[separated_name.Length-1]=="xml")) {
				// Drops the four characters of ".xml", so "a.b.xml" keeps "a.b" as the name.
				cathegoryname = name.Substring(0,name.Length-4);
				file_aux=name;			
			} else {
				cathegoryname = name;
				file_aux=name+".xml";
			}

			BackgroundColor=color;
			file=file_aux;
			dir_cathegory=path;
			pictograms = new List <Pictogram>();
			DefaultFont=CreatedCathegoryFont;
			DefaultFontColor=CreatedCathegoryFontColor;
			numpicts=0;

			// Writes dir_cathegory/cathegoryname.xml with an empty pictograms list; the result of
			// Save is not checked here, so a failed write is only logged.
			Save();
		}


		public string cathegoryname
		{
        		get;set;
		}

		/// <summary>
		/// Count of pictograms, equal to pictograms.Count only while the list is changed through
		/// AddPictogram and Del.
		/// </summary>
		public int numpicts
    		{
       			get;set;
    		}

		public string dir_cathegory
    		{
        		get;set;
    		}

    		/// <summary>
    		/// Path as it was given: Gallery passes the full path from its directory scan, and the
    		/// long constructor passes the bare file name. Save does not use it and writes to
    		/// dir_cathegory/cathegoryname.xml.
    		/// </summary>
    		public string file
    		{
        		get;set;
    		}		

		public Gdk.Color BackgroundColor
        	{
            		get;set;
        	}

		public Gdk.Color DefaultFontColor
        	{
            		get;set;
        	}

		public string DefaultFont
        	{
            		get;set;
        	}

    		public List <Pictogram> pictograms
    		{
        		get;set;
    		}
		
		#region public methods

		/// <summary>
		/// Takes a colour string split on ':' and '/' into three 16-bit hex parts, as
		/// Gdk.Color.ToString writes them without leading zeros, and keeps the high byte of each,
		/// e.g. "rgb:a0a/8080/0" gives "#0a8000".
		/// </summary>
		public string TransformColor(string gtkcolor) {
			string [] aux1 = gtkcolor.Split ( new char[] {':'} );
			
			if (aux1.Length<1) return "#000000";
			
			string [] aux2 = aux1[1].Split ( new char[] {'/'} );

			// Anything but exactly three parts after the ':' gives black.
			if (aux2.Length!=3) return "#000000";

			string color="#";
			// Each part is shifted right by 8 bits, so white "rgb:ffff/ffff/ffff" becomes
			// "#ffffff".
			foreach (string part in aux2)
				color+=(Convert.ToInt32(part,16)>>8).ToString("x2");
			return color;
		}		

		/// <summary>
		/// Overwrites name, directory, file and colours, then appends the file's pictograms to any
		/// already held, so calling it twice on one object doubles them.
		/// </summary>
		public void Add(string name, string file, string path) {
			cathegoryname=name;
			dir_cathegory=path;
			this.file=file;

			this.LoadPictograms(file);
		}

		/// <summary>
		/// Scans the whole list and removes the last pictogram with that name, so with duplicates
		/// one copy stays; an unknown name changes nothing.
		/// </summary>
		public void Del(string _pictname) {
			Pictogram pictoDeleted = null;
			foreach (Pictogram p in pictograms) {
				if (p.pictname==_pictname) {
					pictoDeleted=p;
				}
			}
			if (pictoDeleted!=null) {
				numpicts-=1;
				pictograms.Remove(pictoDeleted);
			}
		}

		/// <summary>
		/// No check for an existing name is made here.
		/// </summary>
		public void AddPictogram(Pictogram pic) {
			pictograms.Add(pic);
			numpicts+=1;
		}

		public bool ExistsPicWithName(string name) {
		
			foreach (Pictogram p in pictograms) {
				if (p.pictname==name) return true;
			}
			
			return false;
		}

		/// <summary>
		/// Returns the live list, so adding or removing through it leaves numpicts unchanged.
		/// </summary>
		public List <Pictogram> GetPictograms() {
			return pictograms;
		}

		public Pictogram GetPictogram(string name) {
			foreach (Pictogram p in pictograms) {
				if (p.pictname==name) return p;
			}
			return null;
		}

		/// <summary>
		/// Validation reads the file once and Load reads it again; a file that fails the schema
		/// gives null instead of a document.
		/// </summary>
		public XmlDocument LoadXML(string file, string xsd) {	
			XmlDocument xmlDoc = new XmlDocument();	
				
			if (!XmlUtils.ValidaXSD(file,xsd))
				return null;

			xmlDoc.Load(file);
			return xmlDoc;
		}

		public XmlDocument LoadPictogramsFrom(string Path) {
			XmlDocument xmlDoc;
			
			try {
				// The schema is looked up under dir_cathegory, so that must be set before loading;
				// any exception from loading becomes null.
				xmlDoc=LoadXML(Path,dir_cathegory+"/xsd/cathegory.xsd");
		
			} catch { xmlDoc=null; }			
			return xmlDoc;
		}

		/// <summary>
		/// Fills the category from a file in the format Save writes; each pictogram goes through
		/// AddPictogram. A file that fails the schema leaves the category as it is.
		/// </summary>
		public void LoadPictograms(string file) {
			XmlDocument xmlDoc = LoadPictogramsFrom(file);
			if (xmlDoc==null) return;

			XmlElement root = xmlDoc.DocumentElement;
			// A colour that fails to parse keeps the current value.
			BackgroundColor=ParseColor(root["defaultColor"].InnerText,BackgroundColor);
			DefaultFont=root["defaultFont"].InnerText;
			DefaultFontColor=ParseColor(root["defaultFontColor"].InnerText,DefaultFontColor);

			// Only pictogram elements inside the pictograms element are read.
			foreach (XmlElement node in root["pictograms"].GetElementsByTagName("pictogram")) {
				Pictogram p = new Pictogram();
				p.pictname=node["pictname"].InnerText;
				p.background=ParseColor(node["background"].InnerText,p.background);
				foreach (XmlElement img in node["images"].GetElementsByTagName("image")) {
					PictImage image = new PictImage();
					image.theme=img["theme"].InnerText;
					image.source=img["source"].InnerText;
					p.Add(image);
				}
				XmlElement caption = node["caption"];
				p.caption=caption.InnerText;
				p.fontface=caption.GetAttribute("fontface");
				p.fontsize=caption.GetAttribute("size");
				p.typeface=caption.GetAttribute("typeface");
				p.fontcolor=ParseColor(caption.GetAttribute("color"),p.fontcolor);
				p.actionSpeech=node["action"]["speech"].InnerText;
				p.actionSound=node["action"]["sound"].InnerText;
				// Going through AddPictogram keeps numpicts in step with the list.
				AddPictogram(p);
			}
		}

		/// <summary>
		/// Reads a "#rrggbb" colour; one that does not parse gives the fallback.
		/// </summary>
		static Gdk.Color ParseColor(string spec, Gdk.Color fallback) {
			Gdk.Color color = fallback;
			Gdk.Color.Parse(spec, ref color);
			return color;
		}

		/// <summary>
		/// Same test as ExistsPicWithName, but it also logs each name compared.
		/// </summary>
		public bool Contains(string picname) {
			foreach (Pictogram p in this.pictograms) {
				Console.WriteLine ("provant "+picname+" amb... "+p.pictname);
				if (picname==p.pictname)
					return true;
			}
			return false;
		}

		
		/// <summary>
		/// Writes the layout LoadPictograms reads, and returns false after logging if any step
		/// throws. The file name comes from cathegoryname, so after a rename the next save goes to
		/// the new name.
		/// </summary>
		public bool Save() {
			
			FileStream Fs = null;
			StreamWriter Sw = null;

			try {
				Console.WriteLine ("Saving:"+dir_cathegory+"/"+cathegoryname+".xml");

				// The old file is deleted first, so a failure while writing leaves a partial or
				// missing file.
				if (System.IO.File.Exists(dir_cathegory+"/"+cathegoryname+".xml")) {
					System.IO.File.Delete(dir_cathegory+"/"+cathegoryname+".xml");
				}
			
				Fs=new FileStream(dir_cathegory+"/"+cathegoryname+".xml",FileMode.OpenOrCreate,FileAccess.Write);
				Sw=new StreamWriter(Fs);
			
				Sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
				Sw.WriteLine("<cathegory xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"xsd/cathegory.xsd\">");
				// Text values are XML-escaped, so a name containing '<' or '&' loads again.
				Sw.WriteLine("<cathegoryname>"+SecurityElement.Escape(cathegoryname)+"</cathegoryname>");
				// Colours are not escaped, since TransformColor only yields "#" and hex digits.
				Sw.WriteLine("<defaultColor>"+TransformColor(BackgroundColor.ToString())+"</defaultColor>");
				Sw.WriteLine("<defaultFont>"+SecurityElement.Escape(DefaultFont)+"</defaultFont>");
				Sw.WriteLine("<defaultFontColor>"+TransformColor(DefaultFontColor.ToString())+"</defaultFontColor>");
				Sw.WriteLine("<pictograms>");

				foreach (Pictogram p in pictograms) {
					Sw.WriteLine ("\t<pictogram>");
					Sw.WriteLine ("\t<pictname>"+SecurityElement.Escape(p.pictname)+"</pictname>");
					Sw.WriteLine ("\t<background>"+TransformColor(p.background.ToString())+"</background>");
					Sw.WriteLine ("\t<images>");
					foreach (PictImage image in p.images) {
						Sw.WriteLine ("\t\t<image>");
						Sw.WriteLine ("\t\t\t<theme>"+SecurityElement.Escape(image.theme)+"</theme>");
						Sw.WriteLine ("\t\t\t<source>"+SecurityElement.Escape(image.source)+"</source>");
						Sw.WriteLine ("\t\t</image>");
					}
					Sw.WriteLine ("\t</images>");
					// Escape also encodes quotes, so an attribute value cannot end early.
					Sw.WriteLine ("\t<caption fontface=\""+SecurityElement.Escape(p.fontface)+"\" size=\""+SecurityElement.Escape(p.fontsize)+"\" typeface=\""+SecurityElement.Escape(p.typeface)+"\" color=\""+TransformColor(p.fontcolor.ToString())+"\">"+SecurityElement.Escape(p.caption)+"</caption>"); 
					Sw.WriteLine ("\t<action>");
					Sw.WriteLine ("\t\t<speech>"+SecurityElement.Escape(p.actionSpeech)+"</speech>");
					Sw.WriteLine ("\t\t<sound>"+SecurityElement.Escape(p.actionSound)+"</sound>");
					Sw.WriteLine ("\t</action>");
					Sw.WriteLine ("\t</pictogram>");
				}	

				Sw.WriteLine("</pictograms>");
				Sw.WriteLine("</cathegory>");
				
        			Sw.Close();
			
				return true;
		    	} catch (System.Exception e) {
				Console.WriteLine ("Excepcio escrivint: "+e);
				if (Sw!=null) { Sw.Close (); }
				return false;
			}
		}

	}

	#endregion
}
