using System;
using System.Xml;
using System.Xml.Schema;

namespace AmicEditor {
	public static class XmlUtils {
		/// <summary>
		/// Returns false for any exception, schema errors and unreadable or missing files alike, so
		/// callers cannot tell them apart. The schema takes the target namespace it declares.
		/// </summary>
		public static bool ValidaXSD(string fitxer,string xsd){
			try {			
				XmlReaderSettings xmlSettings = new XmlReaderSettings();
				Console.WriteLine("Validating XML file "+fitxer+" with schema "+xsd);
				xmlSettings.ValidationType=ValidationType.Schema;
				using (XmlReader schema = XmlReader.Create(xsd))
					xmlSettings.Schemas.Add(null,schema);
				using (XmlReader reader = XmlReader.Create(fitxer, xmlSettings))
					{
						while (reader.Read());
					}
				return true;
			} catch (Exception e) {
				Console.WriteLine("File "+fitxer+" contains validation errors. Gallery Ignored");
				Console.WriteLine(e);
				return false;
			}			
		}

		/// <summary>
		/// Not attached to any reader here, so validation errors surface as exceptions instead.
		/// </summary>
		public static void ValidationHandler(object sender, ValidationEventArgs args)
		{
			Console.WriteLine("***Validation Error***");
			Console.WriteLine("\tSeverity:{0}", args.Severity);
			Console.WriteLine("\tMessage:{0}", args.Message);
		}		

	}
}
