/*
 * Hooks a template plug-in gets around the form, merge and print stages, each stage with a
 * matching setup and teardown.
 */
namespace GalvoZa.PccPlus.Core {
	public interface PccTemplatePlugIn {
		void FormSetup(PccPlusTemplate aTemplate);
		void MergeSetup(PccPlusMailMerge aMerge);
		bool RequiresMerge();
		void MergeTearDown(PccPlusMailMerge aMerge);
		void PrintSetup();
		bool RequiresPrint();
		void PrintTearDown();
		void FormTearDown();
	}
}
