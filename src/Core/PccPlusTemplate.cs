/*
 * Holds the names of one form and resolves its files against the installation it was built with.
 * Setting Name derives the template file name and HeaderName derives the header file name.
 * TemplatePath and HeaderPath join those names to the installation's templates folder and refuse
 * any that resolve outside it. Plug-in creation and the resource path are passed through to the
 * installation.
 */
using System;
using System.IO;
using log4net;

namespace GalvoZa.PccPlus.Core
{
	public class PccPlusTemplate
	{
		private PccPlusInstallation m_installation;
		private string m_name;
		private string m_templateFileName;
		private string m_resourcePath;
		private string m_headerFileName;
		private string[] m_plugInNames = new string[0];
		
		public PccPlusTemplate(PccPlusInstallation anInstallation)
		{
			m_installation = anInstallation;
		}
		
		public string TemplateFileName()
		{
			return m_templateFileName;
		}
		
		public string HeaderFileName()
		{
			return m_headerFileName;
		}
		
		public string Name()
		{
			return m_name;
		}
		
		public void Name(string aString)
		{
			m_name = aString;
            // A name without a dot gets the suffix, so "Lab" becomes "Lab_template.doc", while a
            // name such as "Lab.dot" is used as given.
            m_templateFileName = Name().IndexOf(".") == -1 ? Name() + "_template.doc" : Name();
		}
		
		public void HeaderName(string aString)
		{
			m_headerFileName = aString + "_header.txt";
		}
		
		public PccTemplatePlugIn CreatePlugIn()
		{
			return m_installation.CreatePlugIn(m_plugInNames);
		}
		
		public string ResourcePath()
		{
			// The resource path is asked of the installation once and then cached for later calls.
			if (m_resourcePath == null)
			{
				m_resourcePath = m_installation.ResourcePath();
			}
			return m_resourcePath;
		}
		
		public string TemplatePath()
		{
			return PathInTemplates(TemplateFileName());
		}
		
		public string HeaderPath()
		{
			return PathInTemplates(HeaderFileName());
		}
		
		private string PathInTemplates(string aFileName)
		{
			string path = m_installation.TemplatesPath() + @"\" + aFileName;
			string basePath = Path.GetFullPath(m_installation.TemplatesPath() + @"\");
			// Both sides are fully resolved and compared case-insensitively, and the base ends in
			// a backslash, so a name such as "..\x.doc" that climbs out of the folder throws
			// instead of returning a path.
			if (!Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new ArgumentException("Template file is outside the templates folder: " + aFileName);
			}
			return path;
		}
		
		public PccPlusInstallation Installation()
		{
			return m_installation;
		}
		
	}
}
