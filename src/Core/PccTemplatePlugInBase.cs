/*
 * Holds a template reference for plugins and loads a plugin from an assembly file. It creates the
 * first class in the assembly that implements an interface named "PccTemplatePlugIn", using that
 * class's parameterless constructor. A missing file or no matching class gives null.
 */
using System.Reflection;
using System.IO;
using System;                                                                 

namespace GalvoZa.PccPlus.Core
{
	public class PccTemplatePlugInBase
	{
		private PccPlusTemplate m_template;

		public PccTemplatePlugInBase(){}

		public static object LoadPluginFromAssembly(Assembly anAssembly, string InterfaceTypeName)
		{
			foreach (Type type in anAssembly.GetTypes())
			{
				// Matches the interface by its name string and returns the first match in GetTypes
				// order.
				if (type.IsClass == true && type.GetInterface(InterfaceTypeName) != null)
				{
					return Activator.CreateInstance(type);
				}
			}
			return null;
		}

		public static PccTemplatePlugIn FromAssemlyFilePath(string aString, log4net.ILog aLog)
		{
			if (!File.Exists(aString))
			{
				return null;
			}
			Assembly assembly = Assembly.LoadFile(aString);

			object result = LoadPluginFromAssembly(assembly, "PccTemplatePlugIn");

			aLog.Debug( (result == null )? "PlugIn not created": "Created PlugIn " + result.ToString() );

			return (PccTemplatePlugIn) result;
		}

		public virtual void Template(PccPlusTemplate aTemplate)
		{
			m_template = aTemplate;
		}

		public virtual PccPlusTemplate Template()
		{
			return m_template;
		}
	}
}
