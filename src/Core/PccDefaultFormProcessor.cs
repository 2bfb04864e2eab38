/*
 * A plug-in that only stores the template in FormSetup, does nothing at every other stage, and
 * answers true to both RequiresMerge and RequiresPrint, so the form is merged and printed without
 * changes.
 */
using GalvoZa.PccPlus.Service;

namespace GalvoZa.PccPlus.Core
{
	public class PccDefaultFormProcessor: PccTemplatePlugInBase, PccTemplatePlugIn
	{
		public PccDefaultFormProcessor()
		{}

		public void FormSetup(PccPlusTemplate aTemplate)
		{
			Template(aTemplate);
		}

		public void MergeSetup(PccPlusMailMerge aMerge)
		{}

		public bool RequiresMerge()
		{
			return true;
		}

		public void MergeTearDown(PccPlusMailMerge aMerge)
		{}

		public void PrintSetup()
		{}

		public bool RequiresPrint()
		{
			return true;
		}

		public void PrintTearDown()
		{}

		public void FormTearDown()
		{}
	}
}
