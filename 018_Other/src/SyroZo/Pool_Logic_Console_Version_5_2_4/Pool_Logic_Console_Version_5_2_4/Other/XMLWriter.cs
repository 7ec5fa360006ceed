using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace RpcDND_Console
{
	class XMLWriter
	{
		private string filePath;

		private Logger log= new Logger ();

	/// <summary>
	/// Both branches end with a file holding only an empty Paths root, so earlier pairs never
	/// survive a new XMLWriter.
	/// </summary>
	public XMLWriter(String filePath) {
		this.filePath = filePath;

		log.Write ("Inside XMLWriter "+ filePath);

		//CREATE XML FILE IF NOT EXISTS
		if (!File.Exists (this.filePath)) {
				log.Write ("file not exists XMLWriter");
				using (XmlWriter writer = XmlWriter.Create(this.filePath)) {
					writer.WriteStartDocument ();
					writer.WriteStartElement ("Paths");
					writer.WriteEndElement ();
					writer.WriteEndDocument();
					writer.Flush();
					writer.Close();
					
				}

				
			} else {
				//File ALREADY EXIST YOU HAVE TO CLEAR IT 
				log.Write ("empty file  XMLWriter");
				File.Delete (this.filePath);
				using (XmlWriter writer = XmlWriter.Create(this.filePath)) {
					writer.WriteStartDocument();
					writer.WriteStartElement ("Paths");
					writer.WriteEndElement ();
					writer.WriteEndDocument();
					writer.Flush();
					writer.Close();
				}
			}

	
	}

		/*
	 * @Param key.
	 * @Param value.
	 * @description This functions write key-value pair into XML file.
	 */
	public void writeIntoXml(string key, string value) {
		try {
				
				XDocument doc = XDocument.Load(filePath);
				//check if there's element named "key"
				if (doc.Element ("Paths").Element (key) == null) {
					// The key becomes an element name, so it must be a valid XML name or XElement
					// throws.
					doc.Element ("Paths").Add (new XElement (key, value));
				} else
					doc.Element ("Paths").Element (key).Value = value;
				

				doc.Save(filePath);
				doc.Save(filePath);
			} catch (Exception ex) {
				throw ex;
			}
		}
	}
}
