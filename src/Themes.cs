/*
 * Keeps the themes read from themes.xml in one directory and writes the whole list back whenever a
 * theme is added. ReadThemes and Save use the same layout: theme elements holding a name and a
 * description. Reading validates against xsd/themes.xsd first.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Security;

namespace AmicEditor {
	public partial class Themes {
		string dir_themes;
		
		public Themes (string _dir_themes) {
			// ReadThemes takes the directory as an argument, so dir_themes does not need to be set
			// yet.
			ReadThemes (_dir_themes);
			this.dir_themes=_dir_themes;
		}

		public List <Theme> themes
    		{
        		get;set;
    		}
		
		#region public methods

		public List <Theme>  getThemes() {
			return themes;
		}

		/// <summary>
		/// No duplicate check is made; the theme stays in the list even when Save fails and false
		/// is returned.
		/// </summary>
		public bool Add(Theme tema) {
			themes.Add(tema);
			return Save();
		}

		/// <summary>
		/// The old themes.xml is deleted before writing, so a failure part way leaves a partial or
		/// missing file.
		/// </summary>
		public bool Save() {
			FileStream Fs = null;
			StreamWriter Sw = null;

			try {
				Console.WriteLine ("Saving:"+dir_themes+"/themes.xml");
				if (System.IO.File.Exists(dir_themes+"/themes.xml")) {
					System.IO.File.Delete(dir_themes+"/themes.xml");
				}
			
				Fs=new FileStream(dir_themes+"/themes.xml",FileMode.OpenOrCreate,FileAccess.Write);
				Sw=new StreamWriter(Fs);
			
				Sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
				Sw.WriteLine("<themes xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"xsd/themes.xsd\">");
				
				foreach (Theme t in themes) {
					Sw.WriteLine ("\t<theme>");
					// Escaping lets a name containing '<' or '&' be read back by ReadThemes.
					Sw.WriteLine ("\t\t<name>"+SecurityElement.Escape(t.name)+"</name>");
					Sw.WriteLine ("\t\t<description>"+SecurityElement.Escape(t.description)+"</description>"); 
					Sw.WriteLine ("\t</theme>");
				}				

				Sw.WriteLine("</themes>");
			
        			Sw.Close();

				return true;
		    	} catch (System.Exception e) {
				Console.WriteLine ("Excepcio escrivint: "+e);
				if (Sw!=null) {Sw.Close (); }
				return false;
			}
		}
		
		/// <summary>
		/// Reads dir/themes.xml, checked against dir/xsd/themes.xsd; a missing or invalid file
		/// leaves the list empty.
		/// </summary>
		void ReadThemes(string dir) {
			themes = new List <Theme>();
			if (!XmlUtils.ValidaXSD(dir+"/themes.xml",dir+"/xsd/themes.xsd")) return;

			XmlDocument doc = new XmlDocument();
			doc.Load(dir+"/themes.xml");
			foreach (XmlElement t in doc.DocumentElement.GetElementsByTagName("theme")) {
				themes.Add(new Theme(t["name"].InnerText,t["description"].InnerText));
			}
		}

		/// <summary>
		/// The name must match exactly, including case.
		/// </summary>
		public bool Exists(string ThemeName) {
			foreach (Theme t in themes) {
				if (t.name==ThemeName) { return true; }
			}
			return false;
		}
		
		#endregion
	}
}
