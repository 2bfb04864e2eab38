/*
 * Base mail merge with default behaviour: SetUp and Merge report false, TearDown reports true, and
 * both Print overloads do nothing. It holds the template and the merge data, which subclasses read
 * through Template() and MergeData() after the caller sets them.
 */
namespace GalvoZa.PccPlus.Core
{
	public class PccPlusMailMerge
	{
		private PccPlusTemplate m_template;
		private MergeDataList m_mergeData;

		public PccPlusMailMerge()
		{
		}

		public virtual bool SetUp(PccPlusTemplate aTemplate)
		{
		return false;
		}

		public virtual bool Merge()
		{
		return false;
		}

		public virtual bool TearDown()
		{
			return true;
		}

		public virtual void Template(PccPlusTemplate aTemplate)
		{
			m_template = aTemplate;
		}

		public virtual PccPlusTemplate Template()
		{
			return m_template;
		}

		public virtual void Print(Printer aPrinter)
		{}

		public virtual void Print(PrinterGroup aPrinter)
		{}

		public void MergeData(MergeDataList aList)
		{
			m_mergeData = aList;
		}

		public MergeDataList MergeData()
		{
			return m_mergeData;
		}

	}
}
